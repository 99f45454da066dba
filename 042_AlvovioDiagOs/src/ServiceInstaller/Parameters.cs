using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.Reflection;
using System.IO;
using Globals = Alvovio.Help.Globals;
using Process = Alvovio.Diag.Framework.WinApi.Process;

namespace Alvovio.Diag.Os.ServiceInstaller
{
    /// <summary>
    /// Holds the arguments passed to BrileRoSvc.exe and builds its command line.
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// The four placeholders are the database path, the UI executable name, the safe boot flag
        /// and the safe boot type, in that order.
        /// </summary>
        private const string CommandLineFormat = "-Db \"{0}\" -UiExe \"{1}\" -IsSafeBootStr {2} -SafeBootType {3}";

        /// <summary>
        /// Path to the BrileRo.sdb
        /// </summary>
        public string Db { get; set; }
        /// <summary>
        /// Path to BrileRoUI.exe
        /// </summary>
        public string UiExe { get; set; }
        /// <summary>
        /// Turn on SafeBoot after allow service to run
        /// </summary>
        public bool IsSafeBoot { get; set; }
        
        WmiBcd.BootMode _SafeBootType;

        public WmiBcd.BootMode SafeBootType
        {
            get { return _SafeBootType; }
            private set { _SafeBootType = value; }
        }

        /// <summary>
        /// An empty exePath yields default Parameters, with null Db and UiExe and IsSafeBoot false.
        /// exePath is only checked for emptiness, never used as a path.
        /// </summary>
        public static Parameters CreateFromBrileRo(bool isSafeBoot, string exePath, 
            WmiBcd.BootMode safeBootType = WmiBcd.BootMode.Minimal)
        {
            if (!string.IsNullOrEmpty(exePath))
            {
                return new Parameters
                {
                    UiExe = "AutofixUi3.exe", // depend on the calling process the AutofixUi3.exe can be found by exePath
                    Db = Globals.UserSdb.Current.Sdb.FileNameInTemp,
                    IsSafeBoot = isSafeBoot,
                    SafeBootType = safeBootType
                };
            }
            else
            {
                return new Parameters();
            }
        }

        /// <summary>
        /// The assembly directory is only tested for emptiness; the service side always gets an
        /// empty Db and safe boot off.
        /// </summary>
        internal static Parameters CreateFromSvc(bool isSafeBoot)
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!string.IsNullOrEmpty(path))
            {
                return new Parameters
                   {
                       UiExe = "AutofixUi3.exe",
                       Db = string.Empty,
                       IsSafeBoot = false
                   };
            }
            else
            {
                return new Parameters();
            }
        }

        /// <summary>
        /// The flags are passed as separate argument pairs, with the bool sent as "1" or "0" and
        /// the boot type as its enum name, for example -SafeBootType Minimal.
        /// </summary>
        public string[] GetCommandLineArgs(bool bAddInstall)
        {
            var list = new List<string>();

            if (bAddInstall)
                list.Add("-install");

            list.Add("-Db"); list.Add(Db);
			list.Add("-UiExe"); list.Add(UiExe);
            list.Add("-IsSafeBoot"); list.Add(IsSafeBoot ? "1" : "0");
            list.Add("-SafeBootType"); list.Add(SafeBootType.ToString());

            return list.ToArray();
        }

    }

    public class BrileRoSvc
    {

        /// <summary>
        /// Service parameters
        /// </summary>
        private Parameters _Parameters = null;

        /// <summary>
        /// Begin the service installation by calling BrileRoSvc.exe with specified parameters.
        /// </summary>
        /// <param name="parameters">Service parameters; on success of service installation, SafeBoot is turned on if requested</param>
        /// <returns>True : Success of installation, Otherwise failure</returns>
        public bool Install(Parameters parameters)
        {
            _Parameters = parameters;

            return Install();
        }

        public bool Install()
        {
            string svcFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrileRoSvc.exe");

            Process.LaunchFlags processFlags = Process.LaunchFlags.CreateNoWindow;
            var output = Process.LaunchAndCaptureOutput(svcFile, _Parameters.GetCommandLineArgs(true),
                processFlags, null, Framework.SystemView.HklmBit32);

            // Success is judged only by the absence of "Failed: Install" in the captured output;
            // the exit code is not checked.
            if (output.Contains("Failed: Install"))
            {
                return false;
            }
            else
            {
                // The return value is false only when safe boot was requested and could not be
                // enabled. Without a safe boot request this returns true since the install succeeded.
                if (_Parameters.IsSafeBoot)
                {
                    if (!EnableSafeBoot())
                    {
                        // rollback installation
                        Uninstall(true);
                        return false;
                    }
                    else
                        return true;
                }
                else
                    return true;
            }
        }

        private bool EnableSafeBoot()
        {
            try
            {
                bool bXP = false;
                // The OS type comes from the system record stored in the user database, not from a
                // live query of the machine.
                using (var db = Globals.UserSdb.Current.OpenDb())
                {
                    var sd = DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir);
                    if (SdOs.OsType.WinXp == sd.OsType)
                        bXP = true;
                }
                if (bXP)
                {
                    var boot = new BootINIHelper();
                    // Windows XP is switched through boot.ini, always into safe mode with
                    // networking, and ignores SafeBootType; later systems use BCD through WMI.
                    return boot.EnableSafeModeBootWithNetworking();
                }
                else
                {
                    var bcd = new WmiBcd();
                    bcd.EnableBootMode(_Parameters.SafeBootType);
                    // Any exception from the database lookup or from the boot change is swallowed
                    // and reported as false, which triggers the rollback in Install.
                    return true;
                }

            }
            catch (Exception) { }

            return false;
        }

        private void DisableSafeBoot()
        {
            bool bXP = false;
            using (var db = Globals.UserSdb.Current.OpenDb())
            {
                var sd = DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir);
                if (SdOs.OsType.WinXp == sd.OsType)
                    bXP = true;
            }
            if (bXP)
            {
                var boot = new BootINIHelper();
                boot.DisableSafeModeBootWithNetworking();
            }
            else
            {
                var bcd = new WmiBcd();
                // The BCD change is only undone when WmiBcd reports it is capable; otherwise
                // nothing is changed. This method does not catch exceptions.
                if (bcd is WmiBcd && (bcd as WmiBcd).IsCapable())
                {
                    (bcd as WmiBcd).DisableBootMode();
                }
            }
        }

        public void Uninstall(bool disableSafeBoot)
        {
            // stop and remove service...
            string svcFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrileRoSvc.exe");
            // Without the helper service's program beside this one there is no service to remove.
            if (File.Exists(svcFile))
            {
                Process.LaunchFlags processFlags = Process.LaunchFlags.CreateNoWindow;
                var unInstCommand = new string[] {"-uninstall"};
                // The uninstall output is captured but not inspected, so safe boot is still
                // disabled even if the uninstall failed.
                var output = Alvovio.Diag.Framework.WinApi.Process.LaunchAndCaptureOutput(svcFile, unInstCommand,
                    processFlags, null, Framework.SystemView.HklmBit32);
            }

            // disable safeboot if needed...
            if (disableSafeBoot)
            {
                DisableSafeBoot();
            }
        }
    }

}
