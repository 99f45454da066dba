using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Alvovio.Help;
using Application = System.Windows.Forms.Application;
using System.Windows.Forms;


namespace Alvovio.Diag.Framework
{
    class Program
    {
        [Flags]
        private enum MoveFileExFlags
        {
            ReplaceExisting = 0x00000001,
            CopyAllowed = 0x00000002,
            DelayUntilReboot = 0x00000004,
            WriteThrough = 0x00000008,
            CreateHardlink = 0x00000010,
            FailIfNotTrackable = 0x00000020
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileExFlags dwFlags);

        // This class can be launched from any run directory so we need to make sure
        // these two things are not hardcoded:
        // 1. Path to launch UI from
        // 2. Path to temporary directory

        // This is also used in the reboot notifier
        public static string AppName = "Alvovio Diagnostic Tool";

        // Set when we are launched with the -relaunch argument
        public static bool _IsRelaunch = false;

        /// <summary>
        /// These must match the exit codes the interface returns. Any other exit code takes the
        /// cleanup-only path in LaunchGui.
        /// </summary>
        private const Int32 RC_REBOOT_IN_PROGRESS = 19836935; // SymDiagEngine's kRcRebootInProgress
        private const Int32 RC_REBOOT_AND_CLEANUP = 317390972; // SymDiagEngine's kRcRebootInProgressAndCleanup

        public static List<string> CmdLine;


        /// <summary>
        /// Main entry point for the framework.
        /// 
        /// Starts the GUI; when relaunched, waits for it and cleans up afterwards.
        /// </summary>
        static int Main(string[] args)
        {
            // Only an exact two-argument call whose first argument is "-relaunch" (case-sensitive)
            // turns on the wait-and-clean-up mode.
            _IsRelaunch = (args.Length == 2 && args[0] == "-relaunch");
            // Filled before LaunchGui because NetVersion reads its switches from here.
            CmdLine = new List<string>(args);

            return LaunchGui();
        }

