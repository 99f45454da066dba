using System;
using System.Collections.Generic;

using sd = Alvovio.Diag;

namespace Alvovio.Diag.Products
{
    [System.Windows.Markup.ContentPropertyAttribute ( "SupportedOs" )]
    public class RptSystemRequirements : sd.Framework.ParameterizedReporter
    {
        // This method is called only when generating this reporter directly in the product report.
        public override string TitleForReporting { get { return "Check system requirements"; } }

        /// <summary>
        /// The order must match the entries in _TitleNames, because Run indexes that list by this
        /// value.
        /// </summary>
        public enum InstallType
        {
            Any,
            Local,
            Remote,
        }

        public InstallType TypeOfInstall { get; set; }
        public string TitleProductName { get; set; }

        public override string Title { get { return _Title; } }
        /// <summary>
        /// One entry per InstallType value, in the same order: Any, Local, Remote.
        /// </summary>
        List<TitleName> _TitleNames =
            new List<TitleName>()
            {
                new TitleName ( "RptSysReq_Meets_LT",
                                "RptSysReq_NotMeets_LT" ),
                new TitleName ( "RptSysReq_Local_Meets_LT",
                                "RptSysReq_Local_NotMeets_LT" ),
                new TitleName ( "RptSysReq_Remote_Meets_LT",
                                "RptSysReq_Remote_NotMeets_LT" ),
            };

        /// <summary>
        /// Stays empty until Run finishes, so Title reads empty before that.
        /// </summary>
        string _Title = string.Empty;

        public RptSystemRequirements () : base ()
        {
            TypeOfInstall = InstallType.Any;

            SetCategory = sd.Database.ProdScan.CategoryType.Prerequisites;
            SupportedOs = new List<SupportedOsType> ();
        }

        protected override string ReportName { get { return "RptSysReq"; } }

        public List<SupportedOsType> SupportedOs { get; private set; }

        public int? DiskSpaceSystemMBRequired { get; set; }
        public int? DiskSpaceSystemMBRecommended { get; set; }

        public int? DiskSpaceMBRequired { get; set; }
        public int? DiskSpaceMBRecommended { get; set; }

        /// <remarks>
        /// Make sure to specify in both or none of Required & Recommended.
        /// </remarks>
        public int? RamMB32bitRequired { get; set; }
        public int? RamMB32bitRecommended { get; set; }
        public int? RamMB64bitRequired { get; set; }
        public int? RamMB64bitRecommended { get; set; }

        /// <summary>
        /// Number of CPUs configured for the system.
        /// If not specified (ie. null), it wi not be part of System Requirement report
        /// </summary>
        public int? NumCpusRequired { get; set; }

        /// <summary>
        /// Number of CPUs recommended for the system.
        /// If not specified (ie. null), it wi not be part of System Requirement report
        /// </summary>
        public int? NumCpusRecommended { get; set; }

        /// <summary>
        /// CPU frequency in MHz required for the product to function. If not specified (ie. 
        /// null), it wi not be part of System Requirement report
        /// </summary>
        public int? CpuSpeedMHzRequired { get; set; }

        /// <summary>
        /// CPU frequency in MHz recommended for the product. If not specified (ie. 
        /// null), it wi not be part of System Requirement report
        /// </summary>
        public int? CpuSpeedMHzRecommended { get; set; }

        /// <summary>
        /// Display resolution required. Specified in the format "WWWWxHHHH", where
        /// WWWW is horizontal resolution in pixels and HHHH is the vertical resolution
        /// in pixels.
        /// If not specified (null), no test w be part of the test report.
        /// </summary>

        public string ResolutionRequired { get; set; }

        /// <summary>
        /// Display resolution recommended. Specified in the format "WWWWxHHHH", where
        /// WWWW is horizontal resolution in pixels and HHHH is the vertical resolution
        /// in pixels.
        /// If not specified (null), no test will be part of the test report.
        /// </summary>

        public string ResolutionRecommended { get; set; }

        /// <summary>
        /// Display color depth required (in terms of bits per pixel).
        /// If not specified (null), no test w be part of the test report.
        /// </summary>
        public int? ColorDepthRequired { get; set; }

        /// <summary>
        /// Display color depth recommended (in terms of bits per pixel).
        /// If not specified (null), no test w be part of the test report.
        /// </summary>
        public int? ColorDepthRecommended { get; set; }

