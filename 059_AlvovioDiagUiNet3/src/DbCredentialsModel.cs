/*
 * Two models for a database credential prompt. DbCredentialsModel keeps the options (required, on
 * by default, header), the waiting-for-plugins flag and the credential, which it gets from an
 * ICreateDatabaseCredential only when CreateCredential is called. DbCredentialsControlModel adds a
 * key and presents the header as a title for use as a scan options page. Only Credential and
 * IsWaitingForPlugins raise change notifications.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    public class DbCredentialsModel : UiPropertyChange
    {
        readonly ICreateDatabaseCredential _CreateDatabaseCredential;
        DatabaseCredential _Credential;
        bool _IsWaitingForPlugins;

        public DatabaseCredential Credential
        {
            get { return _Credential; }
            private set { _Credential = value; OnPropertyChanged("Credential"); }
        }

        public bool IsWaitingForPlugins
        {
            get { return _IsWaitingForPlugins; }
            set { _IsWaitingForPlugins = value; OnPropertyChanged("IsWaitingForPlugins"); }
        }

        public bool IsDbRequired { get; set; }

        public bool IsDbDefault
        {
            get { return _IsDbDefault; }
            set { _IsDbDefault = value; }
        }
        /// <summary>
        /// Starts as true, so the UI model checks the database on setup unless this is cleared,
        /// even when IsDbRequired is false.
        /// </summary>
        private bool _IsDbDefault = true;

        public string Header { get; set; }

        public DbCredentialsModel(ICreateDatabaseCredential createDatabaseCredential)
        {
            _CreateDatabaseCredential = createDatabaseCredential;
        }

        public DatabaseCredential CreateCredential()
        {
            var defaultCredential = _CreateDatabaseCredential.CreateCredential();
            if (defaultCredential == null)
                return null;
            // Credential receives the Clone() of the factory's result. A null result returns null
            // and leaves any earlier Credential in place.
            Credential = defaultCredential.Clone();

            return Credential;
        }

    }

    public class DbCredentialsControlModel : DbCredentialsModel
    {
        readonly string _Key;

        public string Key
        {
            get { return _Key; }
        }

        public string TitleLTID
        {
            get { return Header; }
        }

        public bool IsVisible
        {
            get { return true; }
        }

        public DbCredentialsControlModel(ICreateDatabaseCredential createDatabaseCredential, string key) : base(createDatabaseCredential)
        {
            _Key = key;
        }
    }

}
