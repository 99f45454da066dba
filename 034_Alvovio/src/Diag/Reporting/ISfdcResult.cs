namespace Alvovio.Diag.Reporting
{
    public interface ISfdcResult
    {
        SfdcResultType Result { get; set; }
        string SfdcProduct { get; set; }
        string SfdcProductVer { get; set; }
    }

    public enum SfdcResultType
    {
        AddEvidenceToCase,
        FailAddEvidenceToCase,
        CreateCase,
        CreateCaseCancelAddEvidence,
        CreateCaseFailAddEvidence,
        FailCreateCase,
    }
}