        public int? IEMajorVersionRequired { get; set; }
        public int? IEMajorVersionRecommended { get; set; }

        /// <summary>
        /// Framework version required to be installed, as a string.
        /// Omit the leading v.
        /// For versions, the "." character is used as field separator.
        /// All versions usually have at least 2 fields, but can have up to 4.
        /// Comparison is based on the value of the version fields.
        /// If the corresponding fields are missing, missing fields are considered to be 0.
        /// For instance, 4.0 is considered to be equal to 4
        /// While 3.0.1 is considered less than 4.0.0
        /// </summary>
        /// <remarks>
        /// Version fields are compared, not strings.
        /// 4.0 is considered = 4.0.0.0 = 4
        /// 3.0.30319 is considered > 3.0.0
        /// Valid formats: 3.0.x.x, 3.0.x, 3.0, 4.0, 4.0.x, 4.0.x.0
        /// but not: 0.3.0.1, 1.2.3.4, 3.55, 3, etc...
        /// </remarks>
        public string DotNetVersionRequired { get; set; }

        /// <summary>
        /// Recommended framework version to be installed.
        /// See DotNetVersionRequired for format sample.
        /// </summary>
        /// <remarks>
        /// See also DotNetVersionRequired for format sample info.
        /// </remarks>
        public string DotNetVersionRecommended { get; set; }
        public bool AcceptNewerDotNetVersions { get; set; }

        public void WarnIfClusterService ()
        {
            try
            {
                // A null result or a failed lookup is swallowed by the catch, so no test is added.
                var sys = sd.Tables.DbVarClass<sd.Os.SdSystem>.Lookup ( Db, sd.Framework.App.Current.ExecutionDir );
                if ( sys.Name.ToLowerInvariant ().Contains ( "cluster server" ) )
                {
                    AddTest (
                        new sd.Framework.RptTestSingleCol ( "ClusterServer",
                                                            sd.Tables.SdRptTbl.StatusType.Warning,
                                                            "RptSysReq_ClusterServices_LT" ) );
                }
            }
            catch // We don't want to stop because of this error.
            { }
        }

        public void WarnIfTerminalServicesAppServer ()
        {
            try
            {
                // Check if Terminal Services application mode is enabled and warn if it is.
                var termServ = sd.Tables.DbVarClass<sd.Os.TerminalServices>.Lookup ( Db, sd.Framework.App.Current.ExecutionDir );
                // A disabled login gives only an Info entry; only application mode gives a
                // Warning.
                if ( termServ.IsLoginEnabled )
                {
                    if ( termServ.Mode == sd.Os.TerminalServices.ModeType.Application )
                    {
                        AddTest (
                            new sd.Framework.RptTestSingleCol ( "TermServ",
                                                                sd.Tables.SdRptTbl.StatusType.Warning,
                                                                "RptSysReq_TermServ_AppServer_LT" ) );
                    }
                    else if ( termServ.Mode == sd.Os.TerminalServices.ModeType.Remote )
                    {
                        AddTest (
                            new sd.Framework.RptTestSingleCol ( "TermServ",
                                                                sd.Tables.SdRptTbl.StatusType.Info,
                                                                "RptSysReq_TermServ_RDP_LT" ) );
                    }
                    else
                    {
                        AddTest (
                            new sd.Framework.RptTestSingleCol ( "TermServ",
                                                                sd.Tables.SdRptTbl.StatusType.Info,
                                                                "RptSysReq_TermServ_NA_LT" ) );
                    }
                }
                else
                {
                    AddTest (
                        new sd.Framework.RptTestSingleCol ( "TermServ",
                                                            sd.Tables.SdRptTbl.StatusType.Info,
                                                            "RptSysReq_TermServ_Disabled_LT" ) );
                }
            }
            catch // We don't want to stop because of this error.
            { }
        }

        public override sd.Tables.SdCmdTbl.Status Run ()
        {
            // Create tests for: Os version, disk space, memory, CPU, display, IE version, .NET version

            // Begin with OS: we need to find if the correct Windows is installed with the correct service pack.
            var arch = CheckOs ();

            CheckDiskSpace ();

            CheckMemory ( arch );

            CheckCpus ();

            CheckDisplay ();

            CheckIEVersion ();

            CheckDotNetVersion ();

            // Update the title.
            string key = Status == sd.Tables.SdRptTbl.StatusType.Good ? _TitleNames[(int)TypeOfInstall].Meets : _TitleNames[(int)TypeOfInstall].DoesNotMeet;
            // Only a Good overall status gives the "meets" title, so any Warning, Error or Unknown
            // gives "does not meet". The product name goes into the localized string.
            _Title = sd.Framework.LtString.Format ( key, TitleProductName );

            return sd.Tables.SdCmdTbl.Status.OK;
        }

