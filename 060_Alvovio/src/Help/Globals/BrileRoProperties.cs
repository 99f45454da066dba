using System;
using System.IO;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.Globals
{
    /// <summary>
    /// Properties of this run. What the UI properties hold (command lines, folders, version, modes)
    /// is read from and written to UiProperties.Current, so both always agree.
    /// </summary>
    public class BrileRoProperties
    {
        public enum ClrType { MicrosoftNet, Mono, NETCF }
        public enum WppLoggingMode { Off, On, SingleInstance }

        static readonly BrileRoProperties _Instance = new BrileRoProperties();
        public static BrileRoProperties Current { get { return _Instance; } }

        public CmdLine CmdLine { get { return UiProperties.Current.CmdLine; } set { UiProperties.Current.CmdLine = value; } }
        public CmdLine InstanceCmdLine { get { return UiProperties.Current.InstanceCmdLine; } set { UiProperties.Current.InstanceCmdLine = value; } }
        public string ExecutionDir { get { return UiProperties.Current.ExecutionDir; } }
        public string Version { get { return UiProperties.Current.Version; } }
        public bool IsSilent { get { return UiProperties.Current.IsSilent; } set { UiProperties.Current.IsSilent = value; } }
        public bool IsDebugMode { get { return UiProperties.Current.IsDebugMode; } set { UiProperties.Current.IsDebugMode = value; } }
        public ClrType Clr { get { return Type.GetType("Mono.Runtime") != null ? ClrType.Mono : ClrType.MicrosoftNet; } }
        /// <summary>Set by the start-up for the OS.</summary>
        public Alvovio.Diag.Framework.SdOs.OsArchitecture Architecture { get; set; }
        public bool IsBrokenDotNet { get; set; }
        public bool IsArchivePresent { get; set; }
        public bool IsRelaunchFailed { get; set; }
        public bool DetachDbBeforeExit { get; set; }
        public WppLoggingMode DebugLoggingMode { get; set; }
        public TempFolder PrivateTempDir { get { return new TempFolder(); } }
        /// <summary>The folder the tool downloads into, when a download made one; deleted at exit.</summary>
        public DownloadFolder DalreLinDownloadFolder { get; } = new DownloadFolder();

        public static string CombineWithExecutionDir(string fileName)
        {
            return Path.Combine(Current.ExecutionDir, fileName);
        }

        /// <summary>The private temp folder of this process.</summary>
        public class TempFolder : IDisposable
        {
            public string Path { get { return UiProperties.Current.PrivateTempDir; } }

            /// <summary>Takes over the files left by the process pid (before a reboot).</summary>
            public void MovePrivateTempFiles(int pid)
            {
                UiProperties.Current.MovePrivateTempFiles(pid);
            }

            /// <summary>Deletes the folder.</summary>
            public void Dispose()
            {
                UiProperties.Current.Dispose();
            }
        }

        /// <summary>A folder of downloads: Path is set by what downloads into it.</summary>
        public class DownloadFolder : IDisposable
        {
            public string Path { get; set; }

            /// <summary>Deletes the folder and what it holds.</summary>
            public void Dispose()
            {
                if (!string.IsNullOrEmpty(Path) && Directory.Exists(Path))
                    Directory.Delete(Path, true);
            }
        }
    }
}
