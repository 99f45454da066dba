/*
 * Holds a list of EPCVersion records, each a name, file name, path and version as strings, in a
 * DbVarClass subclass whose Dll is EPClient.dll; the list starts empty rather than null.
 */
namespace Alvovio.Diag.Products
{
    using System;
    using System.Collections.Generic;
    using Tables;
    public class EPClientVersions : DbVarClass<EPClientVersions>
    {
        protected override string Dll
        {
            get { return "EPClient.dll"; }
        }

        public List<EPCVersion> VersionList { get; set; }

        public EPClientVersions()
        {
            VersionList = new List<EPCVersion>();
        }
    }

    public class EPCVersion
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Sets every field to an empty string, so a record made this way has no null fields until
        /// one is assigned.
        /// </summary>
        public EPCVersion()
        {
            Name = string.Empty;
            FileName = string.Empty;
            Path = string.Empty;
            Version = string.Empty;
        }

        public EPCVersion(string name, string fileName, string path, string version)
        {
            Name = name;
            FileName = fileName;
            Path = path;
            Version = version;
        }
    }
}