        protected virtual sd.Framework.SdOs.OsArchitecture? CheckOs ()
        {
            var os = sd.Tables.DbVarClass<sd.Os.SdSystem>.Lookup ( Db, sd.Framework.App.Current.ExecutionDir );
            // Do we have any restrictions on OS?
            if ( SupportedOs.Count > 0 )
            {
                // When there is no system info, null is returned, so CheckMemory also falls back
                // to the 32-bit figures.
                if ( os == null )
                {
                    AddTest (
                        new sd.Framework.RptTestSingleCol ( "Os",
                                                            sd.Tables.SdRptTbl.StatusType.Unknown,
                                                            BuildLT ( "OsUnknown" ) ) );
                    return null;
                }
                else
                {
                    foreach ( var supportedOS in SupportedOs )
                    {
                        // The first entry that matches both type and architecture decides the
                        // result; later entries are never checked.
                        if ( os.OsType == supportedOS.OsType &&
                            supportedOS.Architecture.Supports ( os.Architecture ) )
                        {
                            // A matched OS with too low a service pack is an Error, but it still
                            // returns the architecture so the memory check runs.
                            if ( os.ServicePackI < supportedOS.MinServicePack )
                            {
                                AddTest (
                                    new sd.Framework.RptTestSingleCol ( "Os",
                                                                        sd.Tables.SdRptTbl.StatusType.Error,
                                                                        BuildLT ( "OsSpNotSupported", os.Name, supportedOS.MinServicePack.ToString () ) ) );
                            }
                            else
                            {
                                AddTest (
                                    new sd.Framework.RptTestSingleCol ( "Os",
                                                                        sd.Tables.SdRptTbl.StatusType.Good,
                                                                        BuildLT ( "OsSupported", os.Name ) ) );
                            }
                            return os.Architecture;
                        }
                    }

                    AddTest (
                        new sd.Framework.RptTestSingleCol ( "Os",
                                                            sd.Tables.SdRptTbl.StatusType.Error,
                                                            BuildLT ( "OsNotSupported", os.Name ) ) );
                }
                // Also reached after an OsNotSupported error, so later checks still get the real
                // architecture.
                return os.Architecture;
            }
            return os != null ? os.Architecture : (sd.Framework.SdOs.OsArchitecture?)null;
        }

        protected virtual void CheckDiskSpace ()
        {
            // Test if nothing was specified (ie. null) in requirements, do not perform this check
            if ( !( DiskSpaceMBRecommended.HasValue ||
                    DiskSpaceMBRequired.HasValue ||
                    DiskSpaceSystemMBRecommended.HasValue ||
                    DiskSpaceSystemMBRequired.HasValue ) )
                return;

            // Falls back to "c:" when the SystemDrive environment variable is not recorded.
            // Lower-casing makes the prefix match below ignore case.
            var sysDrive = sd.Tables.OsVarTbl.Get<string> ( Db,
                                                            sd.Tables.OsVarTbl.VarType.Environment,
                                                            "SystemDrive",
                                                            sd.Tables.OsVarTbl.MatchType.Exact ) ?? "c:";
            sysDrive = sysDrive.ToLowerInvariant ();

            long sysDriveBytes = 0, allBytes = 0;
            // Go thru drives.
            foreach ( var drive in sd.Framework.TableRow<sd.Tables.FsDrive, sd.Tables.FsDriveTbl>.LookupList ( Db ) )
            {
                // Only fixed drives count, so removable and network space are left out of both
                // totals.
                if ( drive.DriveType == System.IO.DriveType.Fixed )
                {
                    allBytes += drive.AvailFreeSpaceI;
                    if ( drive.Name.ToLowerInvariant ().StartsWith ( sysDrive ) )
                        sysDriveBytes += drive.AvailFreeSpaceI;
                }
            }

            // If only the system-drive limits are set, both values here are null and AddSizeTest
            // adds no test.
            AddSizeTest ( allBytes, DiskSpaceMBRequired, DiskSpaceMBRecommended, "TotalDiskSpace", 100 );

            AddSizeTest ( sysDriveBytes, DiskSpaceSystemMBRequired, DiskSpaceSystemMBRecommended, "SystemDiskSpace", 100 );
        }