        /// <summary>
        /// Clean up any extracted files from the temporary directory if the temporary directory
        /// is indeed the directory we are being run from.
        /// 
        /// It might take a while before all of the files are deleted because Windows
        /// internals keep resources used by SymDiag while the program is running.
        /// To be safe we retry a few times, waiting a second between attempts.
        /// </summary>
        /// <param name="is_rebooting">Are we rebooting or not.</param>
        private static void Cleanup(bool is_rebooting)
        {
            if (IsRunningFromTempFolder())
            {
                // Up to five passes, with a one-second pause after each failed one, so about five
                // seconds at most. The executable is scheduled for deletion only after a pass
                // removes everything else. If all passes fail, it stays.
                for (var i = 0; i < 5; ++i)
                {
                    if (DeleteAllFilesIn(GetExeDir()))
                    {
                        DeleteSelf(is_rebooting);
                        return;
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// This is a check to make sure any clean up events don't delete files in the run directory.
        /// </summary>
        /// <returns>true if running from sym temp folder, otherwise false</returns>
        static private bool IsRunningFromTempFolder()
        {
            // Both sides are lower-cased full paths, so the test ignores case. With a temp dir of
            // c:\temp, c:\temp\stsfx01 matches, but c:\temp itself or c:\temp\other does not.
            return GetExeDir().StartsWith(GetTempDir() + @"\stsfx");
        }

        /// <summary>
        /// Get the directory we are being run from.
        /// </summary>
        /// <returns>The directory the program is being run from.</returns>
        static private string GetExeDir()
        {
            String exe_path = Application.ExecutablePath;
            return Path.GetDirectoryName(Path.GetFullPath(exe_path)).ToLowerInvariant();
        }

        /// <summary>
        /// Get the name of the program that's running.
        /// </summary>
        /// <returns>The name of the program we launched.</returns>
        static private string GetExeName()
        {
            String exe_path = Application.ExecutablePath;
            return Path.GetFileName(Path.GetFullPath(exe_path)).ToLowerInvariant();
        }

        /// <summary>
        /// Get the temporary directory we are suppose to clean out.
        /// </summary>
        /// <returns>The full directory path in lower case.</returns>
        static private string GetTempDir()
        {
            // First check the User environment, if not there, check the System one, if not there, use the system temp path.
            string path = Environment.GetEnvironmentVariable("temp", EnvironmentVariableTarget.User) ??
                             Environment.GetEnvironmentVariable("temp", EnvironmentVariableTarget.Machine) ?? Path.GetTempPath();
            // Lower-cased so it compares directly with GetExeDir.
            return Path.GetFullPath(path).ToLowerInvariant();
        }

        /// <summary>
        /// Delete all the files in the specified folder and all sub folders,
        /// except the executable we are running from.
        /// </summary>
        /// <param name="dir">The folder to wack all files out of.</param>
        /// <returns>True if we were able to get all the files, false otherwise.</returns>
        static private bool DeleteAllFilesIn(string dir)
        {
            bool ret_val = true;

            if (!String.IsNullOrEmpty(dir))
            {
                DirectoryInfo sub_dir = new DirectoryInfo(dir);

                // For each file inside the directory.
                foreach (FileInfo delete_this_guy in sub_dir.GetFiles())
                {
                    // Read-only files cannot be deleted, so the flag is cleared first. A failure
                    // on one file marks the pass as failed, but the loop goes on with the rest.
                    try
                    {
                        // Get rid of readonly flags, if any.
                        delete_this_guy.Attributes &= ~FileAttributes.ReadOnly;

                        // Do not delete the file we are currently running from!
                        if (delete_this_guy.Name.ToLowerInvariant() != Program.GetExeName())
                        {
                            delete_this_guy.Delete();
                        }
                    }
                    catch
                    {
                        // It's not the end of the world if we don't delete everything.
                        ret_val = false;
                    }
                }

                // For each folder inside the this directory.
                foreach (DirectoryInfo sub_sub_dir in sub_dir.GetDirectories())
                {
                    // Each subfolder is emptied first so its result feeds ret_val, then removed
                    // together with anything still in it.
                    try
                    {
                        // Never touch the parent folder (..).
                        if (sub_sub_dir.Name != "..")
                        {
                            // Recursively delete this sub-directory.
                            ret_val &= DeleteAllFilesIn(sub_sub_dir.FullName);

                            // Get rid of readonly flags, if any.
                            sub_sub_dir.Attributes &= ~FileAttributes.ReadOnly;

                            // Delete the directory recursively regardless of what files it contains; no Recycle Bin.
                            sub_sub_dir.Delete(true);
                        }
                    }
                    catch
                    {
                        // It's not the end of the world if we don't delete everything.
                        ret_val = false;
                    }
                }
            }

            // True only when every file and folder apart from the running executable was removed.
            return ret_val;
        }

        /// <summary>
        /// Delete ourself since the temp directory has been cleaned out.
        /// 
        /// If we are rebooting, this will mark our .EXE and our temp folder to be deleted on next boot.
        /// 
        /// If not rebooting, we spawn a "cmd.exe" process that waits for us to die; then we delete our .EXE.
        /// If we're running from the temp folder, we also remove that folder.
        /// </summary>
        /// <param name="is_rebooting">Are we rebooting as part of this operation.</param>
        static private void DeleteSelf(bool is_rebooting)
        {
            // Any failure while scheduling is swallowed, and the files simply remain.
            try
            {
                if (is_rebooting)
                {
                    String exe_path = Application.ExecutablePath;
                    String directory = GetExeDir();

                    if (!string.IsNullOrEmpty(exe_path) && !string.IsNullOrEmpty(directory))
                    {
                        // Leave all the files there and delete them on the next boot.

                        MoveFileEx(exe_path, null, MoveFileExFlags.DelayUntilReboot);
                        // The executable is registered before its folder because pending boot-time
                        // operations run in order, and the folder can only go once it is empty.
                        MoveFileEx(directory, null, MoveFileExFlags.DelayUntilReboot);
                    }
                }
                else
                {
                    // Get the command shell.
                    String shell_path = Environment.GetEnvironmentVariable("ComSpec");

                    // Set up the arguments to the command shell.  The ping command
                    // is used to pause for two seconds so that we can exit before
                    // we attempt to delete ourself.  Ping localhost so there
                    // is no DNS issue.  Add the command to delete ourself using the
                    // del command.
                    String delete_self_args = "/c ping 127.0.0.1 -n 3 & del \"" +
                        Application.ExecutablePath + "\"";

                    // If we are running from the temp folder, delete that folder too.
                    if (IsRunningFromTempFolder())
                    {
                        // rmdir without /s only removes an empty folder, so this relies on the
                        // cleanup pass and the del before it. The shell runs from the temp
                        // directory so that its own current directory is not the folder being
                        // removed.
                        String temp_folder = GetExeDir();

                        // Next command is to delete the temp folder as well.
                        delete_self_args += " & rmdir \"" + temp_folder + "\"";
                    }

                    // Create the object that we'll use to pass the information
                    // to the Windows API.
                    ProcessStartInfo process_info = new ProcessStartInfo(shell_path);

                    // Pass the arguments with the del command to the child process.
                    process_info.Arguments = delete_self_args;

                    // Set the working directory to the temp directory.
                    process_info.WorkingDirectory = GetTempDir();

                    // Create the process with the hidden window style.
                    process_info.WindowStyle = ProcessWindowStyle.Hidden;

                    // Start the child process. No need for the object since we
                    // don't need to communicate with the child process.
                    Process.Start(process_info);
                }
            }
            catch { }
        }

        private static Boolean Reboot()
        {
            return Rebooter.Reboot();
        }


        /// <summary>
        /// Launch the GUI process.
        /// 
        /// When relaunched, wait for the GUI to exit and reboot and/or clean up
        /// depending on its exit code.
        /// </summary>
        /// <returns>The process Id of the child process (SymDiagUi), or 0.</returns>
        static private Int32 LaunchGui()
        {

            try
            {
                // The interface build must sit beside the launcher. Verification runs before any
                // start, so a failed check means nothing is launched.
                String exe_path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), NetVersion.RunExe());

                // Make sure the program has a valid signature. This helps protect users from
                // downloading a tampered copy of our program.
                DllVerify.Verify(exe_path);

                // ProcessStartInfo helps pass the data we need to the system to launch the program.
                ProcessStartInfo info = new ProcessStartInfo(exe_path);
                // Pass our command line on and keep the current directory.
                info.Arguments = Environment.CommandLine;
                // Environment.CommandLine still includes the launcher's own path, so the interface
                // receives it ahead of the original arguments. The working directory is kept so
                // relative paths in those arguments resolve the same way.
                info.WorkingDirectory = Directory.GetCurrentDirectory();

                // Start the GUI process.
                Process process = Process.Start(info);

                // Check how we should behave depending on whether we were run in interactive mode.
                try
                {
                    // In relaunch mode the launcher blocks until the interface exits and returns
                    // 0. Otherwise it returns the interface's process id once its window is ready
                    // and leaves its files in place.
                    if (_IsRelaunch)
                    {
                        // If not in interactive mode, wait for the child process to exit.
                        process.WaitForExit();

                        // Check the exit code of the process and perform action as needed.
                        switch (process.ExitCode)
                        {
                            case RC_REBOOT_IN_PROGRESS:
                                Reboot();
                                break;
                            // Cleanup(true) runs before Reboot so the boot-time deletions are
                            // registered before the restart begins.
                            case RC_REBOOT_AND_CLEANUP:
                                // Mark our files for deletion on the next boot, then restart.
                                Cleanup(true);
                                Reboot();
                                break;
                            // Every other exit code, failures included, cleans up without
                            // restarting.
                            default:
                                Cleanup(false);
                                break;
                        }
                    }
                    else
                    {
                        // If in interactive mode, wait for the child process to open. No need to clean anything up yet.
                        process.WaitForInputIdle();
                        return process.Id;
                    }
                }
                catch (Exception err)
                {
                    // Also reached when WaitForInputIdle fails, for instance when the interface
                    // has no message loop or has already exited. Execution then returns 0 with no
                    // cleanup.
                    MessageBox.Show("Error waiting for " + AppName + ":\n" + err.Message);
                }
            }
            catch (DllVerifyException)
            {
                MessageBox.Show("Unable to launch " + AppName + ":\nCould not verify the application's authenticity. Your list of trusted certificate authorities may be out of date." +
                    Environment.NewLine + "See http://support.example/docs/article for a possible resolution.");
            }
            catch (Exception err)
            {
                MessageBox.Show("Unable to launch " + AppName + ":\n" + err.Message);
            }


            // Every error path returns 0, so the exit code is a process id only on an interactive
            // launch.
            return 0;
        }
    }
}
