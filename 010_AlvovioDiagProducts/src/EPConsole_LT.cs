/*
 * Describes a local console installation for diagnostics: the build strings it recognizes with a
 * support status each, stored server settings, the Windows services expected for each major
 * release, and the IIS virtual directories with their access flags. EpConsoleRecognizedVersions
 * builds version records whose product names come from a private subclass constructor.
 * EPConsoleServices chooses a service list by switching on EPConsole.Local.MajorRelease and
 * returns an empty list when no local console is known. SybaseForThisSystem also reads a stored
 * database variable before choosing a service name. Every static list or array property builds a
 * new instance on each read, so a caller may change what it gets without affecting later reads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using AccessFlags = Alvovio.Diag.Os.IISAccessFlags;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Holds the table of build strings recognized for this console product, each with a status, a
    /// matching Sfdc label and, from 12.1 on, an RVersion value.
    /// </summary>
    static class EpConsoleRecognizedVersions
    {
        /// <summary>
        /// Each read builds a new list, so adding entries here changes every caller on its next
        /// read, and a caller that edits its copy leaves the table unchanged.
        /// </summary>
        public static List<Tables.SdProdVersion> Versions
        {
            get
            {
                // Entries run from the 11.0 builds to the 14.0 build, and their status follows the
                // release line: 11.0 and 12.0 builds are Unknown, 12.1 builds are Supported and
                // the single 14.0 build is Known. RVersion is assigned only from 12.1 on, so older
                // entries keep whatever default the base class gives. A few builds share one label
                // with different HasSfdcEntry values; for example, 11.0.4010.19 and 11.0.4014.26
                // both use "11.0 MR4 MP1a", and only the second has an Sfdc entry.
                return new List<Tables.SdProdVersion>() {
                    #region SEP 11.0

                    new EpProdVersion() { VersionString = "11.0.776.942",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU1

                    new EpProdVersion() { VersionString = "11.0.1000.1375",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR1 (11.0.1)", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU1 MP1

                    new EpProdVersion() { VersionString = "11.0.1006.106",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR1 (11.0.1) MP1", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU2

                    new EpProdVersion() { VersionString = "11.0.2000.1567",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR2 (11.0.2)", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU2 MP1

                    new EpProdVersion() { VersionString = "11.0.2010.25",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR2 (11.0.2) MP1", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU2 MP2

                    new EpProdVersion() { VersionString = "11.0.2020.56",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR2 (11.0.2) MP2", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU3

                    new EpProdVersion() { VersionString = "11.0.3001.2224",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR3 (11.0.3001)", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU4

                    new EpProdVersion() { VersionString = "11.0.4000.2295",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR4 (11.0.4)", HasSfdcEntry = true
                    },

                    new EpProdVersion() { VersionString = "11.0.4010.19",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR4 MP1a", HasSfdcEntry = false
                    },

                    new EpProdVersion() { VersionString = "11.0.4014.26",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR4 MP1a", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU4 MP2

                    new EpProdVersion() { VersionString = "11.0.4202.75",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 MR4 MP2", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU5

                    new EpProdVersion() { VersionString = "11.0.5002.333",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU5", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU6

                    new EpProdVersion() { VersionString = "11.0.6000.550",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU6", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU6a

                    new EpProdVersion() { VersionString = "11.0.6005.562",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU6a", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU6 MP1

                    new EpProdVersion() { VersionString = "11.0.6100.645",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU6 MP1", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU6 MP2

                    new EpProdVersion() { VersionString = "11.0.6200.754",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU6 MP2", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU6 MP2 PP1

                    new EpProdVersion() { VersionString = "11.0.6205.762",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU6 MP2 PP1", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU6 MP3

                    new EpProdVersion() { VersionString = "11.0.6300.803",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU6 MP3", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU7

                    new EpProdVersion() { VersionString = "11.0.7000.975",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU7", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU7 MP1

                    new EpProdVersion() { VersionString = "11.0.7101.1056",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU7 MP1", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU7 MP2

                    new EpProdVersion() { VersionString = "11.0.7200.1147",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU7 MP2", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU7 MP3

                    new EpProdVersion() { VersionString = "11.0.7300.1294",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU7 MP3", HasSfdcEntry = true
                    },

                    #endregion

                    #region  SEP 11.0 RU7 MP4

                    new EpProdVersion() { VersionString = "11.0.7400.1398",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU7 MP4", HasSfdcEntry = true
                    },

                    #endregion

                    #region SEP 11.0 RU7 MP4

                    new EpProdVersion() { VersionString = "11.0.7405.1424",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "11.0 RU7 MP4", HasSfdcEntry = false
                    },

                    #endregion

                    #region SEP 12.0 RC1

                    new EpProdVersion() { VersionString = "12.0.122.192",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "12.1", HasSfdcEntry = false
                    },

                    #endregion

                    #region SEP 12.1 (Beta)

                    new EpProdVersion() { VersionString = "12.0.1001.95",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Unknown,
                        SfdcVersion = "12.1", HasSfdcEntry = false
                    },

                    #endregion

                    #region SEP 12.1

                    new EpProdVersion() { VersionString = "12.1.671.4971",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1", HasSfdcEntry = true,
                        RVersion = 60464
                    },

                    #endregion

                    #region SEP 12.1 RU1

                    new EpProdVersion() { VersionString = "12.1.1000.157",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU1", HasSfdcEntry = true,
                        RVersion = 60920
                    },

                    #endregion

                    #region SEP 12.1 RU1 MP1

                    new EpProdVersion() { VersionString = "12.1.1101.401",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU1 MP1", HasSfdcEntry = true,
                        RVersion = 61425
                    },

                    #endregion

                    #region SEP 12.1 RU2

                    new EpProdVersion() { VersionString = "12.1.2015.2015",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU2", HasSfdcEntry = true,
                        RVersion = 61944
                    },

                    #endregion

                    #region SEP 12.1 RU2 MP1

                    new EpProdVersion() { VersionString = "12.1.2100.2093",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU2 MP1", HasSfdcEntry = true,
                        RVersion = 62397
                    },

                    #endregion

                    #region SEP 12.1 RU3

                    new EpProdVersion() { VersionString = "12.1.3001.165",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU3", HasSfdcEntry = true,
                        RVersion = 62560
                    },

                    #endregion

                    #region SEP 12.1 RU4

                    new EpProdVersion() { VersionString = "12.1.4013.4013",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU4", HasSfdcEntry = true,
                        RVersion = 62774
                    },

                    #endregion

                    #region SEP 12.1 RU4a

                    new EpProdVersion() { VersionString = "12.1.4023.4080",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU4a", HasSfdcEntry = true,
                        RVersion = 62774
                    },

                    #endregion

                    #region SEP 12.1 RU4 MP1

                    new EpProdVersion() { VersionString = "12.1.4100.4126",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU4 MP1", HasSfdcEntry = true,
                        RVersion = 63607
                    },

                    #endregion

                    #region SEP 12.1 RU4 MP1a

                    new EpProdVersion() { VersionString = "12.1.4104.4130",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU4 MP1a", HasSfdcEntry = true,
                        RVersion = 63666
                    },

                    #endregion

                    #region SEP 12.1 RU5

                    new EpProdVersion() { VersionString = "12.1.5337.5000",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU5", HasSfdcEntry = true,
                        RVersion = 63178
                    },

                    #endregion

                    #region SEP 12.1 RU6

                    new EpProdVersion() { VersionString = "12.1.6168.6000",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU6", HasSfdcEntry = true,
                        RVersion = 64404
                    },

                    #endregion

                    #region SEP 12.1 RU6 MP1

                    new EpProdVersion() { VersionString = "12.1.6306.6100",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU6 MP1", HasSfdcEntry = true,
                        RVersion = 64958
                    },

                    #endregion

                    #region SEP 12.1 RU6 MP1a

                    new EpProdVersion() { VersionString = "12.1.6318.6100",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU6 MP1a", HasSfdcEntry = true,
                        RVersion = 64958
                    },

                    #endregion

                    #region SEP 12.1 RU6 MP2

                    new EpProdVersion() { VersionString = "12.1.6465.6200",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU6 MP2", HasSfdcEntry = true,
                        RVersion = 65079
                    },

                    #endregion

                    #region SEP 12.1 RU6 MP3

                    new EpProdVersion() { VersionString = "12.1.6608.6300",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU6 MP3", HasSfdcEntry = true,
                        RVersion = 65092
                    },

                    #endregion

                    #region SEP 12.1 RU6 MP4

                    new EpProdVersion() { VersionString = "12.1.6860.6400",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU6 MP4", HasSfdcEntry = true,
                        RVersion = 1111113
                    },

                    #endregion

                    #region SEP 12.1 RU6 MP4a

                    new EpProdVersion() { VersionString = "12.1.6867.6400",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU6 MP4", HasSfdcEntry = true,
                        RVersion = 1111113
                    },

                    #endregion

                    #region SEP 12.1 RU6 MP5

                    new EpProdVersion() { VersionString = "12.1.7004.6500",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU6 MP5", HasSfdcEntry = true,
                        RVersion = 2113065
                    },

                    #endregion

                    #region SEP 12.1 RU6 MP6

                    new EpProdVersion() { VersionString = "12.1.7061.6600",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Supported,
                        SfdcVersion = "12.1 RU6 MP6", HasSfdcEntry = true,
                        RVersion = 2113850
                    },

                    #endregion

                    #region SEP 14.0 (Latest Build Versions)

                    new EpProdVersion() { VersionString = "14.0.1904.0000",
                        Status = Tables.SdProdVersionTbl.VersionStatus.Known,
                        SfdcVersion = "14", HasSfdcEntry = true,
                        RVersion = 2113066
                    }

                    #endregion
                };
            }
        }

        /// <summary>
        /// Private subclass that stamps the product names on every entry, so the table only states
        /// what differs per build.
        /// </summary>
        private class EpProdVersion : Tables.SdProdVersion
        {
            /// <summary>
            /// The constructor runs before the object initializers in Versions. VersionString,
            /// Status and the other per-build values are therefore applied after these names, and
            /// an initializer that set ShortName or Name would replace the values given here.
            /// </summary>
            public EpProdVersion()
                : base()
            {
                ShortName = "EPConsole";
                Name = "EPConsole_LT";
                SfdcProduct = "Endpoint Protection";
            }
        }
    }

    /// <summary>
    /// Settings record kept through the DbVarClass base, keyed to this product by the Dll override,
    /// and carrying the per-server content distribution entries.
    /// </summary>
    public class EPConsoleServerSettings : Tables.DbVarClass<EPConsoleServerSettings>
    {
        /// <summary>
        /// Gives the base class the module name it uses for this settings type; its use happens in
        /// the base class.
        /// </summary>
        protected override string Dll
        {
            get { return "EPConsole.dll"; }
        }

        /// <summary>
        /// Has a public setter, so a caller or a deserializer can replace the whole list, not only
        /// add to it.
        /// </summary>
        public List<FullContentDistributionConfig> DistributionConfig { get; set; }

        /// <summary>
        /// Starts with an empty list so callers can add entries or loop over the list at once
        /// without a null check.
        /// </summary>
        public EPConsoleServerSettings()
        {
            DistributionConfig = new List<FullContentDistributionConfig>();
        }
    }

    /// <summary>
    /// One server's entry in the distribution list: its name and the DownloadPrevented value, both
    /// kept as strings.
    /// </summary>
    public class FullContentDistributionConfig
    {
        public string ServerName { get; set; }
        /// <summary>
        /// Held as text, not as a flag, so any value passes through unchanged, and an empty string
        /// is the default for an entry that was never filled in.
        /// </summary>
        public string DownloadPrevented { get; set; }

        /// <summary>
        /// A public parameterless constructor is what XmlSerializer, imported above, needs to
        /// create an instance. Both fields start as empty strings rather than null.
        /// </summary>
        public FullContentDistributionConfig()
        {
            ServerName = string.Empty;
            DownloadPrevented = string.Empty;
        }

        /// <summary>
        /// Copies the two arguments as given, with no check, so null arguments stay null here,
        /// unlike with the parameterless constructor.
        /// </summary>
        public FullContentDistributionConfig(string ServerName, string DownloadPrevented)
        {
            this.ServerName = ServerName;
            this.DownloadPrevented = DownloadPrevented;
        }
    }

    /// <summary>
    /// Describes one service the console depends on: its name and, optionally, the start modes and
    /// exit codes accepted for it and two flags for the checks run on it.
    /// </summary>
    class EPConsoleService
    {
        internal string ServiceName { get; set; }
        /// <summary>
        /// Only set by the longer constructor; with the name-only constructor it keeps the enum's
        /// default value.
        /// </summary>
        internal ScService.StartMode AcceptableStartModes { get; set; }
        /// <summary>
        /// Stays null when the name-only constructor is used, so readers of it must handle null.
        /// </summary>
        internal int[] AcceptableExitCodes { get; set; }
        internal bool CheckForRunningState { get; set; }
        internal bool ErrorIfNotInstalled { get; set; }

        /// <summary>
        /// Name-only form used by the EPConsoleServices lists. Because of this, those entries carry
        /// no start modes, exit codes or flags, and both bools stay false.
        /// </summary>
        internal EPConsoleService(string serviceName)
        {
            ServiceName = serviceName;
        }

        /// <summary>
        /// Full form, where checkForRunningState defaults to false and errorIfNotInstalled defaults
        /// to true when they are left out.
        /// </summary>
        internal EPConsoleService(string serviceName, ScService.StartMode acceptableStartModes, int[] acceptableExitCodes, bool checkForRunningState = false, bool errorIfNotInstalled = true)
        {
            ServiceName = serviceName;
            AcceptableStartModes = acceptableStartModes;
            AcceptableExitCodes = acceptableExitCodes;
            CheckForRunningState = checkForRunningState;
            ErrorIfNotInstalled = errorIfNotInstalled;
        }
    }

    /// <summary>
    /// Static catalogue of service names grouped by how the console is hosted, plus lists chosen
    /// per major release of the locally installed console.
    /// </summary>
    class EPConsoleServices
    {
        /// <summary>
        /// Joins the four hosting groups in a fixed order: Standard, IIS, the ConsoleApache group
        /// and the ConsoleSybase group.
        /// </summary>
        internal static List<EPConsoleService> AllConsole
        {
            get
            {
                List<EPConsoleService> consoleList = new List<EPConsoleService>();

                // AddRange keeps duplicates, so HTTP, HTTPFilter, W3SVC and SamSs, which are in
                // both ConsoleIIS and ConsoleSybase, each appear twice in the result; that gives
                // 19 entries from 8, 5, 1 and 5.
                consoleList.AddRange(ConsoleStandard);
                consoleList.AddRange(ConsoleIIS);
                consoleList.AddRange(ConsoleApache);
                consoleList.AddRange(ConsoleSybase);

                return consoleList;
            }
        }


        /// <summary>
        /// Core console services, all built with the name-only constructor, so none of them carries
        /// start-mode or exit-code rules.
        /// </summary>
        internal static List<EPConsoleService> ConsoleStandard
        {
            get
            {
                return new List<EPConsoleService>() { 
                    new EPConsoleService("semsrv"), 
                    new EPConsoleService("RpcSs"),
                    new EPConsoleService("NAVENG"), 
                    new EPConsoleService("NAVEX15"),
                    new EPConsoleService("SPBBCDrv"),
                    new EPConsoleService("SRTSP"),
                    new EPConsoleService("SRTSPL"),
					new EPConsoleService("semapisrv")
                };
            }
        }


        /// <summary>
        /// Web-server services needed when the console is hosted on IIS.
        /// </summary>
        internal static List<EPConsoleService> ConsoleIIS
        {
            get
            {
                return new List<EPConsoleService>() { 
                    new EPConsoleService("IISADMIN"), 
                    new EPConsoleService("HTTP"),
                    new EPConsoleService("HTTPFilter"), 
                    new EPConsoleService("W3SVC"),
                    new EPConsoleService("SamSs")
                };
            }
        }


        /// <summary>
        /// Single-service group for the console's own web service.
        /// </summary>
        internal static List<EPConsoleService> ConsoleApache
        {
            get
            {
                return new List<EPConsoleService>() { 
                    new EPConsoleService("semwebsrv"), 
                };
            }
        }


        /// <summary>
        /// Database service group; it repeats the last four IIS service names alongside its own
        /// database service.
        /// </summary>
        internal static List<EPConsoleService> ConsoleSybase
        {
            get
            {
                return new List<EPConsoleService>() { 
                    new EPConsoleService("ASANYs_sem5"), 
                    new EPConsoleService("HTTP"),
                    new EPConsoleService("HTTPFilter"), 
                    new EPConsoleService("W3SVC"),
                    new EPConsoleService("SamSs")
                };
            }
        }


        /// <summary>
        /// Chooses the expected services with their start modes and exit codes by the local
        /// console's major release. The four 12.1 releases share one list, and any release not
        /// named, including SEP_14, gets the 14 list.
        /// </summary>
        internal static List<ScService> ForThisSystem
        {
            get
            {
                    // Version is not available at this time.  
                if (EPConsole.Local == null)
                    return new List<ScService>();

                // The switch returns in every branch, and the default branch means a new
                // MajorRelease value silently maps to the 14 list until a case is added for it.
                switch (EPConsole.Local.MajorRelease)
                {
                    case EPConsole.MajorRelease.SEP_11_0: return SepM11ForThisSystem;
                    case EPConsole.MajorRelease.SEP_12_0: return SepM12ForThisSystem;

                    case EPConsole.MajorRelease.SEP_12_1:
                    case EPConsole.MajorRelease.SEP_12_1_2:
                    case EPConsole.MajorRelease.SEP_12_1_5:
                    case EPConsole.MajorRelease.SEP_12_1_6:
                        return SepM12_1ForThisSystem;

                    case EPConsole.MajorRelease.SEP_14:
                    default: return SepM14ForThisSystem;
                }
            }
        }


        /// <summary>
        /// Returns the database service only when a local console is known and the stored
        /// EPConsole.DBUsed variable equals "SQL Anywhere" exactly; in any other case, including a
        /// missing variable that reads as empty, it returns an empty list.
        /// </summary>
        internal static List<ScService> SybaseForThisSystem
        {
            get
            {
                // The database handle is opened on each read and disposed by the using block on
                // every return path, including returns from inside the switch.
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    // Equals is an exact, case-sensitive ordinal match, so a stored value that
                    // differs only in case or spacing leads to the empty list.
                    if (EPConsole.Local != null && DbVar.Get(db, "EPConsole.DBUsed", string.Empty).Equals("SQL Anywhere"))
                    {
                        // EPConsole.Local is checked for null in the condition above, as in
                        // ForThisSystem, so the local console is known here.
                        switch (EPConsole.Local.MajorRelease)
                        {
                            case EPConsole.MajorRelease.SEP_12_1:
                            case EPConsole.MajorRelease.SEP_12_1_2:
                            case EPConsole.MajorRelease.SEP_12_1_5:
                            case EPConsole.MajorRelease.SEP_12_1_6:
                            case EPConsole.MajorRelease.SEP_14:
                                // The 12.1 releases and 14 share one service name, accepting
                                // DemandStart and exit codes 0 or 1077.
                                return new List<ScService>() { new ScService("SQLANYs_sem5", ScService.StartMode.DemandStart, new int[] { 0, 1077 }) };

                            // 11.0 and any release not listed, including 12.0, fall back to the
                            // older service name with the same start mode and exit codes.
                            case EPConsole.MajorRelease.SEP_11_0:
                            default:
                                return new List<ScService>() { new ScService("ASANYs_sem5", ScService.StartMode.DemandStart, new int[] { 0, 1077 }) };
                        }
                    }
                    else
                        return new List<ScService>() { };
                }
            }
        }


        /// <summary>
        /// Expected services for 11.0: the core service plus the IIS stack. HTTP and HTTPFilter
        /// accept ManualStart with OkOrNeverRun and pass a trailing false.
        /// </summary>
        private static List<ScService> SepM11ForThisSystem
        {
            get
            {
                return new List<ScService>()
                {
                    new ScService("semsrv", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok),  
                    new ScService("IISADMIN", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok),  
                    new ScService("HTTP", ScService.StartMode.ManualStart, ScService.ExitCodes.OkOrNeverRun, false), 
                    new ScService("HTTPFilter", ScService.StartMode.ManualStart, ScService.ExitCodes.OkOrNeverRun, false),  
                    new ScService("W3SVC", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok), 
                    new ScService("RpcSs", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok),
                    new ScService("SamSs", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok)  
                };
            }
        }

        /// <summary>
        /// Expected services for 12.0 and, through SepM12_1ForThisSystem, the 12.1 releases. This
        /// list has its own web service and network stack entries and no IIS entries. IPSec is the
        /// only entry that passes two trailing flags, and LiveUpdate accepts OkOrNeverRun.
        /// </summary>
        private static List<ScService> SepM12ForThisSystem
        {
            get
            {
                return new List<ScService>()
                {
                    new ScService("semsrv", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok),  
                    new ScService("semwebsrv", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok), 
                    new ScService("AFD", ScService.StartMode.SystemStart, ScService.ExitCodes.Ok), 
                    new ScService("IPSec", ScService.StartMode.BootStart, ScService.ExitCodes.Ok,true,false), 
                    new ScService("Tcpip", ScService.StartMode.SystemStart, ScService.ExitCodes.Ok), 
                    new ScService("LiveUpdate", ScService.StartMode.AutoStart, ScService.ExitCodes.OkOrNeverRun,false),
                    new ScService("semlaunchsrv", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok), 
                };
            }
        }

        /// <summary>
        /// Returns the 12.0 list, so 12.1 systems are checked for the same seven services; a
        /// 12.1-only change must build a separate list here.
        /// </summary>
        private static List<ScService> SepM12_1ForThisSystem
        {
            get
            {
                return SepM12ForThisSystem;

            }
        }
        /// <summary>
        /// The 12.0 list plus semapisrv, eight entries in all, used for SEP_14 and for any release
        /// ForThisSystem does not name.
        /// </summary>
        private static List<ScService> sepM14ForThisSystem
        {
            get
            {
                return new List<ScService>()
                {
                    new ScService("semsrv", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok),  
                    new ScService("semwebsrv", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok), 
                    new ScService("AFD", ScService.StartMode.SystemStart, ScService.ExitCodes.Ok), 
                    new ScService("IPSec", ScService.StartMode.BootStart, ScService.ExitCodes.Ok,true,false), 
                    new ScService("Tcpip", ScService.StartMode.SystemStart, ScService.ExitCodes.Ok), 
                    new ScService("LiveUpdate", ScService.StartMode.AutoStart, ScService.ExitCodes.OkOrNeverRun,false),
                    new ScService("semlaunchsrv", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok)  ,
                    new ScService("semapisrv", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok), 
                };
            }
        }
        /// <summary>
        /// Public-facing wrapper over the lowercase getter, so both return a new list of the same
        /// eight entries.
        /// </summary>
        private static List<ScService> SepM14ForThisSystem
        {
            get
            {
                return sepM14ForThisSystem;
            }
        }
    }


    /// <summary>
    /// One IIS virtual directory: its name, the path under the site, and the access flags it should
    /// carry.
    /// </summary>
    class EPConsoleVDir
    {
        internal string Name { get; set; }
        internal string Path { get; set; }
        /// <summary>
        /// A combination of IISAccessFlags bits, compared or applied as a bit mask.
        /// </summary>
        internal AccessFlags ExecutionPerms { get; set; }

        internal EPConsoleVDir(string name, string path, AccessFlags perms)
        {
            Name = name;
            Path = path;
            ExecutionPerms = perms;
        }
    }


    /// <summary>
    /// Expected IIS virtual directories for the console and the access flags each one should have.
    /// </summary>
    class EPConsoleVDirs
    {
        /// <summary>
        /// Combines the flags with bitwise OR: ScriptExePerm allows read, script and execute, and
        /// ScriptPerm is the same mask without execute.
        /// </summary>
        internal const AccessFlags ScriptExePerm = AccessFlags.AccessRead | AccessFlags.AccessExecute | AccessFlags.AccessScript;
        internal const AccessFlags ScriptPerm = AccessFlags.AccessRead | AccessFlags.AccessScript;

        /// <summary>
        /// The root entry has an empty path, meaning the site root itself. Content and package
        /// directories get AccessNoAccess, while Reporting, secars and secreg get ScriptExePerm;
        /// ScriptPerm is not used in this list.
        /// </summary>
        internal static List<EPConsoleVDir> DefaultVDirs
        {
            get
            {
                return new List<EPConsoleVDir>() 
                    {
                      new EPConsoleVDir("root", "", AccessFlags.AccessNoAccess),
                      new EPConsoleVDir("content", "content",  AccessFlags.AccessNoAccess),
                      new EPConsoleVDir("ClientPackages","ClientPackages",  AccessFlags.AccessNoAccess),
                      new EPConsoleVDir("Reporting", "Reporting", ScriptExePerm),
                      new EPConsoleVDir("secars", "secars", ScriptExePerm),
                      new EPConsoleVDir("secreg", "secreg", ScriptExePerm),
                    };

            }
        }
        /// <summary>
        /// Lists the same five named directories as DefaultVDirs without root and in a different
        /// order, so code that matches against it should not rely on position.
        /// </summary>
        internal static string[] VDirNames
        {
            get
            {
                return new string[] { "ClientPackages", "Reporting", "content", "secars", "secreg" };
            }
        }
    }


    /// <summary>
    /// Pairs a virtual directory name with a script map string and the sfnName flag, storing all
    /// three exactly as passed.
    /// </summary>
    class EPConsoleVDirApp
    {
        internal string VDirName { get; set; }
        internal string ScriptMap { get; set; }
        internal bool sfnName { get; set; }

        internal EPConsoleVDirApp(string name, string map, bool sfnName)
        {
            VDirName = name;
            ScriptMap = map;
            this.sfnName = sfnName;
        }
    }
}
