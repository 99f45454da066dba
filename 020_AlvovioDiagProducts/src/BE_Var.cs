/*
 * Holds the constant strings and bit flags that the diagnostic code uses to locate product
 * folders, registry keys, registry value names and logging levels. It has no behavior and is
 * grouped into nested static classes. BEMSDKLevel_Constants gives the bit masks for the
 * logging-level value. Folder gives string identifiers for folders. RegData gives full registry
 * key paths, the value names read under them, service names, expected default settings and warning
 * message templates. Every member is a const, so its value is compiled into each caller, and a
 * change here reaches another assembly only after that assembly is rebuilt.
 */
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Diag.Products
{
    public static class BE_Var
    {

        /// <summary>
        /// Constants for the bitwise values of BEMSDKLevel.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1308:VariableNamesMustNotBePrefixed", Justification="We need to use \"all\" and it conflicts with javascript")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification="Total certaintly clouded by the fact that all of this used to be javascript")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1302:InterfaceNamesMustBeginWithI", Justification="It had more to do with javascript")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification="Because")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1303:ConstFieldNamesMustBeginWithUpperCaseLetter", Justification="javascript again")]
        public static class BEMSDKLevel_Constants
        {
            /// <summary>
            /// The first four levels are cumulative masks, each adding one bit to the one before:
            /// NORMAL 0x1, MEDIUM 0x3 (bits 0-1), HIGH 0x7 (bits 0-2), MAX 0xF (bits 0-3), so a
            /// higher level always contains every bit of a lower one and (value &amp;
            /// BEOUT_LOG_NORMAL) is nonzero at every level.
            /// </summary>
            public const int BEOUT_LOG_NORMAL = 0x1;
            public const int BEOUT_LOG_MEDIUM = 0x3;
            public const int BEOUT_LOG_HIGH = 0x7;
            public const int BEOUT_LOG_MAX = 0xF;
            /// <summary>
            /// From here on each constant is a single distinct bit starting at 0x10, above the four
            /// level bits, so categories can be OR-ed onto a level without changing it; for example
            /// BEOUT_LOG_HIGH | BEOUT_LOG_SQL is 0x7 | 0x100 = 0x107.
            /// </summary>
            public const int BEOUT_LOG_CLIENTS = 0x00010;
            public const int BEOUT_LOG_SERVERCALLS = 0x00020;
            public const int BEOUT_LOG_VSNS = 0x00040;
            public const int BEOUT_LOG_JOBLOG = 0x00080;
            public const int BEOUT_LOG_SQL = 0x00100;
            public const int BEOUT_LOG_SQL_SESSION = 0x00200;
            public const int BEOUT_LOG_LOADBALANCER = 0x00400;
            public const int BEOUT_LOG_JOBDISPATCHER = 0x00800;
            public const int BEOUT_LOG_DJMMSGSENDSRECS = 0x01000;
            public const int BEOUT_LOG_JOBDISPATCHER2 = 0x02000;
            public const int BEOUT_LOG_PERF = 0x04000;
            public const int BEOUT_LOG_SCRIPTS = 0x08000;
            public const int BEOUT_LOG_JOB_PROCESSING = 0x10000;   //Used to log ProcessJob() calls.
            public const int BEOUT_LOG_THREADPOOL = 0x20000;   //Used to log when worker functions are dispatched and serviced.
            public const int BEOUT_LOG_MQ_TRANSPORT = 0x40000;   //Used to log BEMQTransport functions
            public const int BEOUT_LOG_MQ_MSGQ = 0x80000;   //Used to log BEMQMsgQ functions
            public const int BEOUT_LOG_MQ_TRACE = 0x100000;  //Used to log BEMQMsgQ message traceing
            public const int BEOUT_LOG_LOADBALANCER_TRACE = 0x200000;  //Used to log the more detailed updates of the load balancer
            public const int BEOUT_LOG_JOBVIEWREMOTE = 0x400000;  //Log media server log viewer information for remote console.
            public const int BEOUT_LOG_MQ_DUMP_DATA = 0x800000; //Used to dump contents of MSGQ buffers.
            /// <summary>
            /// The category flags fill bits 4 through 24 with no gaps, this one being bit 24, so a
            /// further category would take 0x02000000, and every value here stays well inside a
            /// positive int.
            /// </summary>
            public const int BEOUT_LOG_SERVERSECURITY = 0x01000000;   //Used to Verify user permissions
        }

        

        /// <summary>
        /// Identifiers for product folders rather than file system paths: each is a dotted key
        /// string, and the class being internal keeps them visible only within this assembly.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Can't fix, could potentially be breaking")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "TODO someone fix these")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter", Justification = "Can't fix, could potentially be breaking")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter", Justification = "TODO someone fix these")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter", Justification = "TODO someone fix this")]
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1307:AccessibleFieldsMustBeginWithUpperCaseLetter", Justification = "Can't fix, could potentially be breaking")]
        internal static class Folder
        {
            /// <summary>
            /// The media server and remote agent install keys differ by their prefix, and
            /// BE_INSTDIR below is a third key, so the three install identifiers never collide even
            /// though all end in ".Folder.Install".
            /// </summary>
            public const string Media_Server_Install = "BE_MS.Folder.Install";
            public const string Remote_Agent_Install = "BE_RA.Folder.Install";

            public const string BE_DEBUG = "BE.Folder.Debug";     // Where BE artifacts are (for collaborator)
            public const string BE_DATADIR = "BE.Folder.Data";     // Where BE engine for data files are
            public const string BE_INSTDIR = "BE.Folder.Install";  // Where BE engine is installed
            public const string BE_CATDIR = "BE.Folder.Catalog";  // Where BE engine catalog is located
            public const string BE_JOBLOGDIR = "BE.Folder.JobLogs"; // Where BE engine joblogs are 
            public const string BE_DEDUPDIR = "BE.Folder.PDDE";     // Where BE engine dedupe folder is located.
            /// <summary>
            /// The four disaster-recovery identifiers share their suffixes with the RegData value
            /// names VAL_DisRecAlt, VAL_DisRecData, VAL_DisRecInst and VAL_DisRecPath.
            /// </summary>
            public const string BE_DISRECALT = "BE.Folder.DISRECALT"; 
            public const string BE_DISRECDATA = "BE.Folder.DISRECDATA"; 
            public const string BE_DISRECINST = "BE.Folder.DISRECINST"; 
            public const string BE_DISRECPATH = "BE.Folder.DISRECPATH"; 
        }

        /// <summary>
        /// Registry locations written as single strings with the hive name included, plus the value
        /// names, prefixed VAL_, that are read under such keys.
        /// </summary>
        public static class RegData
        {
            [SuppressMessage("Microsoft.Design", "CA1055")]
            public const string Media_Server_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\";
            /// <summary>
            /// A relative fragment with no hive prefix, not a full key path on its own.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1055")]
            public const string Media_Server_Install_KEY = @"\Install";       // Where BE engine is installed
            public const string VAL_Path = "Path";              // Where BE engine is installed

            /// <summary>
            /// Service names rather than key paths; they become registry locations only when joined
            /// to SERVICE_KEY.
            /// </summary>
            public const string JobEngineService = @"BackupExecJobEngine";
            public const string BackupExecAgentAccelerator = @"BackupExecAgentAccelerator";

            [SuppressMessage("Microsoft.Design", "CA1055")]
            public const string Debug_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Debug";        // Where BE artifacts are (for collaborator)
            [SuppressMessage("Microsoft.Design", "CA1055")]
            public const string Logging_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Logging";
            [SuppressMessage("Microsoft.Design", "CA1055")]
            public const string SigLogger_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\SigLogger";
            [SuppressMessage("Microsoft.Design", "CA1055")]
            public const string Engine_Misc_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc";
            public const string VAL_CatPath = "Catalog Path";      // Where BE engine catalog is located
            public const string VAL_DataPath = "Data Path";         // Where BE engine for data files are
            public const string VAL_DisRecAlt = "Disaster Recovery Alternate Data Path";
            public const string VAL_DisRecData = "Disaster Recovery Data Path";
            public const string VAL_DisRecInst = "Disaster Recovery Installed"; 
            public const string VAL_DisRecPath = "Disaster Recovery Path"; 
            public const string VAL_JobLogPath = "Job Log Path";    // Where BE engine joblogs are 
            /// <summary>
            /// The trailing backslash lets a service name such as JobEngineService be appended
            /// directly, giving the service's subkey, where Windows keeps the ImagePath value
            /// (VAL_ImagePath) holding the service's executable path.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1055")]
            public const string SERVICE_KEY = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\";
            /// <summary>
            /// Spelled with "Software" and "for" in lower case where other keys here use capitals;
            /// Windows registry key names are case-insensitive, so both spellings open the same
            /// key.
            /// </summary>
            public const string AGENTS_KEY = @"HKEY_LOCAL_MACHINE\Software\Alvovio\Backup Exec for Windows\Backup Exec\Engine\Agents";
            public const string VAL_ImagePath = "ImagePath";
            public const string VAL_InstDir = "InstallDir";      // Where BE engine is installed
            public const string PDDE_CONFIG_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\PureDisk\Agent";
            public const string VAL_EtcPath = "EtcPath";       // Where BE engine dedupe folder is located.
            /// <summary>
            /// Uses the short HKLM hive prefix rather than the full hive name used by the other
            /// keys in this class.
            /// </summary>
            public const string REG_ADAMM = @"HKLM\SOFTWARE\Alvovio\Backup Exec for Windows\adamm";

            /// <summary>
            /// Expected defaults, kept as strings so they can be concatenated into the const
            /// message templates below.
            /// </summary>
            public const string DIODFT = "2";
            public const string DIOLDFT = "0";
            public const string DIOLTODFT = "1";

            /// <summary>
            /// Because DIODFT is const, the concatenation happens at compile time and the result is
            /// still a const, leaving only {0} for string.Format; formatting with "5" gives:
            /// DioDrivers is not default value of "2". Set to : 5.
            /// </summary>
            public const string CED_DIODRIVER = "DioDrivers is not default value of \"" + DIODFT + "\". Set to : {0}";
            /// <summary>
            /// Unlike the other two templates, this one says the setting "is enabled" and names
            /// DIOLDFT, "0", as the default, so it suits a flag whose expected value is off.
            /// </summary>
            public const string CED_DIOLOGALL = "DioLogAll is enabled. Default value \"" + DIOLDFT + "\" Set to : {0}";
            public const string CED_DIOALL_LTO = "DioAllLto is not default value of \"" + DIOLTODFT + "\". Set to : {0}";

            /// <summary>
            /// 'BEMSDKLevel' - Used to set/modify the verbosity level of BE debug logs.
            /// </summary>
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification="Much like the above suppression for method and and field containing an underscore, while this is against C# standards, this is also a current thing, the minute I go to fix something it breaks everything else")]
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1203:ConstantsMustAppearBeforeFields", Justification="Can't fix this by default, due to reversing lineage")]
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter", Justification="Can't fix, could potentially be breaking")]
            public const string VAL_Name_BEMSDKLevel = "BEMSDKLevel";
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification="Much like the above suppression for method and and field containing an underscore, while this is against C# standards, this is also a current thing, the minute I go to fix something it breaks everything else")]
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter", Justification="Can't fix, could potentially be breaking")]
            public const string VAL_Name_BEMSDKLog = "BEMSDKLog";
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification="Much like the above suppression for method and and field containing an underscore, while this is against C# standards, this is also a current thing, the minute I go to fix something it breaks everything else")]
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter", Justification="Can't fix, could potentially be breaking")]
            public const string VAL_Name_LogFilterFlag = "LogFilterFlag";

            // Value Names for Log Details
            /// <summary>
            /// Indicates whether or not to create a debuglog file for jobengine logging
            /// </summary>
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification="Much like the above suppression for method and and field containing an underscore, while this is against C# standards, this is also a current thing, the minute I go to fix something it breaks everything else")]
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter", Justification="Can't fix, could potentially be breaking")]
            public const string VAL_Name_CreateDebugLog = "CreateDebugLog";
            /// <summary>
            /// Registry value names must match exactly, including the embedded space in
            /// "MaxDebugFile Append"; Windows compares value names without regard to case, but
            /// spaces count.
            /// </summary>
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification="Much like the above suppression for method and and field containing an underscore, while this is against C# standards, this is also a current thing, the minute I go to fix something it breaks everything else")]
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter", Justification="Can't fix, could potentially be breaking")]
            public const string VAL_Name_MaxDebugFileAppend = "MaxDebugFile Append";
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification="Much like the above suppression for method and and field containing an underscore, while this is against C# standards, this is also a current thing, the minute I go to fix something it breaks everything else")]
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter", Justification="Can't fix, could potentially be breaking")]
            public const string VAL_Name_EngineNDMPDebugLevel = "Engine NDMP Debug Level";
            /// <summary>
            /// Kept separate from the engine NDMP level above, so each value is read and changed on
            /// its own.
            /// </summary>
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification="Much like the above suppression for method and and field containing an underscore, while this is against C# standards, this is also a current thing, the minute I go to fix something it breaks everything else")]
            [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter", Justification="Can't fix, could potentially be breaking")]
            public const string VAL_Name_RANTNDMPDebugLevel = "RANT NDMP Debug Level";
        }
    }
}
