/*
 * Debug action items that delete folder or registry contents, stop a running process, run an
 * external command, and wait for, stop or start a service. The concrete items supply OnTakeAction,
 * which does the work and returns an SdCmdTbl.Status, and a StatusText that maps RunStatus to a
 * status string key. The delete items share DeleteContainer: Type selects what under Path is
 * removed, IsFailureOk decides whether per-item folder failures lower the status, and per-item
 * results are folded with SdCmdTbl.UpdateStatus. StopApp can hand the killed process's executable
 * path to a StartApp, and DebugControlService runs wait, stop and start steps chosen by flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using System.IO;
using System.Management;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Shared base for the folder and registry delete actions: it holds Path, Type and IsFailureOk,
    /// builds the display Name from the tail of Path, and resolves StatusText from the two string
    /// tables a subclass supplies.
    /// </summary>
    public abstract class DeleteContainer : Alvovio.Help.DebugActionItem
    {
        public enum DeleteType
        {
            Container,
            ContentsOnly,
            ContentsAndSubItems,
            SubItemsOnly,
            SpecificContents,
            // the Syvenor definitions autofix's names: all below the folder or key (Container deletes nothing here), the listed values
            Recursive = ContentsAndSubItems, Values = SpecificContents
        }

        /// <summary>
        /// Read by DeleteFromFolder and DeleteFromKey to pick a branch and by StatusText to pick a
        /// string; DeleteKey's own OnTakeAction does not consult it.
        /// </summary>
        public DeleteType Type { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// When true, DeleteFromFolder keeps the status at Ok for files or folders that survive
        /// deletion or throw, and for a directory listing that throws; the registry deletes do not
        /// read it.
        /// </summary>
        public bool IsFailureOk { get; set; }

        /// <summary>
        /// The getters in DeleteFolder and DeleteKey build new dictionaries on every read and list
        /// only Inactive, Running and Ok, so any other RunStatus falls through to UnknownStatus.
        /// </summary>
        protected abstract Dictionary<SdCmdTbl.Status, Dictionary<DeleteType, string>> KnownStatus { get; }
        protected abstract Dictionary<DeleteType, string> UnknownStatus { get; }

        public override string Name { get { return GetSubPath(); } }

        /// <summary>
        /// Two-step lookup: RunStatus picks a table, then Type picks the string. For example, a
        /// DeleteFolder with RunStatus Warning and Type SubItemsOnly misses KnownStatus, takes
        /// UnknownStatus and returns "DeleteFolderFailedSubItemsOnly_LT". The formatted fallback is
        /// returned when the chosen table is null or has no entry for Type.
        /// </summary>
        public override string StatusText
        {
            get
            {
                Dictionary<DeleteType, string> knownStatus;

                if (!KnownStatus.TryGetValue(RunStatus, out knownStatus))
                {
                    knownStatus = UnknownStatus;
                }

                var unknownStr = LtString.Format("DeleteContainerUnknownStatus_LT", RunStatus, Type);

                if (knownStatus != null)
                {
                    string text;

                    return !knownStatus.TryGetValue(Type, out text) ? unknownStr : text;
                }

                return unknownStr;
            }
        }

        protected DeleteContainer(Alvovio.Help.DebugActionRebootType rebootType) : base(rebootType)
        {
        }

        /// <summary>
        /// Shortens Path for display to its last two backslash-separated parts behind "..". For
        /// C:\Temp\Logs\App the split gives four parts, so the result is ..\Logs\App; null or empty
        /// gives an empty name.
        /// </summary>
        private string GetSubPath()
        {
            if (string.IsNullOrEmpty(Path)) { return string.Empty; }

            var pathParts = Path.Split('\\');
            // Fewer than three parts, such as C:\Temp, returns Path whole. A trailing backslash
            // yields an empty last part, so C:\Temp\Logs\ becomes ..\Logs\ rather than naming the
            // folder.
            if (pathParts.Length < 3) { return Path; }

            var pathText = new StringBuilder("..");

            pathText.AppendFormat(@"\{0}", pathParts[pathParts.Length - 2]);
            pathText.AppendFormat(@"\{0}", pathParts[pathParts.Length - 1]);

            return pathText.ToString();
        }
    }

    /// <summary>
    /// Supplies the folder-specific status strings and requires confirmation; the deleting itself
    /// is done by DeleteFromFolder.
    /// </summary>
    public abstract class DeleteFolder : DeleteContainer
    {
        protected override Dictionary<SdCmdTbl.Status, Dictionary<DeleteType, string>> KnownStatus
        {
            get
            {
                return new Dictionary<SdCmdTbl.Status, Dictionary<DeleteType, string>>
                {
                    {
                        SdCmdTbl.Status.Inactive, new Dictionary<DeleteType, string>
                        {
                            {
                                DeleteType.Container, "DeleteFolderHasNotRunContainer_LT"
                            },
                            {
                                DeleteType.ContentsAndSubItems, "DeleteFolderHasNotRunContentsAndSubItems_LT"
                            },
                            {
                                DeleteType.ContentsOnly, "DeleteFolderHasNotRunContentsOnly_LT"
                            },
                            {
                                DeleteType.SubItemsOnly, "DeleteFolderHasNotRunSubItemsOnly_LT"
                            },
                            {
                                DeleteType.SpecificContents, "DeleteFolderHasNotRunSpecificContents_LT"
                            }
                        }
                    },
                    {
                        SdCmdTbl.Status.Running, new Dictionary<DeleteType, string>
                        {
                            {
                                DeleteType.Container, "DeleteFolderRunningContainer_LT"
                            },
                            {
                                DeleteType.ContentsAndSubItems, "DeleteFolderRunningContentsAndSubItems_LT"
                            },
                            {
                                DeleteType.ContentsOnly, "DeleteFolderRunningContentsOnly_LT"
                            },
                            {
                                DeleteType.SubItemsOnly, "DeleteFolderRunningSubItemsOnly_LT"
                            },
                            {
                                DeleteType.SpecificContents, "DeleteFolderRunningSpecificContents_LT"
                            }
                        }
                    },
                    {
                        SdCmdTbl.Status.Ok, new Dictionary<DeleteType, string>
                        {
                            {
                                DeleteType.Container, "DeleteFolderRanOkContainer_LT"
                            },
                            {
                                DeleteType.ContentsAndSubItems, "DeleteFolderRanOkContentsAndSubItems_LT"
                            },
                            {
                                DeleteType.ContentsOnly, "DeleteFolderRanOkContentsOnly_LT"
                            },
                            {
                                DeleteType.SubItemsOnly, "DeleteFolderRanOkSubItemsOnly_LT"
                            },
                            {
                                DeleteType.SpecificContents, "DeleteFolderRanOkSpecificContents_LT"
                            }
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Used for every RunStatus other than Inactive, Running and Ok, so these are the failure
        /// strings for each DeleteType.
        /// </summary>
        protected override Dictionary<DeleteType, string> UnknownStatus
        {
            get
            {
                return new Dictionary<DeleteType, string>
                {
                    {
                        DeleteType.Container, "DeleteFolderFailedContainer_LT"
                    },
                    {
                        DeleteType.ContentsAndSubItems, "DeleteFolderFailedContentsAndSubItems_LT"
                    },
                    {
                        DeleteType.ContentsOnly, "DeleteFolderFailedContentsOnly_LT"
                    },
                    {
                        DeleteType.SubItemsOnly, "DeleteFolderFailedSubItemsOnly_LT"
                    },
                    {
                        DeleteType.SpecificContents, "DeleteFolderFailedSpecificContents_LT"
                    }
                };
            }
        }
        public override bool ConfirmationRequired { get { return true; } }

        public DeleteFolder(Alvovio.Help.DebugActionRebootType rebootType) : base(rebootType)
        {
        }
    }

    public partial class DeleteFromFolder : DeleteFolder
    {
        public DeleteFromFolder(Alvovio.Help.DebugActionRebootType rebootType) : base(rebootType)
        {
        }

        /// <summary>
        /// An empty Path returns Ok before anything is touched. The catch turns anything escaping
        /// the chosen helper into Warning without regard to IsFailureOk.
        /// </summary>
        protected override SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            if (string.IsNullOrEmpty(Path)) { return SdCmdTbl.Status.Ok; }

            try
            {
                switch (Type)
                {
                    case DeleteType.SpecificContents:
                        return DeleteSpecificContents();
                    case DeleteType.ContentsOnly:
                        return DeleteContents();
                    case DeleteType.SubItemsOnly:
                        return DeleteSubItems();
                    case DeleteType.ContentsAndSubItems:
                        return DeleteFilesAndFolders();
                    default:
                        return SdCmdTbl.Status.Ok;
                }
            }
            catch (Exception)
            {
                return SdCmdTbl.Status.Warning;
            }
        }

        /// <summary>
        /// Runs DeleteFiles and then DeleteFolders, folding both results with SdCmdTbl.UpdateStatus
        /// starting from Ok; the second step runs whatever the first returned.
        /// </summary>
        private SdCmdTbl.Status DeleteFilesAndFolders()
        {
            var returnStatus = SdCmdTbl.UpdateStatus(SdCmdTbl.Status.Ok, DeleteFiles());
            returnStatus = SdCmdTbl.UpdateStatus(returnStatus, DeleteFolders());

            return returnStatus;
        }

        /// <summary>
        /// Deletes each immediate subdirectory of Path together with its contents, leaving Path
        /// itself and its top-level files in place.
        /// </summary>
        private SdCmdTbl.Status DeleteFolders()
        {
            if (string.IsNullOrEmpty(Path)) { return SdCmdTbl.Status.Ok; }

            try
            {
                var returnStatus = SdCmdTbl.Status.Ok;

                foreach (var folder in Directory.GetDirectories(Path))
                {
                    try
                    {
                        Directory.Delete(folder, true);

                        // Existence is checked again after the call: a folder still present is
                        // recorded as Failed, while an exception is recorded as Warning, and
                        // neither is recorded when IsFailureOk is set.
                        if (!IsFailureOk && Directory.Exists(folder))
                        {
                            returnStatus = SdCmdTbl.UpdateStatus(returnStatus, SdCmdTbl.Status.Failed);
                        }
                    }
                    catch (Exception)
                    {
                        if (!IsFailureOk)
                        {
                            returnStatus = SdCmdTbl.UpdateStatus(returnStatus, SdCmdTbl.Status.Warning);
                        }
                    }
                }

                return returnStatus;
            }
            catch (Exception)
            {
                // Reached when listing Path itself throws, for example when the directory does not
                // exist; IsFailureOk turns this into Ok.
                return IsFailureOk ? SdCmdTbl.Status.Ok : SdCmdTbl.Status.Warning;
            }
        }

        /// <summary>
        /// Deletes files directly in a directory without descending into subdirectories. With
        /// pathIsPattern false every file in Path is listed; with true, Path is split into a
        /// directory and a search pattern, so C:\Temp\*.log lists the .log files in C:\Temp.
        /// Per-file outcomes follow the same rules as DeleteFolders.
        /// </summary>
        private SdCmdTbl.Status DeleteFiles(bool pathIsPattern = false)
        {
            if (!pathIsPattern && string.IsNullOrEmpty(Path)) { return SdCmdTbl.Status.Ok; }

            try
            {
                var returnStatus = SdCmdTbl.Status.Ok;

                foreach (var file in pathIsPattern ? Directory.GetFiles(System.IO.Path.GetDirectoryName(Path), System.IO.Path.GetFileName(Path)) : Directory.GetFiles(Path))
                {
                    try
                    {
                        File.Delete(file);

                        if (!IsFailureOk && File.Exists(file))
                        {
                            returnStatus = SdCmdTbl.UpdateStatus(returnStatus, SdCmdTbl.Status.Failed);
                        }
                    }
                    catch (Exception)
                    {
                        if (!IsFailureOk)
                        {
                            returnStatus = SdCmdTbl.UpdateStatus(returnStatus, SdCmdTbl.Status.Warning);
                        }
                    }
                }

                return returnStatus;
            }
            catch (Exception)
            {
                return IsFailureOk ? SdCmdTbl.Status.Ok : SdCmdTbl.Status.Warning;
            }
        }
    }

    /// <summary>
    /// Registry counterpart of DeleteFolder: supplies the key status strings, holds the SystemView
    /// used for every open, and by default deletes the whole key named by Path with everything
    /// beneath it.
    /// </summary>
    public abstract class DeleteKey : DeleteContainer
    {
        protected override Dictionary<SdCmdTbl.Status, Dictionary<DeleteType, string>> KnownStatus
        {
            get
            {
                return new Dictionary<SdCmdTbl.Status, Dictionary<DeleteType, string>>
                {
                    {
                        SdCmdTbl.Status.Inactive, new Dictionary<DeleteType, string>
                        {
                            {
                                DeleteType.Container, "DeleteKeyHasNotRunContainer_LT: "
                            },
                            {
                                DeleteType.ContentsAndSubItems, "DeleteKeyHasNotRunContentsAndSubItems_LT: "
                            },
                            {
                                DeleteType.ContentsOnly, "DeleteKeyHasNotRunContentsOnly_LT: "
                            },
                            {
                                DeleteType.SubItemsOnly, "DeleteKeyHasNotRunSubItemsOnly_LT: "
                            },
                            {
                                DeleteType.SpecificContents, "DeleteKeyHasNotRunSpecificContents_LT: "
                            }
                        }
                    },
                    {
                        SdCmdTbl.Status.Running, new Dictionary<DeleteType, string>
                        {
                            {
                                DeleteType.Container, "DeleteKeyRunningContainer_LT"
                            },
                            {
                                DeleteType.ContentsAndSubItems, "DeleteKeyRunningContentsAndSubItems_LT"
                            },
                            {
                                DeleteType.ContentsOnly, "DeleteKeyRunningContentsOnly_LT"
                            },
                            {
                                DeleteType.SubItemsOnly, "DeleteKeyRunningSubItemsOnly_LT"
                            },
                            {
                                DeleteType.SpecificContents, "DeleteKeyRunningSpecificContents_LT"
                            }
                        }
                    },
                    {
                        SdCmdTbl.Status.Ok, new Dictionary<DeleteType, string>
                        {
                            {
                                DeleteType.Container, "DeleteKeyRanOkContainer_LT"
                            },
                            {
                                DeleteType.ContentsAndSubItems, "DeleteKeyRanOkContentsAndSubItems_LT"
                            },
                            {
                                DeleteType.ContentsOnly, "DeleteKeyRanOkContentsOnly_LT"
                            },
                            {
                                DeleteType.SubItemsOnly, "DeleteKeyRanOkSubItemsOnly_LT"
                            },
                            {
                                DeleteType.SpecificContents, "DeleteKeyRanOkSpecificContents_LT"
                            }
                        }
                    }
                };
            }
        }

        protected override Dictionary<DeleteType, string> UnknownStatus
        {
            get
            {
                return new Dictionary<DeleteType, string>
                {
                    {
                        DeleteType.Container, "DeleteKeyFailedContainer_LT: "
                    },
                    {
                        DeleteType.ContentsAndSubItems, "DeleteKeyFailedContentsAndSubItems_LT: "
                    },
                    {
                        DeleteType.ContentsOnly, "DeleteKeyFailedContentsOnly_LT: "
                    },
                    {
                        DeleteType.SubItemsOnly, "DeleteKeyFailedSubItemsOnly_LT: "
                    },
                    {
                        DeleteType.SpecificContents, "DeleteKeyFailedSpecificContents_LT: "
                    }
                };
            }
        }
        public override bool ConfirmationRequired { get { return true; } }
        public SystemView SystemView { get; set; }

        public DeleteKey(Alvovio.Help.DebugActionRebootType rebootType) : base(rebootType)
        {
            // Native unless a caller assigns another view after construction; every registry open
            // here and in DeleteFromKey passes this value.
            SystemView = SystemView.Native;
        }

        /// <summary>
        /// Type is not read here. Path is parsed by RegPath, and its Parent.FullPath and KeyName
        /// are passed to DeleteSubKey so the parent is opened and the named subkey tree removed; a
        /// parse failure ends in Warning.
        /// </summary>
        protected override SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            if (string.IsNullOrEmpty(Path)) { return SdCmdTbl.Status.Ok; }

            try
            {
                var regPath = new RegPath(Path);

                return DeleteSubKey(regPath.Parent.FullPath, regPath.KeyName);
            }
            catch (Exception)
            {
                return SdCmdTbl.Status.Warning;
            }
        }

        /// <summary>
        /// Opens path with delete and read rights and removes keyName with all its subkeys and
        /// values. A null handle counts as Ok, as there is nothing to delete from; any exception
        /// from opening gives Warning. DeleteFromKey calls this once per subkey of Path.
        /// </summary>
        protected SdCmdTbl.Status DeleteSubKey(string path, string keyName)
        {
            try
            {
                using (var key = WritableRegKey.Open(path, SystemView,
                    WritableRegKey.DesiredAccess.DeleteKey | WritableRegKey.DesiredAccess.ReadKey, false))
                {
                    if (key == null) { return SdCmdTbl.Status.Ok; }

                    try
                    {
                        key.DeleteSubkeyTree(keyName);

                        return SdCmdTbl.Status.Ok;
                    }
                    catch (Win32Exception winE)
                    {
                        // This one Win32 error code counts as success; every other Win32 error
                        // gives Warning. Code 2 is ERROR_FILE_NOT_FOUND: the key is already gone.
                        return winE.NativeErrorCode == 2
                            ? SdCmdTbl.Status.Ok
                            : SdCmdTbl.Status.Warning;
                    }
                }
            }
            catch (Exception)
            {
                return SdCmdTbl.Status.Warning;
            }
        }
    }

    /// <summary>
    /// Deletes values, subkeys or both inside the key at Path while keeping the key itself, chosen
    /// by Type; Values holds the value names used for SpecificContents.
    /// </summary>
    public class DeleteFromKey : DeleteKey
    {
        public List<string> Values { get; set; }
        public List<string> SubKeys { get; set; }

        public DeleteFromKey(Alvovio.Help.DebugActionRebootType rebootType) : base(rebootType)
        {
        }

        /// <summary>
        /// Same dispatch as DeleteFromFolder. DeleteValues and DeleteSubKeys have no catch of their
        /// own, so an exception while opening or enumerating Path surfaces here as Warning.
        /// </summary>
        protected override SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            if (string.IsNullOrEmpty(Path)) { return SdCmdTbl.Status.Ok; }

            try
            {
                switch (Type)
                {
                    case DeleteType.SpecificContents:
                        return DeleteFromValuesList();
                    case DeleteType.ContentsOnly:
                        return DeleteValues();
                    case DeleteType.SubItemsOnly:
                        return DeleteSubKeys();
                    case DeleteType.ContentsAndSubItems:
                        return DeleteValuesAndSubKeys();
                    default:
                        return SdCmdTbl.Status.Ok;
                }
            }
            catch (Exception)
            {
                return SdCmdTbl.Status.Warning;
            }
        }

        /// <summary>
        /// If DeleteValues throws, the exception leaves this method before DeleteSubKeys runs and
        /// OnTakeAction returns Warning; otherwise both results are folded starting from Ok.
        /// </summary>
        private SdCmdTbl.Status DeleteValuesAndSubKeys()
        {
            var returnStatus = SdCmdTbl.UpdateStatus(SdCmdTbl.Status.Ok, DeleteValues());
            returnStatus = SdCmdTbl.UpdateStatus(returnStatus, DeleteSubKeys());

            return returnStatus;
        }

        /// <summary>
        /// Deletes each listed name in list order, with DeleteValue opening the key afresh for
        /// each; a null or empty list returns Ok without touching the registry.
        /// </summary>
        private SdCmdTbl.Status DeleteFromValuesList()
        {
            if (Values == null || Values.Count == 0) { return SdCmdTbl.Status.Ok; }

            var returnStatus = SdCmdTbl.Status.Ok;

            foreach (var value in Values)
            {
                returnStatus = SdCmdTbl.UpdateStatus(returnStatus, DeleteValue(value));
            }

            return returnStatus;
        }

        /// <summary>
        /// Enumerates the value names of Path through a RegKey handle and deletes each through
        /// DeleteValue, which opens its own handle with SetValue rights; a null handle gives Ok.
        /// </summary>
        private SdCmdTbl.Status DeleteValues()
        {
            using (var key = RegKey.Open(Path, SystemView))
            {
                if (key == null) { return SdCmdTbl.Status.Ok; }

                var returnStatus = SdCmdTbl.Status.Ok;

                foreach (var regValue in key.Values)
                {
                    returnStatus = SdCmdTbl.UpdateStatus(returnStatus, DeleteValue(regValue.Name));
                }

                return returnStatus;
            }
        }

        /// <summary>
        /// Opens Path with set-value and read rights and deletes one value. A null handle counts as
        /// Ok, Win32 error code 2 counts as Ok as in DeleteSubKey, and every other failure gives
        /// Warning.
        /// </summary>
        private SdCmdTbl.Status DeleteValue(string valueName)
        {
            try
            {
                using (var key = WritableRegKey.Open(Path, SystemView,
                    WritableRegKey.DesiredAccess.SetValue | WritableRegKey.DesiredAccess.ReadKey, false))
                {
                    if (key == null) { return SdCmdTbl.Status.Ok; }

                    try
                    {
                        key.DeleteValue(valueName);

                        return SdCmdTbl.Status.Ok;
                    }
                    catch (Win32Exception winE)
                    {
                        return winE.NativeErrorCode == 2
                            ? SdCmdTbl.Status.Ok
                            : SdCmdTbl.Status.Warning;
                    }
                }
            }
            catch (Exception)
            {
                return SdCmdTbl.Status.Warning;
            }
        }

        /// <summary>
        /// Deletes every immediate subkey tree of Path by passing Path as the parent to
        /// DeleteSubKey, so Path and its own values remain.
        /// </summary>
        private SdCmdTbl.Status DeleteSubKeys()
        {
            using (var key = RegKey.Open(Path, SystemView))
            {
                if (key == null) { return SdCmdTbl.Status.Ok; }

                var returnStatus = SdCmdTbl.Status.Ok;

                foreach (var subKey in key.Subkeys)
                {
                    returnStatus = SdCmdTbl.UpdateStatus(returnStatus, DeleteSubKey(Path, subKey.Name));
                }

                return returnStatus;
            }
        }
    }

    /// <summary>
    /// Kills the first running process whose name equals AppName and, when paired with a StartApp,
    /// records that process's executable path so it can be started again.
    /// </summary>
    public class StopApp : Alvovio.Help.DebugActionItem
    {
        /// <summary>
        /// Null when built with the one-argument constructor; then nothing is recorded before the
        /// kill.
        /// </summary>
        private readonly StartApp _startApp;
        public override bool ConfirmationRequired { get { return true; } }
        public override string Name { get { return AppName; } }
        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    case Alvovio.Diag.Tables.SdCmdTbl.Status.Inactive:
                        return "StopAppX_LT";
                    case Alvovio.Diag.Tables.SdCmdTbl.Status.Running:
                        return "StoppingAppX_LT";
                    case Alvovio.Diag.Tables.SdCmdTbl.Status.Ok:
                        return "StoppedAppX_LT";
                    default:
                        return "FailedToStopAppX_LT";
                }
            }
        }
        public string AppName { get; set; }

        public StopApp(string appname) : base(Alvovio.Help.DebugActionRebootType.None)
        {
            AppName = appname;
        }

        public StopApp(string appname, StartApp startApp) : this(appname)
        {
            _startApp = startApp;
        }

        /// <summary>
        /// No matching process counts as Ok. Any exception, including one raised while reading
        /// MainModule before the kill, returns Warning and leaves the process running.
        /// </summary>
        protected override Alvovio.Diag.Tables.SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            try
            {
                var process = GetaProcess(AppName);
                if (process == null) { return Alvovio.Diag.Tables.SdCmdTbl.Status.Ok; }

                if (_startApp != null)
                {
                    // The path is read from the live process before Kill and written into the
                    // StartApp and, when IsRestartInDb is set, to the database variable
                    // StartApp.<AppName>.FileName.
                    _startApp.FileName = process.MainModule.FileName;
                    _startApp.IsRestart = true;

                    if (_startApp.IsRestartInDb)
                    {
                        using (var db = Framework.App.Current.Sdb.OpenDb())
                        {
                            DbVar.Set(db, "StartApp." + AppName + ".FileName", process.MainModule.FileName, new ObjectName(this));
                        }
                    }
                }

                // Kill does not wait for the process to exit, so Ok here means the kill was
                // requested.
                process.Kill();

                return Alvovio.Diag.Tables.SdCmdTbl.Status.Ok;
            }
            catch (Exception)
            {
                return Alvovio.Diag.Tables.SdCmdTbl.Status.Warning;
            }
        }

        /// <summary>
        /// GetProcessesByName matches the name without its .exe extension; with several matches
        /// only the first is returned, so other processes of the same name keep running, and no
        /// match gives null.
        /// </summary>
        private System.Diagnostics.Process GetaProcess(string name)
        {
            var processes = System.Diagnostics.Process.GetProcessesByName(name);

            return processes.Length > 0 ? processes[0] : null;
        }
    }

    /// <summary>
    /// Runs the stored ScExternalCmd through ExternalCmdControls.RunCommand, passing the GetFiles
    /// flag, and returns that status unchanged.
    /// </summary>
    public class DebugExecCommand : Alvovio.Help.DebugActionItem
    {
        private ScExternalCmd _ExternalCmdItem;
        private bool _GetFiles;
        public DebugExecCommand(ScExternalCmd ExternalCmd, Alvovio.Help.DebugActionRebootType reboot_type = Alvovio.Help.DebugActionRebootType.None, bool GetFiles = false) : base(reboot_type)
        {
            _ExternalCmdItem = ExternalCmd;
            _GetFiles = GetFiles;
        }

        public DebugExecCommand(ScExternalCmd ExternalCmd, bool GetFiles) : this(ExternalCmd, Alvovio.Help.DebugActionRebootType.None, GetFiles)
        {
        }

        protected override Alvovio.Diag.Tables.SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            return new ExternalCmdControls().RunCommand(_ExternalCmdItem, _GetFiles);
        }

        /// <summary>
        /// Skips null or empty parts, so an empty ExeOptions adds nothing to Name; the remaining
        /// parts are joined by AppendDelimited with a space.
        /// </summary>
        private string Concat(params string[] ss)
        {
            var sb = new StringBuilder();

            foreach (var s in ss)
            {
                if (!string.IsNullOrEmpty(s))
                    sb.AppendDelimited(s, " ");
            }

            return sb.ToString();
        }

        public override string Name { get { return Concat(_ExternalCmdItem.ExeName, _ExternalCmdItem.ExeOptions); } }

        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    case Alvovio.Diag.Tables.SdCmdTbl.Status.Inactive:
                        return "ExecuteCommandX_LT";
                    case Alvovio.Diag.Tables.SdCmdTbl.Status.Ok:
                        return "ExecutedCommandX_LT";
                    case Alvovio.Diag.Tables.SdCmdTbl.Status.Running:
                        return "ExecutingCommandX_LT";
                    default: return "FailedToExecuteCommandX_LT";
                }
            }
        }
    }

    /// <summary>
    /// Base for service actions: a subclass sets ServiceRequest flags, and OnTakeAction carries
    /// them out through ServiceControls and records the outcome in Status.
    /// </summary>
    public abstract class DebugControlService : Alvovio.Help.DebugActionItem
    {
        /// <summary>
        /// Values 1, 2, 4 and 8 can be combined; OnTakeAction checks them in the order
        /// WaitingForStop, WaitingForStart, Stop, Start, whatever order they are combined in.
        /// </summary>
        [Flags]
        public enum ServiceRequestType
        {
            Stop = 1 << 0,
            Start = 1 << 1,
            WaitingForStop = 1 << 2,
            WaitingForStart = 1 << 3
        }

        protected ServiceRequestType ServiceRequest { get; set; }
        /// <summary>
        /// Set from the result of the wait-for-stop and stop steps; when both run, the stop step's
        /// result is what remains, and it stays false when neither runs.
        /// </summary>
        protected bool _StoppedService = false;
        private readonly string _ServiceName;
        public override string Name { get { return _ServiceName; } }

        public override Alvovio.Diag.Tables.SdRptTbl.StatusType Status
        {
            get { return _Status; }
        }

        /// <summary>
        /// Ok until OnTakeAction runs; after that it is Ok or Warning according to the final value
        /// of status.
        /// </summary>
        private Alvovio.Diag.Tables.SdRptTbl.StatusType _Status = Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok;

        protected DebugControlService(string service_name, Alvovio.Help.DebugActionRebootType reboot_type) : base(reboot_type)
        {
            _ServiceName = service_name;
        }

        /// <summary>
        /// status is overwritten by each step that runs, so the last step decides the outcome, and
        /// only Start is skipped after an earlier failure. For Stop | Start with StopService
        /// returning false, Start is skipped, Status becomes Warning and Failed is returned; with
        /// WaitingForStop failing and Stop succeeding, the result is Ok.
        /// </summary>
        protected override Alvovio.Diag.Tables.SdCmdTbl.Status OnTakeAction(BackgroundWorker bw)
        {
            var status = true;

            if (IsServiceRequestType(ServiceRequestType.WaitingForStop))
            {
                // Only the two wait steps report progress here; when bw is null or does not report
                // progress, nothing is sent.
                if (bw != null && bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(0, LtString.Format("StoppingServiceX_LT", _ServiceName));
                }

                status = ServiceControls.WaitForServiceStop(_ServiceName, bw);

                _StoppedService = status;
            }

            if (IsServiceRequestType(ServiceRequestType.WaitingForStart))
            {
                if (bw != null && bw.WorkerReportsProgress)
                {
                    bw.ReportProgress(0, LtString.Format("StartingServiceX_LT", _ServiceName));
                }

                status = ServiceControls.WaitForServiceStart(_ServiceName, bw);
            }

            if (IsServiceRequestType(ServiceRequestType.Stop))
            {
                status = ServiceControls.StopService(_ServiceName, bw);

                _StoppedService = status;
            }

            if (status && IsServiceRequestType(ServiceRequestType.Start))
            {
                status = ServiceControls.StartService(_ServiceName, bw);
            }

            _Status = status ? Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok : Alvovio.Diag.Tables.SdRptTbl.StatusType.Warning;

            return !status ? Alvovio.Diag.Tables.SdCmdTbl.Status.Failed : Alvovio.Diag.Tables.SdCmdTbl.Status.Ok;
        }

        /// <summary>
        /// True only when every bit of the argument is set in ServiceRequest; for Stop | Start (3),
        /// testing Stop gives (3 &amp; 1) == 1, true, and testing WaitingForStop gives (3 &amp; 4)
        /// == 4, false.
        /// </summary>
        private bool IsServiceRequestType(ServiceRequestType serviceRequest)
        {
            return (ServiceRequest & serviceRequest) == serviceRequest;
        }
    }

    /// <summary>
    /// Requests only Stop, so OnTakeAction calls just ServiceControls.StopService and returns
    /// Failed if that returns false.
    /// </summary>
    public class DebugStopService : DebugControlService
    {
        public DebugStopService(string service_name, Alvovio.Help.DebugActionRebootType reboot_type = Alvovio.Help.DebugActionRebootType.None) : base(service_name, reboot_type)
        {
            ServiceRequest = ServiceRequestType.Stop;
        }

        /// <summary>
        /// Any RunStatus other than Inactive, Ok and Running, such as Failed from a stop that did
        /// not succeed, maps to the failure string.
        /// </summary>
        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    case Alvovio.Diag.Tables.SdCmdTbl.Status.Inactive:
                        return "StopServiceX_LT";
                    case Alvovio.Diag.Tables.SdCmdTbl.Status.Ok:
                        return "StoppedServiceX_LT";
                    case Alvovio.Diag.Tables.SdCmdTbl.Status.Running:
                        return "StoppingServiceX_LT";
                    default:
                        return "FailedToStopServiceX_LT";
                }
            }
        }
    }
}