        /// <summary>
        /// Add a test of size - in testing package add the right message.
        /// </summary>
        /// <param name="observed">Size that is observed.</param>
        /// <param name="MBRequired">Size required - optional.</param>
        /// <param name="MBRecommended">Size recommended - optional</param>
        /// <param name="id">Identifier of the test</param>
        /// <param name="percent">If the testing package uses something else than 100% of the resource, specify it here.</param>
        protected void AddSizeTest ( long observed, int? MBRequired, int? MBRecommended, string id, int percent = 100 )
        {
            // The displayed figures use the full amount, while the usage figures scale it by
            // percent for the comparison. For example, 2048 MB at 98% is compared as about 2007 MB
            // but displayed as 2048 MB.
            var required = CalculateMebiPercent ( MBRequired ?? 0, 100 );
            var usageRequired = CalculateMebiPercent ( MBRequired ?? 0, percent );
            // If no recommendation is given, the required value is used, so the warning band is
            // empty.
            var recommended = CalculateMebiPercent ( MBRecommended ?? MBRequired ?? 0, 100 );
            var usageRecommended = CalculateMebiPercent ( MBRecommended ?? MBRequired ?? 0, percent );
            if ( MBRequired != null || MBRecommended != null )
            {
                // The result name is appended to id to form the message key, e.g. "MemWarning".
                var type = InterpretNumericTest ( observed, usageRequired, usageRecommended );
                AddTest ( new sd.Framework.RptTestSingleCol ( id,
                                                type,
                                                BuildLT ( id + type.ToString (),
                                                sd.Framework.SdConvert.FormatSize ( observed ),
                                                sd.Framework.SdConvert.FormatSize ( required ),
                                                sd.Framework.SdConvert.FormatSize ( recommended ) ) ) );
            }
        }

        private sd.Tables.SdRptTbl.StatusType InterpretNumericTest ( long observed, long required, long recommended )
        {
            if ( observed < required )
                return sd.Tables.SdRptTbl.StatusType.Error;
            if ( observed < recommended )
                return sd.Tables.SdRptTbl.StatusType.Warning;
            return sd.Tables.SdRptTbl.StatusType.Good;
        }


        protected void AddNumericTest ( long observed, int? nRequired, int? nRecommended, string id )
        {
            // Shorten later calls
            int required = nRequired ?? 0;
            // Unlike AddSizeTest, a test is added only when both values are set; if only one is
            // set, nothing is reported.
            int recommended = nRecommended ?? required;

            if ( nRequired != null && nRecommended != null )
            {
                var type = InterpretNumericTest ( observed, required, recommended );
                AddTest (
                    new sd.Framework.RptTestSingleCol ( id,
                                                        type,
                                                        BuildLT ( id + type.ToString (),
                                                        observed.ToString (),
                                                        required.ToString (),
                                                        recommended.ToString () ) ) );
            }
        }

        /// <summary>
        /// Create tests for the supplied frequency. Test will add 'Mhz' to the display strings.
        /// </summary>
        /// <param name="MHzObserved">Observed frequency expressed in MHz.</param>
        /// <param name="MHzRequired">Required frequency expressed in MHz.</param>
        /// <param name="MHzRecommended">Recommended frequency expressed in MHz.</param>
        /// <param name="id">Identifier of the test.</param>
        /// <param name="percent">Percent of resource consumed by product. Optional, detault = 100%</param>
        protected void AddFrequencyTest ( int MHzObserved, int? MHzRequired, int? MHzRecommended, string id, int percent = 100 )
        {
            long required = MHzRequired ?? 0;
            // Scaled before the comparison: 2000 MHz at 95% gives a limit of 1900 MHz, while 2000
            // is still what is shown.
            long usageRequired = required * percent / 100;
            long recommended = MHzRecommended ?? required;
            long usageRecommended = recommended * percent / 100;

            // Do we have any restrictions on CPUs?
            if ( MHzRequired != null && MHzRecommended != null )
            {
                var type = InterpretNumericTest ( MHzObserved, usageRequired, usageRecommended );

                AddTest (
                            new sd.Framework.RptTestSingleCol ( id,
                                                                type,
                                                                BuildLT ( id + type.ToString (),
                                                                sd.Framework.SdConvert.FormatFreq ( MHzObserved ),
                                                                sd.Framework.SdConvert.FormatFreq ( (int)required ),
                                                                sd.Framework.SdConvert.FormatFreq ( (int)recommended ) ) ) );
            }
        }

