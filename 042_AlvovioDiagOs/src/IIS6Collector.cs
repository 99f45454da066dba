using System;
using System.DirectoryServices;
using System.IO;
using System.Security.Permissions;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Os
{
    public class IIS6Collector : IIISCollector
    {
        internal const string IISRoot = "IIS://localhost/";

        public IIS6Collector(Db db)
            : base(db)
        { }

        public override void EnumerateWebsite(string WebSiteName)
        {
            var siteRoot = new DirectoryEntry(Path.Combine(IISRoot , "W3SVC"));
            //Check each website in the w3svc for the correct name.
            foreach (DirectoryEntry site in siteRoot.Children)
            {
                PropertyValueCollection propertyValues = site.Properties["ServerComment"];
                if (propertyValues != null && propertyValues.Count > 0)
                {
                    foreach (object propertyValue in propertyValues)
                    {
                        string propertyValueAsString = Convert.ToString(propertyValue);
                        if (string.IsNullOrEmpty(propertyValueAsString))
                            continue;
                        // This is a substring test, so "Site" also selects "Default Site". A site
                        // is collected once for each matching ServerComment value, and a null name
                        // selects nothing.
                        if (WebSiteName != null && propertyValueAsString.Contains(WebSiteName))
                        {
                            CollectWebsiteData(site.Path);
                        }
                    }
                }
            }
        }

        public override void EnumerateAllWebsites()
        {
            CollectWebsiteData(Path.Combine(IISRoot,"W3SVC"));
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private int GetDirectoryEntryProperties(string adsiPath, IISDir iisDir)
        {
            int ret = 0;

            var directory = new DirectoryEntry(adsiPath);

            IISPropertyTbl.ValueType iisPropertyType = IISPropertyTbl.ValueType.Unknown;
            try
            {
                foreach (string propertyName in directory.Properties.PropertyNames)
                {
                    // The type is reset for each property. A property with no values is written as
                    // Unknown with an empty string, and with several values the type of the last
                    // one is kept.
                    iisPropertyType = IISPropertyTbl.ValueType.Unknown;
                    var propertyValuesBuilder = new StringBuilder();
                    foreach (var propertyValue in directory.Properties[propertyName])//all the values of a property might have mixed types?
                    {
                        iisPropertyType = IISPropertyTbl.GetValueType(propertyValue);
                        // Values are joined with a trailing separator, e.g. values a and b give
                        // "a; b; ".
                        propertyValuesBuilder.Append(Convert.ToString(propertyValue) + "; ");
                    }
                    var sdIisProperty = new IISProperty(
                            iisDir.RowId,
                            propertyName,
                            iisPropertyType,
                            propertyValuesBuilder.ToString());
                    sdIisProperty.Write(Database);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                // A return of 1 means the walk over properties stopped early; rows written before
                // the failure stay in the database.
                ret = 1;
            }
            finally
            {
                directory.Close();
            }
            return ret;
        }

        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private void CollectWebsiteData(string adsiPath)
        {
            // The IISDir's RowId links the properties written below to this node.
            IISDir newIISDir = IISDir.GetIISDir(this,Database, RemoveRoot(adsiPath));
            var directoryEntry = new DirectoryEntry(adsiPath);
            try
            {
                GetDirectoryEntryProperties(adsiPath, newIISDir);

                foreach (DirectoryEntry entry in directoryEntry.Children)
                {
                    // Each child recurses with its own ADSI path, so the whole subtree under the
                    // start node is visited depth first.
                    CollectWebsiteData(entry.Path);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            finally
            {
                directoryEntry.Close();
            }
        }

        //used by the test solely to look at the ie's.
        internal static string RemoveRoot(string adsiPath)
        {
            if (adsiPath.Length < IISRoot.Length)
                return "IIS";

            return adsiPath.Remove(0, IISRoot.Length);
        }
    }
}
