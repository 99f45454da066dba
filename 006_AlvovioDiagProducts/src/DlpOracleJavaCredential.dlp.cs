/*
 * Extends the Enforce Oracle credential with four hidden string fields, Driver, Java, Jars and
 * Url, holding what is needed to reach the database through a Java JDBC driver. They are filled by
 * the ParseAdditionalValues hook, which FillFromConfig calls with the Jdbc.properties path and the
 * install path. The ojdbc jar location is found by searching known folders under the install path,
 * then cached in a static field shared by all instances.
 */
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Products
{
  public class DlpOracleJavaCredential : DlpOracleCredential, IJavaOracleCredentialFields
  {
    const string DriverStr = "Driver";
    const string JavaStr = "Java";
    const string JarsStr = "Jars";
    const string UrlStr = "Url";
    static string _OjdbcDriver;

    public DlpOracleJavaCredential()
    {
      ForProduct = "Enforce";
    }

    static readonly List<string> _FieldNames = new List<string> { DriverStr, JavaStr, JarsStr, UrlStr };


    public CredFieldString Driver { get { return GetItemAs<CredFieldString>(DriverStr); } }
    public CredFieldString Java { get { return GetItemAs<CredFieldString>(JavaStr); } }
    public CredFieldString Jars { get { return GetItemAs<CredFieldString>(JarsStr); } }
    public CredFieldString Url { get { return GetItemAs<CredFieldString>(UrlStr); } }

    public override void CreateItems()
    {
      base.CreateItems();
      foreach (var name in _FieldNames)
      {
        // Added after the base fields, so the six base keys exist too; each new field starts empty
        // and hidden.
        Items.Add(name, new CredFieldString(name, string.Empty, string.Empty, true) { IsDisplayed = false });
      }
    }

    protected override void ParseAdditionalValues(string filename, string installPath)
    {
      string fmt;
      if (OsProperties.Current.CodePlatform == PlatformId.Windows)
      {
        // Windows restores the '@' before the alias that FillFromConfig stripped from
        // ObtainedValue; elsewhere the alias is used as read.
        fmt = "jdbc:{0}:@{1}";
        Java.Value = string.Format(@"{0}\jre\bin\java", installPath);
        Jars.Value = GetOjdbcPath(installPath);
      }
      else
      {
        fmt = "jdbc:{0}:{1}";
        Java.Value = string.Format(@"{0}/jre/bin/java", installPath);
        // A trailing ':' is appended to the jar path on non-Windows platforms.
        Jars.Value = GetOjdbcPath(installPath) + ":";
      }
      Driver.Value = ConfigFileInfo.LookupProperty(filename, "jdbc.driver.oracle-thin").Trim();
      var subprotocol = ConfigFileInfo.LookupProperty(filename, "jdbc.subprotocol.oracle-thin").Trim();
      // For example, subprotocol "oracle:thin" and alias "dbhost:1521:protect" give
      // "jdbc:oracle:thin:@dbhost:1521:protect" on Windows.
      Url.Value = string.Format(fmt, subprotocol.Trim(), ObtainedValue.Trim());
    }

    /// <summary>
    /// Searches the three folders in order and returns the first ojdbc*.jar found, caching it for
    /// all later calls whatever installPath they pass. With no match it returns installPath itself,
    /// uncached, so the search repeats next time.
    /// </summary>
    string GetOjdbcPath(string installPath)
    {
      if (!string.IsNullOrEmpty(_OjdbcDriver))
      {
        return _OjdbcDriver;
      }
      var cfgPaths = new List<string>
                     {
                       @"\Protect\lib\jar",
                       @"\Protect\tomcat\lib",
                       @"\.install4j\user"
                     };
      foreach (var s in cfgPaths)
      {
        // Relative paths are written with backslashes and converted to forward slashes off
        // Windows.
        var cfgPath = OsProperties.Current.CodePlatform == PlatformId.Windows ? s : s.Replace(@"\", "/");
        cfgPath = string.Format("{0}{1}", installPath, cfgPath);
        if (!System.IO.Directory.Exists(cfgPath))
        {
          continue;
        }
        foreach(var driver in System.IO.Directory.GetFiles(cfgPath, "ojdbc*.jar"))
        {
          _OjdbcDriver = driver;
          return driver;
        }
      }
      return installPath;
    }
  }
}
