/*
 * Holds the connection details for the Oracle database behind the Enforce product, stored as named
 * fields in the Items dictionary built by CreateItems. FillFromConfig reads the JDBC alias and
 * username from Protect/config/Jdbc.properties under the Enforce install path. Without an install
 * path, it uses a local default descriptor when a product variable says a database is present. It
 * then parses host, SID and port from that value, applies any command-line password, saves, and
 * tests when a password was given. Create looks the credential up as the Java subclass on every
 * platform, and UnknownServer supplies a saved default when none is found.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Help.Database;
using Alvovio.Help.Globals;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Products
{
  public class DlpOracleCredential : DatabaseCredential, IOracleCredentialFields
  {
    /// <summary>
    /// Name under which the credential is stored and looked up.
    /// </summary>
    const string CredName = "OracleForEnforce";

    public DlpOracleCredential()
    {
      ForProduct = "Enforce";
    }

    public CredFieldString Server { get { return GetItemAs<CredFieldString>("Server"); } }
    public CredFieldInt Port { get { return GetItemAs<CredFieldInt>("Port"); } }
    public CredFieldString Database { get { return GetItemAs<CredFieldString>("DatabaseName"); } }
    public CredFieldString Username { get { return GetItemAs<CredFieldString>("Username"); } }
    public CredFieldSecureString Password { get { return GetItemAs<CredFieldSecureString>("Password"); } }
    public CredFieldLongString UserConnString { get { return GetItemAs<CredFieldLongString>("ConnectionString"); } }

    /// <summary>
    /// Hook called by FillFromConfig after the alias and username are read, for subclasses that
    /// take more values from the same file; empty here.
    /// </summary>
    protected virtual void ParseAdditionalValues(string filename, string installPath)
    {
    }

    public bool IsAssemblyInPath { get; set; }

    /// <summary>
    /// Both branches look the credential up as the Java subclass under CredName; the Windows branch
    /// also clears _IsInGac first.
    /// </summary>
    public static DlpOracleCredential Create(bool isAllLocked)
    {
      if (OsProperties.Current.CodePlatform != PlatformId.Windows)
      {
        return Find<DlpOracleJavaCredential>(CredName);
      }
      _IsInGac = false;
      return Find<DlpOracleJavaCredential>(CredName);
    }

    /// <summary>
    /// Uses the base lookup only on Windows with _IsInGac set; otherwise it looks up the Java
    /// subclass and returns that lookup's result unchanged.
    /// </summary>
    public static bool TryFind(out DlpOracleCredential credential)
    {
      if (OsProperties.Current.CodePlatform == PlatformId.Windows && _IsInGac)
      {
        return TryFind(CredName, out credential);
      }
      DlpOracleJavaCredential found;

      var not_found = TryFind(CredName, out found);
      credential = found;
      return not_found;
    }

    public static DlpOracleCredential Credential
    {
      get
      {
        DlpOracleCredential credential;
        // When no stored credential is found, UnknownServer creates and saves a default one.
        if (!TryFind(out credential))
        {
          return UnknownServer;
        }
        return credential;
      }
    }

    /// <summary>
    /// Connectivity is proven by running a query against v$version. Failing to get a DbOracle, or
    /// any exception from the query, gives ErrorConnect with the message in errMesg.
    /// </summary>
    protected override StatusType OnTest(out string errMesg)
    {
      errMesg = string.Empty;
      DbOracle db;
      Result result = Utils.TryGetDbOracle(this, out db);
      StatusType status;
      if (result.Status == Result.StatusType.Ok)
      {
        try
        {
          db.ExecuteRows("SELECT * FROM v$version WHERE banner LIKE 'Oracle%'");
          status = StatusType.Ok;
        }
        catch (Exception e)
        {
          errMesg = e.Message;
          status = StatusType.ErrorConnect;
        }
      }
      else
      {
        errMesg = result.Message;
        return StatusType.ErrorConnect;
      }
      return status;
    }

    protected override void OnCloneThis(DatabaseCredential cloneTo)
    {
      // Only IsAssemblyInPath is copied here, and only when the target is a DlpOracleCredential.
      var dlpOracle = cloneTo as DlpOracleCredential;
      if (dlpOracle == null)
      {
        return;
      }
      dlpOracle.IsAssemblyInPath = IsAssemblyInPath;
    }

    /// <summary>
    /// Fills the structured fields from ObtainedValue; an empty value leaves every field as it was.
    /// </summary>
    public override void ParseObtainedValue()
    {
      if (ObtainedValue.IsNullOrEmpty())
      {
        return;
      }
      Server.Value = FindValue("host=", ")");
      Database.Value = FindValue("sid=", ")");
      
      var port = FindValue("port=", ")");
      int portNumber;
      // A missing or non-numeric port leaves Port unchanged and unlocks it so it can be entered by
      // hand.
      if (!(port.IsNullOrEmpty() || !int.TryParse(port, out portNumber)))
      {
        Port.Value = portNumber;
      }
      else
      {
        Port.IsLocked = false;
      }
      // The full value is always kept as the connection string, hidden unless the SID is missing.
      UserConnString.Value = ObtainedValue;
      UserConnString.IsDisplayed = false;
      // Without a SID, only the raw connection string is displayed, and the structured fields are
      // hidden.
      if (string.IsNullOrEmpty(Database.Value))
      {
        Server.IsDisplayed = false;
        Port.IsDisplayed = false;
        Database.IsDisplayed = false;
        UserConnString.IsDisplayed = true;
      }
    }

    /// <summary>
    /// The dictionary keys are the names the property getters read, so renaming a key here breaks
    /// its getter.
    /// </summary>
    public override void CreateItems()
    {
      Items = new Dictionary<string, ICredField>
                  {
                    { "ConnectionString", CredFieldName.Field("ConnectionString", true) },
                    { "Server", CredFieldName.Field("Server", true) },
                    { "Port", CredFieldName.Field("Port", true) },
                    { "DatabaseName", CredFieldName.Field("DatabaseName", true) },
                    { "Username", CredFieldName.Field("Username", true) },
                    { "Password", CredFieldName.Field("Password", true, new SdSecureString()) }
                  }; 
    }

    /// <summary>
    /// Any exception, including bool.Parse on a non-boolean DBPresent value, abandons the fill
    /// silently and skips the save.
    /// </summary>
    internal void FillFromConfig(Db db, string shortName)
    {
      try
      {
        var isWin = OsProperties.Current.CodePlatform == PlatformId.Windows;
        // The Enforce install path comes from the registry map under the key Enforce.InstallPath.
        var installPath = Alvovio.Diag.Tables.FsRegMap.GetPath(db, string.Format("{0}.{1}", "Enforce", "InstallPath"));
        if (!string.IsNullOrEmpty(installPath))
        {
          // The separator conversion lets the same relative path work on non-Windows platforms.
          var filename = System.IO.Path.Combine(installPath, SdPath.ConvertDirectorySeparatorChar(@"Protect\config\Jdbc.properties"));
          if (System.IO.File.Exists(filename))
          {
            var obtained = ConfigFileInfo.LookupProperty(filename, "jdbc.dbalias.oracle-thin");
            // On Windows a leading '@' is dropped from the alias; the Java subclass adds it back
            // when it builds the Windows URL.
            if (isWin && obtained.StartsWith("@"))
            {
              obtained = obtained.Remove(0, 1);
            }
            ObtainedValue = obtained;
            var username = ConfigFileInfo.LookupProperty(filename, "jdbc.username.oracle-thin");
            Username.Value = username;
            // The username read from the file is locked, while the password below is always left
            // editable.
            Username.IsLocked = true;
            // Runs after ObtainedValue is set, since the Java subclass builds its URL from that
            // value.
            ParseAdditionalValues(filename, installPath);
          }
        }
        else
        {
          // With no install path, the product variable Enforce.DBPresent decides whether to assume
          // a local database.
          var present = Alvovio.Diag.Tables.SdProdVar.Get<string>(db, string.Format("{0}.DBPresent", "Enforce"), shortName);
          if (!string.IsNullOrEmpty(present) && bool.Parse(present))
          {
            // Local default descriptor with loopback host, TCP port 1521 and SID protect; the
            // username stays editable.
            ObtainedValue = @"(description=(address=(host=127.0.0.1)(protocol=tcp)(port=1521))(connect_data=(sid=protect)))";
            Username.IsLocked = false;
          }
        }
        Password.IsLocked = false;
        // Parsing must follow the assignment of ObtainedValue above; Save follows so the parsed
        // fields and any command-line password are stored.
        ParseObtainedValue();
        bool updated = SetPasswordIfProvided();
        Save();
        if (updated)
        {
          // Only a command-line password triggers a connection test.
          Test();
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Always returns an empty string.
    /// </summary>
    public override string ConnectionString
    {
      get
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Each read creates a credential through Create, sets SID protect and port 1521, and saves it,
    /// so reading this property writes to the store.
    /// </summary>
    internal static DlpOracleCredential UnknownServer
    {
      get
      {
        DlpOracleCredential cred;
        cred = Create(false);
        cred.IsAssemblyInPath = false;
        cred.Database.Value = "protect";
        cred.Port.Value = 1521;
        cred.Save();
        return cred;
      }
    }

    public bool SetPasswordIfProvided()
    {
      // Returns false and leaves Password untouched when no database password option was given.
      if (!BrileRoProperties.Current.CmdLine.IsCmdLineOption(CmdLineOption.DbPassword))
      {
        return false;
      }
      var pwd = BrileRoProperties.Current.CmdLine.GetCmdOption<string>(CmdLineOption.DbPassword);
      // The secure string type follows the platform: SdSecureString on Windows, LinuxSecureString
      // elsewhere.
      if (OsProperties.Current.CodePlatform == PlatformId.Windows)
      {
        Password.Value = new SdSecureString(pwd);
      }
      else
      {
        Password.Value = new LinuxSecureString(pwd);
      }
      return true;
    }

    private static bool _IsInGac;
  }
}
