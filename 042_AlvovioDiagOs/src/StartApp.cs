/*
 * Launches a file or program through Process.Start as a confirmation-required action and reports
 * start or restart status keys. IsRestart and FileName live either in private fields or, when
 * IsRestartInDb is set at construction, in database variables. Those variables are keyed by
 * "StartApp." plus AppName plus the property name, and each read or write opens a new database. An
 * empty FileName makes the action succeed without launching anything.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    public class StartApp : DebugActionItem
    {
        public StartApp(string appname, bool isRestartInDb = false)
            : base(DebugActionRebootType.None)
        {
            AppName = appname;
            IsRestartInDb = isRestartInDb;
        }

        public bool IsRestart
        {
            get
            {
                // Without database storage the field is returned; with it the field is still set
                // but never read, and a missing variable reads as false.
                if (!IsRestartInDb)
                    return isRestart;

                using (Db _DB = App.Current.Sdb.OpenDb())
                {
                    // For AppName Notepad the key is StartApp.Notepad.IsRestart.
                    return DbVar.Get<bool>(_DB, "StartApp." + AppName + ".IsRestart", false);
                }
            }
            set
            {
                isRestart = value;
                if (IsRestartInDb)
                {
                    using (Db _DB = App.Current.Sdb.OpenDb())
                    {
                        DbVar.Set<bool>(_DB, "StartApp." + AppName + ".IsRestart", value, new ObjectName(this));
                    }
                }
            }
        }

        public bool IsRestartInDb { get; private set; }

        public override bool ConfirmationRequired
        {
            get { return true; }
        }

        public override string Name { get { return AppName; } }

        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    case SdCmdTbl.Status.Ready: return IsRestart ? "RestartAppX_LT" : "StartAppX_LT";
                    case SdCmdTbl.Status.InProgress: return IsRestart ? "RestartingAppX_LT" : "StartingAppX_LT";
                    case SdCmdTbl.Status.Success: return IsRestart ? "RestartedAppX_LT" : "StartedAppX_LT";
                    // IsRestart is read for each key choice, which opens the database each time
                    // when IsRestartInDb is set.
                    default: return IsRestart ? "FailedToRestartAppX_LT: " : "FailedToStartAppX_LT";
                }
            }
        }

        /// <summary>
        /// AppName is part of every database key, so changing it after values were stored makes the
        /// properties read other variables.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// With IsRestartInDb the getter reads the database, and the setter writes both the field
        /// and the database, so a set value is seen back.
        /// </summary>
        public string FileName
        {
            get
            {
                if (!IsRestartInDb)
                    return fileName;

                using (Db _DB = App.Current.Sdb.OpenDb())
                {
                    // A missing variable gives an empty string, which OnTakeAction treats as
                    // nothing to launch.
                    return DbVar.Get<string>(_DB, "StartApp." + AppName + ".FileName", string.Empty);
                }
            }
            set
            {
                fileName = value;
                if (IsRestartInDb)
                {
                    using (Db _DB = App.Current.Sdb.OpenDb())
                    {
                        DbVar.Set<string>(_DB, "StartApp." + AppName + ".FileName", value, new ObjectName(this));
                    }
                }
            }
        }

        protected override SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            if (string.IsNullOrEmpty(FileName))
                return SdCmdTbl.Status.Success;

            try
            {
                Process.Start(FileName);
                return SdCmdTbl.Status.Success;
            }
            catch (Exception)
            {
                // Any launch exception maps to Error rather than Failed.
                return SdCmdTbl.Status.Error;
            }
        }

        bool isRestart;
        string fileName = string.Empty;
    }
}
