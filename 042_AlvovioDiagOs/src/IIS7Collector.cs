/*
 * Reads IIS 7+ configuration through the AppHost admin COM interfaces and stores it in the diag
 * database as a tree of directory rows, each holding name/value property rows. Each public entry
 * point first runs a one-time pass over server-wide sections: application pools, logging, security
 * and ISAPI/CGI restrictions. It then walks site elements down through their applications and
 * virtual directories. Every node gets an IISDir from IISDir.GetIISDir, keyed by a slash path
 * under MACHINE/WEBROOT/APPHOST, and IterateAppHostProperties flattens the node's attributes and
 * nested child elements onto it. The static CommonDataCollected flag makes the server-wide pass
 * run once per collector construction rather than once per site.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Data.SqlClient;
using System.Windows.Markup;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi.IIS7;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Implements the IIISCollector entry points for IIS 7 and later; ScIIS picks it when the
    /// installed IIS major version is 7 or higher.
    /// </summary>
    public class IIS7Collector : IIISCollector
    {
        /// <summary>
        /// Configuration path passed to GetAdminSection for server-level sections, and also the
        /// prefix of every directory path this class writes.
        /// </summary>
        public const string ROOTPATH = @"MACHINE/WEBROOT/APPHOST";

        /// <summary>
        /// Created once per collector and reused for sites, pools and server sections;
        /// application-level handler and document sections are read through a separate instance.
        /// </summary>
        private AppHostAdminManager IISAdmin;

        public IIS7Collector(Db db)
            : base(db)
        {
            this.IISAdmin = new AppHostAdminManager();
            // The flag is static, so resetting it here means the next Enumerate call on any
            // instance repeats the server-wide collection.
            CommonDataCollected = false;
        }

        /// <summary>
        /// Writes the server-wide data, then every site in the sites collection in order; with no
        /// sites section or no collection, only the server-wide data is written.
        /// </summary>
        public override void EnumerateAllWebsites()
        {
            CollectCommonData();
            IAppHostElement rootGroup = IISAdmin.GetAdminSection("system.applicationHost/sites", ROOTPATH);
            if (rootGroup == null || rootGroup.Collection == null)
                return;

            IAppHostElementCollection sites = rootGroup.Collection;
            uint l = sites.Count;
            for (uint i = 0; i < l; i++)
            {
                var elem = sites[i];
                CollectSiteData(elem);
            }
        }

        /// <summary>
        /// Collects only the first site whose name matches Website under string.CompareTo, which is
        /// a culture-sensitive, case-sensitive comparison. A null or empty name returns before
        /// anything is written, including the server-wide data. If no site matches, only the
        /// server-wide data is written.
        /// </summary>
        public override void EnumerateWebsite(string Website)
        {
            if (string.IsNullOrEmpty(Website))
                return;

            CollectCommonData();
            IAppHostElement rootGroup = IISAdmin.GetAdminSection("system.applicationHost/sites", ROOTPATH);
            IAppHostElementCollection sites = rootGroup.Collection;

            uint l = sites.Count;
            for (uint i = 0; i < l; i++)
            {
                var elem = sites[i];

                string site = GetIIS7Property(elem, "Name");
                if (Website.CompareTo(site) == 0)
                {
                    CollectSiteData(elem);
                    return;  // none of further operations are needed
                }
            }
        }

        /// <summary>
        /// Shared by every collector instance; each constructor overwrites the initial true with
        /// false before any Enumerate call can run.
        /// </summary>
        private static bool CommonDataCollected = true;
        private void CollectCommonData()
        {
            if (CommonDataCollected)
                return;

            // Set before the work begins, so if a section read below throws, a later call on the
            // same instance does not retry it.
            CommonDataCollected = true;  // We don't need to do it again
            // collect the Application Pool data
            {
                IAppHostElement appHoostElem = IISAdmin.GetAdminSection("system.applicationHost/applicationPools", ROOTPATH);
                // Creating the root directory first gives the ISAPI restriction list a row to
                // attach to, and also creates MACHINE and MACHINE/WEBROOT as its ancestors.
                IISDir RootDir = IISDir.GetIISDir(this, Database, ROOTPATH);
                if ((appHoostElem != null) && (appHoostElem.Collection != null))
                {
                    IISDir dir = IISDir.GetIISDir(this, Database, @"MACHINE/WEBROOT/APPHOST/APPPOOLS");
                    // The pools section's own attributes go on the APPPOOLS directory; each pool
                    // then gets its own child directory below it.
                    IterateAppHostProperties(appHoostElem, dir, @"MACHINE/WEBROOT/APPHOST/APPPOOLS", "");
                    IAppHostElementCollection ApppPools = appHoostElem.Collection;

                    var poolCount = ApppPools.Count;
                    for (uint i = 0; i < poolCount; i++)
                    {
                        var Pool = ApppPools[i];
                        // For example, a pool named DefaultAppPool maps to
                        // MACHINE/WEBROOT/APPHOST/APPPOOLS/DefaultAppPool. Pool names that differ
                        // only in case share one directory, because GetIISDir looks paths up in
                        // lowercase.
                        string path = @"MACHINE/WEBROOT/APPHOST/APPPOOLS/" + GetIIS7Property(Pool, "name");
                        IISDir poolDir = IISDir.GetIISDir(this, Database, path);
                        // KeyType labels the node kind; pools, sites, applications and virtual
                        // directories each get a distinct value.
                        new IISProperty(poolDir.RowId, "KeyType", IISPropertyTbl.ValueType.SZ, "IIsApplicationPool").Write(Database);
                        IterateAppHostProperties(Pool, poolDir, path, "");
                    }
                }

                // collect the logging properties
                IAppHostElement logSection = IISAdmin.GetAdminSection("system.applicationHost/Log", ROOTPATH);
                if (logSection != null)
                {
                    IISDir logDir = IISDir.GetIISDir(this, Database, @"MACHINE/WEBROOT/APPHOST/Log");
                    IterateAppHostProperties(logSection, logDir, @"MACHINE/WEBROOT/APPHOST/Log", "");
                }

                // collect the security audit properties
                IAppHostElement securitySection = IISAdmin.GetAdminSection("system.applicationHost/Security", ROOTPATH);
                if (securitySection != null)
                {
                    IISDir securityDir = IISDir.GetIISDir(this, Database, @"MACHINE/WEBROOT/APPHOST/Secuity");
                    IterateAppHostProperties(securitySection, securityDir, @"MACHINE/WEBROOT/APPHOST/Secuity", "");
                }

                // collect the Isapi Restiction List info
                IAppHostElement isapiRestrictions = IISAdmin.GetAdminSection("system.webServer/security/isapiCgiRestriction", ROOTPATH);
                // Builds one semicolon-terminated record per restriction entry, for example
                // "False,c:\x.dll,NA,g1,Sample;". The NA field is a fixed literal.
                StringBuilder isapiRestrictionsStr = new StringBuilder();
                IAppHostElementCollection ISAPIns = isapiRestrictions.Collection;
                var isapiCount = ISAPIns.Count;
                for (uint i = 0; i < isapiCount; i++)
                {
                    var restriction = ISAPIns[i];
                    // bool.Parse accepts only true or false, in any case; an empty or other value
                    // throws out of this method and on to the caller of the Enumerate method.
                    bool allowed = bool.Parse(GetIIS7Property(restriction, "allowed"));
                    string path = GetIIS7Property(restriction, "path");
                    string groupId = GetIIS7Property(restriction, "groupId");
                    string desc = GetIIS7Property(restriction, "description");

                    isapiRestrictionsStr.AppendFormat("{0},{1},NA,{2},{3};", allowed, path, groupId, desc);
                }
                // Stored as a single string property on the root directory; it is written even
                // when the list is empty.
                new IISProperty(RootDir.RowId, "IsapiRestrictionList", IISPropertyTbl.ValueType.SZ, isapiRestrictionsStr.ToString()).Write(Database);
            }
        }

        /// <summary>
        /// Writes the site's directory, KeyType and ID, then a flattened bindings string and all
        /// site attributes, and finally each application from the site's collection.
        /// </summary>
        private void CollectSiteData(IAppHostElement SiteElem)
        {
            if (SiteElem == null)
                return;

            string SiteName = GetIIS7Property(SiteElem, "Name");
            // For example, the site "Default Web Site" maps to MACHINE/WEBROOT/APPHOST/Default Web
            // Site.
            string SitePath = string.Format(@"{0}/{1}", ROOTPATH, SiteName);

            IISDir SiteDir = IISDir.GetIISDir(this, Database, SitePath);
            new IISProperty(SiteDir.RowId, "KeyType", IISPropertyTbl.ValueType.SZ, "IIsWebServer").Write(Database);
            new IISProperty(SiteDir.RowId, "ID", IISPropertyTbl.ValueType.SZ, GetIIS7Property(SiteElem, "ID")).Write(Database);

            IAppHostChildElementCollection elemCollection = SiteElem.ChildElements;
            // Wrapping the name makes interop pass it as a BSTR, so the child element is selected
            // by name rather than by position.
            IAppHostElement bindingsElem = elemCollection[new BStrWrapper("Bindings")];
            IAppHostElementCollection bindings = bindingsElem.Collection;
            uint bindingCount = bindings.Count;
            StringBuilder bindingStr = new StringBuilder();
            for (uint i = 0; i < bindingCount; i++)
            {
                var binding = bindings[i];
                var protocol = GetIIS7Property(binding, "Protocol");
                var bindInfo = GetIIS7Property(binding, "bindingInformation");
                // Entries have the form protocol:bindingInformation and are joined with "; ", for
                // example "http:*:80:; https:*:443:".
                if (i != 0)
                    bindingStr.Append("; ");
                bindingStr.Append(protocol);
                bindingStr.Append(":");
                bindingStr.Append(bindInfo);
            }
            new IISProperty(SiteDir.RowId, "Server Bindings", IISPropertyTbl.ValueType.SZ, bindingStr.ToString()).Write(Database);

            // Site attributes and the attributes of nested child elements all go onto the same
            // site directory; the applications in the site's collection are handled separately
            // below.
            IterateAppHostProperties(SiteElem, SiteDir, SitePath, "");

            if (SiteElem.Collection == null)
                return;

            uint l = SiteElem.Collection.Count;
            for (uint i = 0; i < l; i++)
            {
                // An exception inside one application is swallowed, so the remaining applications
                // are still collected.
                try
                {
                    var subElem = SiteElem.Collection[i];
                    CollectApplicationData(subElem, SitePath);  // Nothing else left under Site level except Applications
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Maps an application to a directory under its site, then collects the application's
        /// virtual directories, its handler access policy and its default documents.
        /// </summary>
        private void CollectApplicationData(IAppHostElement AppElem, string sitePath)
        {
            if (AppElem == null)
                return;

            string appName = GetIIS7Property(AppElem, "path");
            // For example, the app path "/shop" gives ".../Default Web Site/shop", and the root
            // app "/" gives ".../Default Web Site/".
            string appPath = string.Format("{0}{1}", sitePath, appName);  // application bears '/'
            // For example, ".../Default Web Site/" becomes ".../Default Web Site/APPROOT", so the
            // root application does not share the site's directory.
            if (appPath.EndsWith("/"))
                appPath += @"APPROOT";  // to make each directory only holds one level children

            IISDir AppDir = IISDir.GetIISDir(this, Database, appPath);
            new IISProperty(AppDir.RowId, "KeyType", IISPropertyTbl.ValueType.SZ, "IIsWebApplication").Write(Database);
            IterateAppHostProperties(AppElem, AppDir, appPath, "");

            if (AppElem.Collection == null)
                return;

            // Enumerate the collection of sub elemnt: VirtualDirectory
            uint l = AppElem.Collection.Count;
            // Each virtual directory is collected on its own; an exception from one is dropped and
            // the loop continues.
            for (uint i = 0; i < l; i++)
            {
                try
                {
                    var subElem = AppElem.Collection[i];
                    CollectVirtualDir(subElem, appPath);
                }
                catch (Exception) { }
            }

            // collect the Handler info
            string fullPath = string.Format("{0}{1}", sitePath, appName);  // application bears '/'
            // fullPath is appPath without the APPROOT suffix, so it is a real configuration path
            // for GetAdminSection, for example "MACHINE/WEBROOT/APPHOST/Default Web Site/" for the
            // root application.
            var tAppHostAdmin = new AppHostAdminManager();
            IAppHostElement handlerSection = tAppHostAdmin.GetAdminSection("system.webServer/handlers", fullPath);
            if (handlerSection != null)
            {
                // Only the accessPolicy attribute of the handlers section is stored; the handler
                // entries themselves are not written.
                var tAccessPolicy = GetIIS7Property(handlerSection, "accessPolicy");
                new IISProperty(AppDir.RowId, "accessPolicy", IISPropertyTbl.ValueType.SZ, tAccessPolicy).Write(Database);
            }

            // document properties
            IAppHostElement docSection = tAppHostAdmin.GetAdminSection("system.webServer/defaultDocument", fullPath);
            if (docSection != null)
            {
                // Document names from the files collection are joined with "; ", for example
                // "Default.htm; index.html"; an empty collection yields an empty DefaultDoc value.
                IAppHostElement files = docSection.GetElementByName("files");
                IAppHostElementCollection documents = files.Collection;
                var docCount = documents.Count;
                StringBuilder docsStr = new StringBuilder();
                for (uint i = 0; i < docCount; i++)
                {
                    var doc = documents[i];
                    var docPath = GetIIS7Property(doc, "value");
                    if (i != 0)
                        docsStr.Append("; ");
                    docsStr.Append(docPath);
                }
                new IISProperty(AppDir.RowId, "DefaultDoc", IISPropertyTbl.ValueType.SZ, docsStr.ToString()).Write(Database);
            }
        }

        /// <summary>
        /// Appends the virtual directory's path straight onto the application's directory path; for
        /// example, "/images" under ".../shop" gives ".../shop/images".
        /// </summary>
        private void CollectVirtualDir(IAppHostElement Elem, string appPath)
        {
            if (Elem == null)
                return;

            var virName = GetIIS7Property(Elem, "path");
            var dirPath = string.Format("{0}{1}", appPath, virName);  // The applicationPath should already have a '/'
            IISDir virDir = IISDir.GetIISDir(this, Database, dirPath);
            new IISProperty(virDir.RowId, "KeyType", IISPropertyTbl.ValueType.SZ, "IIsWebVirtualDir").Write(Database); // To stay with IIS6 behavior
            IterateAppHostProperties(Elem, virDir, dirPath, "");
        }

        /// <summary>
        /// Flattens an element into property rows on a single directory: first its own attributes,
        /// then each child element recursively. Names are prefixed with the dotted chain of
        /// child-element names, such as processModel.identityType. Top-level calls pass an empty
        /// prefix, so those attributes keep their plain names.
        /// </summary>
        private void IterateAppHostProperties(IAppHostElement elem, IISDir iisDir, string ElemPath, string ParentPropertyName)
        {
            if (elem == null || elem.Properties == null)
                return;

            // Write all the meta property under the elem
            var l = elem.Properties.Count;
            for (uint i = 0; i < l; i++)
            {
                try
                {
                    var prop = elem.Properties[i];
                    // A property whose read or write throws is skipped on its own; Value is stored
                    // via ToString, so a null value also ends up in that skip.
                    if (string.IsNullOrEmpty(ParentPropertyName))
                        new IISProperty(iisDir.RowId, prop.Name, GetPropValueType(prop), prop.Value.ToString()).Write(Database);
                    else
                        new IISProperty(iisDir.RowId, ParentPropertyName + "." + prop.Name, GetPropValueType(prop), prop.Value.ToString()).Write(Database);
                }
                catch (Exception) { }
            }

            // Now iterate on the sub-element
            if (elem.ChildElements == null)
                return;

            var subCount = elem.ChildElements.Count;
            for (uint i = 0; i < subCount; i++)
            {
                try
                {
                    // Recursion depth follows the nesting of the configuration elements; this try
                    // keeps one failing child from stopping its siblings.
                    var subElem = elem.ChildElements[i];
                    if (string.IsNullOrEmpty(ParentPropertyName))
                        IterateAppHostProperties(subElem, iisDir, ElemPath, subElem.Name);
                    else
                        IterateAppHostProperties(subElem, iisDir, ElemPath, ParentPropertyName + "." + subElem.Name);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Read a property with an IAppHostElement
        /// </summary>
        private string GetIIS7Property(IAppHostElement pElement, string PropertyName)
        {
            // A missing attribute yields an empty string rather than null, so callers can
            // concatenate and compare without checks; the element itself must be non-null.
            IAppHostProperty property = pElement.GetPropertyByName(PropertyName);
            if (property == null)
                return String.Empty;
            else
                return property.StringValue;
        }

        /// <summary>
        /// Returns the enum's default member for every property, so all rows written through
        /// IterateAppHostProperties share one value type.
        /// </summary>
        private IISPropertyTbl.ValueType GetPropValueType(IAppHostProperty prop)
        {
            return default(IISPropertyTbl.ValueType);
        }
    }
}
