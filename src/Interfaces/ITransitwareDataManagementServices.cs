namespace Prireto.Transitware.DataAccess.Interfaces;

public interface ITransitwareDataManagementServices
{
    void RemoveAllData();
    void RemoveAllStructures();
    void RemoveStructure(string schemaName);
    /// <summary>
    /// The example calls this before using any data service.
    /// </summary>
    void CreateAllStructures();
    void CreateStructure(string schemaName);
    void ExportAllData(string outputDir);
    void ImportAllData(string outputDir);
    void PopulateStaticAssetData(string workingDirectory);
}
