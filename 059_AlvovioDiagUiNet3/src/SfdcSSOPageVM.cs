namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The single sign-on page: the login page goes to it when the portal signs in by single
    /// sign-on, and signs in with what it returns (SfdcLoginPageVM.LoginSSO).
    /// </summary>
    public class SfdcSSOPageVM : SfdcSessionViewModel<SfdcSSOPage>
    {
        /// <summary>What a single sign-on returns, as the portal session's AuthenticateSSO takes it.</summary>
        public class SSOResult
        {
            public string uid;
            public string email;
            public string assertion;
            public string jwt;
        }

        public SfdcSSOPageVM(SfdcSSOPage view)
            : base(view)
        {
        }

        public override SfdcUploadVM.Page PageId
        {
            get { return SfdcUploadVM.Page.SSO; }
        }

        /// <summary>
        /// Called before the page is shown for a new sign-in. The page keeps nothing of a sign-in:
        /// the identity provider's sign-in that would give an SSOResult is not in this code.
        /// </summary>
        internal void Reset(bool signOut)
        {
        }
    }
}
