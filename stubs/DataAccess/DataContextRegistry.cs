// Stand-in for the maker's shared data-access library: the registry the host hands to the factories.
using Prireto.Common.DataAccess.Interfaces;

namespace Prireto.Common.DataAccess;

public class DataContextRegistry : IDataContextRegistry
{
}
