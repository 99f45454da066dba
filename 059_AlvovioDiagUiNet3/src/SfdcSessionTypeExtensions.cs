namespace Alvovio.Diag.Ui.Net3
{
    public static class SfdcSessionTypeExtensions
    {
        /// <summary>The login includes the support portal account (SymAccount), so its cases can be read.</summary>
        public static bool IsSFDC(this SfdcUploadVM.SessionType type)
        {
            return (type & SfdcUploadVM.SessionType.SymAccount) == SfdcUploadVM.SessionType.SymAccount;
        }
    }
}