        protected virtual void CheckMemory ( sd.Framework.SdOs.OsArchitecture? arch )
        {
            int? requiredRam = RamMB32bitRequired;
            int? recommendedRam = RamMB32bitRecommended;
            // Any architecture other than x64, or none at all, uses the 32-bit figures.
            if ( arch.HasValue &&
                arch == sd.Framework.SdOs.OsArchitecture.x64 )
            {
                requiredRam = RamMB64bitRequired;
                recommendedRam = RamMB64bitRecommended;
            }

            if ( requiredRam != null || recommendedRam != null )
            {
                var mem = sd.Tables.DbVarClass<sd.Os.Memory>.Lookup ( Db, sd.Framework.App.Current.ExecutionDir );

                if ( mem == null )
                {
                    {
                        AddTest (
                            new sd.Framework.RptTestSingleCol ( "Mem",
                                                                sd.Tables.SdRptTbl.StatusType.Unknown,
                                                                BuildLT ( "MemUnknown" ) ) );
                    }
                }
                else
                {
                    // Compared at 98% of the requirement, since reported physical memory can fall
                    // a little short of the installed amount.
                    AddSizeTest ( (long)mem.TotalPhys, requiredRam, recommendedRam, "Mem", 98 );
                }
            }
        }

        protected virtual void CheckCpus ()
        {
            // Do not perform checks if both are not specified.
            if ( NumCpusRequired == null &&
                NumCpusRecommended == null &&
                CpuSpeedMHzRequired == null &&
                CpuSpeedMHzRecommended == null )
            {
                return;
            }

            // Runs if any one of the four values is set, but each helper below still needs its own
            // pair to be set.
            var cpuinfos = sd.Os.CpuModelInfo.LookupAll ( Db );

            if ( cpuinfos == null || cpuinfos.Count == 0 )
            {
                AddTest (
                    new sd.Framework.RptTestSingleCol ( "Cpu",
                                                        sd.Tables.SdRptTbl.StatusType.Unknown,
                                                        BuildLT ( "CpuUnknown_LT" ) ) );
            }
            else
            {
                int count = 0;
                // Adds up the CPU count across all model entries.
                cpuinfos.ForEach ( delegate ( sd.Os.CpuModelInfo cpuinfo ) { count += cpuinfo.Count; } );
                AddNumericTest ( count, NumCpusRequired, NumCpusRecommended, "CpuN" ); 
                // Only the first entry's speed is checked, at 95% of the requirement.
                AddFrequencyTest ( cpuinfos[0].MHz, CpuSpeedMHzRequired, CpuSpeedMHzRecommended, "Cpu", 95 );
            }
        }

