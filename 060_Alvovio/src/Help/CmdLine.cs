using System;
using System.Collections.Generic;

namespace Alvovio.Help
{
    /// <summary>
    /// Options given as -Name or /Name; a value follows after ':' or '=', or as the next argument
    /// that is not an option. Names match without regard to case.
    /// </summary>
    public enum CmdLineOption
    {
        AdvDebug, AllData, AutoDebug, AutoProductSelect, AutoScan, AutomaticallyFixRegistry, Brand, Config,
        ConsumerCritical, CorruptDefs, DbPassword, DbgCmd, DbgFileCmd, DebugLoggingDefault, DebugLoggingDisable,
        DebugOffAll, DebugOnAll, Destination, DumpSdbStats, EnableDefaultDebug, EnableSmrWpp, ExportRegistry,
        ExportRegistrySafe, Extract, ExtractEvents, ExtractFiles, FullScan, Hc, HealthCheckOnly, Install,
        IsAbnormalShutdown, LPA, LogsOnlyScan, MotWorkSafe, NoFlat, NoRun, NoSystemFiles, NoUpdate, NonProdTelemetry,
        Perf, ProdName, Prods, ProductList, QuickDialog, RatScanAndUi, RebootData, Reload, ReportForLicensingOnlyMode,
        ResetDebug, ResetProducts, RtsLnchRatscanOption, RtsVirusScanOption, SPE, SafeModeAndQuick, Scan,
        ServerHealthCheck, Silent, Support, ThreatScan, UpdateOnly, VirusDefinitions, Wpp, WriteCmdLog,
        clcleanhistused, clcmdlineasm, clcollect4support, clhelp, cllocalhelp, clohdataonly, clpreinstall, clscan,
        clsilentscan, debuglog, iso, relaunch, symreboot, teldebug,
        /// <summary>The same option as relaunch.</summary>
        Relaunch = relaunch,
        /// <summary>The same option as ExtractEvents (the events extraction reads ExtractEvents).</summary>
        ExtractEvt = ExtractEvents
    }

    public abstract partial class CmdLine
    {
        readonly Dictionary<CmdLineOption, string> _Options = new Dictionary<CmdLineOption, string>();
        readonly List<string> _Data = new List<string>();
        /// <summary>The options whose value the code reads (GetCmdOption); the files extraction reads its report as data (CommandData[0]).</summary>
        static readonly CmdLineOption[] _ValueRead = { CmdLineOption.Brand, CmdLineOption.DbPassword, CmdLineOption.Destination, CmdLineOption.DumpSdbStats,
            CmdLineOption.ExtractEvents, CmdLineOption.iso, CmdLineOption.ProdName, CmdLineOption.Prods, CmdLineOption.ProductList, CmdLineOption.relaunch, CmdLineOption.symreboot };

        public CmdLine(string[] args)
        {
            var safe = new List<string>();
            CmdLineOption? last = null;
            foreach (string arg in args ?? new string[0])
            {
                CmdLineOption option;
                if (TryParseOption(arg, out option, out string value))
                {
                    _Options[option] = value ?? "";
                    last = value == null ? option : (CmdLineOption?)null;
                    safe.Add(option == CmdLineOption.DbPassword ? "-DbPassword" : arg);
                    continue;
                }
                // A bare argument is data; the first one after an option without value is its value,
                // and no data when the code reads that option's value.
                if (last.HasValue)
                    _Options[last.Value] = arg;
                if (last != CmdLineOption.DbPassword)
                    safe.Add(arg);
                if (!last.HasValue || Array.IndexOf(_ValueRead, last.Value) < 0)
                    _Data.Add(arg);
                last = null;
            }
            SafeCommandLine = string.Join(" ", safe);
        }

        static bool TryParseOption(string arg, out CmdLineOption option, out string value)
        {
            option = default(CmdLineOption);
            value = null;
            if (string.IsNullOrEmpty(arg) || (arg[0] != '-' && arg[0] != '/'))
                return false;
            string name = arg.Substring(1);
            int sep = name.IndexOfAny(new[] { ':', '=' });
            if (sep >= 0)
            {
                value = name.Substring(sep + 1);
                name = name.Substring(0, sep);
            }
            // Enum.TryParse also takes numbers and lists; only a plain option name counts.
            return name.Length > 0 && char.IsLetter(name[0]) && name.IndexOf(',') < 0 && Enum.TryParse(name, true, out option);
        }

        /// <summary>The command line with the DbPassword value left out.</summary>
        public string SafeCommandLine { get; private set; }

        /// <summary>Arguments that are not options, nor the value of an option the code reads, in order.</summary>
        public string[] CommandData { get { return _Data.ToArray(); } }

        /// <summary>The file to open: the first of CommandData.</summary>
        public string OpenFilename { get { return _Data.Count > 0 ? _Data[0] : null; } }

        public bool IsCmdLineOption(CmdLineOption option)
        {
            return _Options.ContainsKey(option);
        }

        public bool IsAnyCmdLineOption(params CmdLineOption[] options)
        {
            return Array.Exists(options, IsCmdLineOption);
        }

        /// <summary>The option's value converted to T: null if the option is absent, "" or default(T) if it has no value.</summary>
        public T GetCmdOption<T>(CmdLineOption option)
        {
            string value;
            if (!_Options.TryGetValue(option, out value) || (value.Length == 0 && typeof(T) != typeof(string)))
                return default(T);
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.Parse(type, value, true) : Convert.ChangeType(value, type));
        }

        public bool IsDebugWizardMode()
        {
            return IsCmdLineOption(CmdLineOption.AutoDebug);
        }

        public bool IsAnyScanCmd()
        {
            return IsAnyCmdLineOption(CmdLineOption.Scan, CmdLineOption.AutoScan, CmdLineOption.AllData, CmdLineOption.Hc, CmdLineOption.Install,
                                      CmdLineOption.Support, CmdLineOption.Perf, CmdLineOption.RebootData, CmdLineOption.ExportRegistry, CmdLineOption.ExportRegistrySafe, CmdLineOption.ThreatScan);
        }

        public abstract string QuoteForCommandLine(params string[] args);

        public abstract string[] UnquoteCommandLine(string cmdline);
    }
}
