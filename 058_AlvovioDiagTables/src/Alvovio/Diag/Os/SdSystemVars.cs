/*
 * Holds two kinds of operating system data. SdSystemVersion keeps the parts of a System.Version as
 * settable properties. SdSystem is a DbVarClass that holds the platform, edition, service pack,
 * version and architecture. GetView picks a 32-bit or 64-bit view from the OS architecture value
 * stored in the database.
 */
namespace Alvovio.Diag.Os
{
    using System;
    using System.Text.RegularExpressions;
    using Alvovio.Diag.Database;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Tables;

    #region xml element

    public class SdSystemVersion
    {
        public SdSystemVersion()
        {
        }

        /// <summary>
        /// Copies Build, Major, MajorRevision, Minor and MinorRevision from the given version.
        /// </summary>
        public SdSystemVersion(Version version)
        {
            this.Build = version.Build;
            this.Major = version.Major;
            this.MajorRevision = version.MajorRevision;
            this.Minor = version.Minor;
            this.MinorRevision = version.MinorRevision;
        }

        public int Build { get; set; }

        public int Major { get; set; }

        public short MajorRevision { get; set; }

        public int Minor { get; set; }

        public short MinorRevision { get; set; }

        /// <summary>
        /// Builds a new System.Version from Major, Minor, Build and Revision on every read, so a
        /// negative part makes the Version constructor throw.
        /// </summary>
        public Version Version
        {
            get { return new Version(this.Major, this.Minor, this.Build, this.Revision); }
        }

        public int Revision { get; set; }
    }
    #endregion

    public class SdSystem : DbVarClass<SdSystem>, ISdSystem
    {
        /// <summary>
        /// Returns the same assembly file name that SdVarClassesMoved maps the moved Os classes to.
        /// </summary>
        protected override string Dll
        {
            get
            {
                return "ValreFen.dll";
            }
        }

        /// <summary>The view of the system's own registry and files (the native view).</summary>
        public static SystemView StView { get { return SystemView.Native; } }

        public PlatformID Platform { get; set; }
        public int EditionId { get; set; }
        public string ServicePack { get; set; }

        /// <summary>
        /// Parses the first run of digits in ServicePack, so "Service Pack 2" gives 2 and text with
        /// no digits gives 0. A null ServicePack makes Regex.Match throw.
        /// </summary>
        public int ServicePackI
        {
            get
            {
                var match = Regex.Match(this.ServicePack, @"\d+");
                return match.Success ? int.Parse(match.Value) : 0;
            }
        }

        public string VersionString { get; set; }
        public SdSystemVersion Version { get; set; }
        public SdOs.OsPlatformType PlatformType { get; set; }
        public SdOs.OsType OsType { get; set; }
        public string OsTypeStr { get; set; }
        public SdOs.OsType OsTypeOld { get; set; }
        public string OsTypeOldStr { get; set; }
        public string Name { get; set; }
        public string ProductName { get; set; }
        public SdOs.OsArchitecture Architecture { get; set; }
        public string Model { get; set; }

        #region DbVarNames
        public class DbVarName
        {
            public const string Architecture = "Architecture.Os";
        }

        #endregion

        /// <summary>
        /// Starts from Wow32 and switches to Wow64 only when the stored OS architecture is 64 and
        /// the caller asked for Wow64. Any other request, such as Native on a 64-bit system, gives
        /// Wow32. Any exception while reading the value also leaves Wow32, so this method never
        /// returns Native.
        /// </summary>
        public static SystemView GetView(Db db, SystemView requestedView)
        {
            var result = SystemView.Wow32;
            try
            {
                // Reads the same key that DbVarName.Architecture names.
                var osArch = DbVar.Get<int>(db, "Architecture.Os");
                if (osArch == 64 && requestedView == SystemView.Wow64)
                {
                    result = SystemView.Wow64;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
