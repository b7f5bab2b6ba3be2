namespace Prireto.Transitware.DataAccess.Domain.Analytic;

/// <summary>
/// Outcome of saving a batch of plays: the ids that are stored.
/// </summary>
public class ProofOfPlayResponseData
{
    public List<string> SuccessIds { get; set; } = new();
}