        protected virtual void CheckDisplay ()
        {
            if ( ResolutionRequired != null || ResolutionRecommended != null || ColorDepthRequired != null || ColorDepthRecommended != null )
            {
                // The resolution is turned into a rectangle string with a 0:0 origin, so only its
                // size is used.
                var required = new sd.Os.Rectangle ( "0:0:" + ResolutionRequired ).size;
                var recommended = new sd.Os.Rectangle ( "0:0:" + ResolutionRecommended ).size;
                // A missing depth defaults to 1 bit, so any real display passes that side.
                int requiredD = ColorDepthRequired ?? 1;
                int recommendedD = ColorDepthRecommended ?? 1;
                // Summary over all displays. notLarger stays true only if every display meets the
                // recommended size; notSmaller stays true only if none is below the required size.
                // smaller means some display meets the required size; larger means some display
                // meets the recommended size.
                bool smaller = false;
                bool notSmaller = true;
                bool larger = false;
                bool notLarger = true;
                bool smallerD = true;
                bool notSmallerD = true;
                foreach ( var info in sd.Os.DisplayInfo.LookupAll ( Db ) )
                {
                    if ( info.Bounds.size.IsSmallerThan ( required ) )
                    {
                        notSmaller = false;
                        notLarger = false;
                    }
                    else if ( info.Bounds.size.IsSmallerThan ( recommended ) )
                    {
                        smaller = true;
                        notLarger = false;
                    }
                    else
                    {
                        smaller = true;
                        larger = true;
                    }

                    // Bits per pixel information.
                    if ( info.BitsPerPixel < requiredD )
                    {
                        smallerD = false;
                        notSmallerD = false;
                    }
                    else if ( info.BitsPerPixel < recommendedD )
                        notSmallerD = false;
                }

                // We have resolution requirements
                if ( ResolutionRequired != null || ResolutionRecommended != null )
                {
                    sd.Tables.SdRptTbl.StatusType type = sd.Tables.SdRptTbl.StatusType.Unknown;
                    string partialStr = string.Empty;
                    string res = string.Empty;
                    // With no displays found, notLarger is still true, so the result is Good.
                    if ( notLarger )
                        type = sd.Tables.SdRptTbl.StatusType.Good;
                    else if ( notSmaller )
                    {
                        if ( larger )
                            type = sd.Tables.SdRptTbl.StatusType.Good;
                        else
                        {
                            type = sd.Tables.SdRptTbl.StatusType.Warning;
                            res = ResolutionRecommended.Replace ( ':', 'x' );
                        }
                    }
                    else if ( smaller )
                    {
                        type = sd.Tables.SdRptTbl.StatusType.Warning;
                        // Some displays meet the requirement and others do not, so a "Partial"
                        // message key is used.
                        partialStr = "Partial";
                        res = ResolutionRequired.Replace ( ':', 'x' );
                    }
                    else
                    {
                        type = sd.Tables.SdRptTbl.StatusType.Error;
                        res = ResolutionRequired.Replace ( ':', 'x' );
                    }

                    AddTest ( new sd.Framework.RptTestSingleCol ( "Display",
                                                                type,
                                                                BuildLT ( "Display" + partialStr + type.ToString (), res ) ) );
                }

                // We have color depth requirements
                if ( ColorDepthRequired != null || ColorDepthRecommended != null )
                {
                    sd.Tables.SdRptTbl.StatusType type = sd.Tables.SdRptTbl.StatusType.Unknown;
                    // num stays 0 for Good, because the message then has no target depth to show.
                    int num = 0;

                    if ( notSmallerD )
                        type = sd.Tables.SdRptTbl.StatusType.Good;
                    else if ( smallerD )
                    {
                        // smallerD stays true only when no display is below the required depth, so
                        // this branch means every display meets the requirement but some are below
                        // the recommendation.
                        num = ColorDepthRecommended ?? 0;
                        type = sd.Tables.SdRptTbl.StatusType.Warning;
                    }
                    else
                    {
                        num = ColorDepthRequired ?? 0;
                        type = sd.Tables.SdRptTbl.StatusType.Error;
                    }

                    AddTest ( new sd.Framework.RptTestSingleCol ( "DisplayColor",
                                                                type,
                                                                BuildLT ( "DisplayColor" + type.ToString (), num.ToString () ) ) );
                }
            }
        }

        protected virtual void CheckIEVersion ()
        {
            if ( IEMajorVersionRecommended == null && IEMajorVersionRequired == null )
                return;

            int requiredVersion = IEMajorVersionRequired ?? 0;
            // With only a required version set, the recommendation equals it, so the result is
            // never a Warning.
            int recommendededVersion = IEMajorVersionRecommended ?? requiredVersion;

            try
            {
                // Read from the 32-bit registry view.
                var ieVer = sd.Os.StRegValue.LookupByPath ( Db, @"HKLM\Software\Microsoft\Internet Explorer", "Version", sd.Framework.SystemView.Microsoft32 );

                string[] version = ieVer.Value.Split ( '.' );

                // Only the major field counts. A missing value or a value that is not a number
                // ends in the catch as Unknown.
                int installedVersion = int.Parse ( version[0] );

                if ( installedVersion >= recommendededVersion )
                {
                    AddTest ( new sd.Framework.RptTestSingleCol ( "IEVer",
                                                                    sd.Tables.SdRptTbl.StatusType.Good,
                                                                    BuildLT ( "IEVerOk", installedVersion.ToString () ) ) );
                }
                else if ( installedVersion >= requiredVersion )
                {
                    AddTest ( new sd.Framework.RptTestSingleCol ( "IEVer",
                                                                    sd.Tables.SdRptTbl.StatusType.Warning,
                                                                    BuildLT ( "IEVerWarning", installedVersion.ToString (), recommendededVersion.ToString () ) ) );
                }
                else
                {
                    AddTest ( new sd.Framework.RptTestSingleCol ( "IEVer",
                                                                    sd.Tables.SdRptTbl.StatusType.Error,
                                                                    BuildLT ( "IEVerError", installedVersion.ToString (), requiredVersion.ToString () ) ) );
                }

            }
            catch ( Exception )
            {
                AddTest (
                    new sd.Framework.RptTestSingleCol ( "IEVer",
                                                        sd.Tables.SdRptTbl.StatusType.Unknown,
                                                        BuildLT ( "IEVerUnknown" ) ) );
            }
        }

