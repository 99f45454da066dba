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
        // the upload page's names: case created or not, files sent by FTP, evidence attached or not
        CaseCreatedFtpOkAttachOk = CreateCase,
        FtpOkAttachOk = AddEvidenceToCase,
        CaseCreatedFtpCancelled = CreateCaseCancelAddEvidence,
        CaseCreatedFtpFailed = CreateCaseFailAddEvidence,
        CaseCreationFailed = FailCreateCase,
        AttachFailedButUpoloadSucceeded = FailAddEvidenceToCase,
    }
}