        protected virtual void CheckDotNetVersion ()
        {
            if ( DotNetVersionRequired != null || DotNetVersionRecommended != null )
            {
                sd.Os.DotNet dotnet = null;
                try
                {
                    // A thrown lookup error is treated the same as a null result and reported as
                    // Unknown.
                    dotnet = sd.Tables.DbVarClass<sd.Os.DotNet>.Lookup ( Db, sd.Framework.App.Current.ExecutionDir );
                }
                catch { /* continue to null case in next if, if this one was null too. */ }

                // Failed? Return an unknown
                if ( dotnet == null )
                {
                    AddTest (
                        new sd.Framework.RptTestSingleCol ( "DotNet",
                                                            sd.Tables.SdRptTbl.StatusType.Unknown,
                                                            BuildLT ( "DotNetUnknown" ) ) );
                    return;

                }
                string required = DotNetVersionRequired;
                // With only a recommended version set, required stays null. The required-level
                // branch below then depends on IsVersionInstalled accepting null.
                string recommended = DotNetVersionRecommended ?? required;
                // The suffix picks message keys worded as "at least this version" when newer
                // versions are accepted.
                string atLeast = AcceptNewerDotNetVersions ? "_AtLeast" : string.Empty;
                // Nothing installed? Error for missing something required... Warning for recommended
                if ( !dotnet.IsInstalled )
                {
                    if ( required != null )
                    {
                        AddTest (
                            new sd.Framework.RptTestSingleCol ( "DotNet",
                                                                sd.Tables.SdRptTbl.StatusType.Error,
                                                                BuildLT ( "DotNetNotInstalled_Required" + atLeast, DotNetVersionRequired ) ) );
                        return;
                    }
                    AddTest (
                        new sd.Framework.RptTestSingleCol ( "DotNet",
                                                            sd.Tables.SdRptTbl.StatusType.Warning,
                                                            BuildLT ( "DotNetNotInstalled_Recommended" + atLeast, DotNetVersionRecommended ) ) );
                    return;
                }
                // Lets try recommended level. 
                if ( dotnet.IsVersionInstalled ( recommended, AcceptNewerDotNetVersions ) )
                {
                    AddTest (
                        new sd.Framework.RptTestSingleCol ( "DotNet",
                                                            sd.Tables.SdRptTbl.StatusType.Good,
                                                            BuildLT ( "DotNetInstalled_Recommended", dotnet.MaxVersionNoV ) ) );
                    return;
                }
                // Let's try required level
                if ( dotnet.IsVersionInstalled ( required, AcceptNewerDotNetVersions ) )
                {
                    AddTest (
                        new sd.Framework.RptTestSingleCol ( "DotNet",
                                                            sd.Tables.SdRptTbl.StatusType.Warning,
                                                            BuildLT ( "DotNetInstalled_Required" + atLeast, dotnet.MaxVersionNoV, DotNetVersionRecommended ) ) );
                    return;
                }
                // Not the right level -- this is a failure. 
                {
                    AddTest (
                        new sd.Framework.RptTestSingleCol ( "DotNet",
                                                            sd.Tables.SdRptTbl.StatusType.Error,
                                                            BuildLT ( "DotNetInstalled_Insufficient" + atLeast, dotnet.MaxVersionNoV, DotNetVersionRequired ) ) );
                    return;
                }
            }
        }

        protected long CalculateMebiPercent ( long value, int percent )
        {
            // Converts MB to bytes (1 MB is 1,048,576 bytes) before applying the percentage. This
            // is done in long, so 4096 MB becomes 4,294,967,296 without overflow.
            value <<= 20;
            return ( value * percent / 100 );
        }


    }
}
