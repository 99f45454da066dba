/*
 * Gives the framework one place to reach progress objects, the database, directories and
 * command-line settings. Every property uses App.Current when it exists. Otherwise each one falls
 * back to another source: this class's own Progress objects, UserSdb, BrileRoProperties, the
 * IUiProperties factory, or an empty string for LogCmds.
 */
using System;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework
{
    public static class ScGlobal
    {
        /// <summary>
        /// These fallback instances are created once and shared by all callers. They are used only
        /// while App.Current is null.
        /// </summary>
        private static readonly Progress
                _ProgressOverall = new Progress(),
                _ProgressSubItem = new Progress();

        public static Progress ProgressOverall
        {
            get
            {
                if(App.Current != null) return App.Current.ProgressOverall;
                return _ProgressOverall;
            }
        }

        public static Progress ProgressSubItem
        {
            get
            {
                if(App.Current != null) return App.Current.ProgressSubItem;
                return _ProgressSubItem;
            }
        }

        public static DbFile Sdb
        {
            get
            {
                if(App.Current != null) return App.Current.Sdb;
                // Without an App the database comes from UserSdb.Current.
                // ScriptFileLoader.SetSdProdScriptFile always reads that source directly.
                return UserSdb.Current.Sdb;
            }
        }

        public static string ExecutionDir
        {
            get
            {
                if(App.Current != null) return App.Current.ExecutionDir;

                return BrileRoProperties.Current.ExecutionDir;
            }
        }

        /// <summary>
        /// Without an App there is no command logging setting, so an empty string is returned.
        /// </summary>
        public static string LogCmds { get { if(App.Current != null) return App.Current.LogCmds; return string.Empty; } }

        public static Alvovio.Help.CmdLine CmdLine { get {
            if (App.Current != null) return App.Current.CmdLine;
            return BrileRoProperties.Current.CmdLine;
        } }
        
        public static string Iso{ get {
            if (App.Current != null) return App.Current.Iso;
            return SdFactory.Return<IUiProperties>().Iso;
            } }

        public static bool IsSilentMode { get {
            if (App.Current != null) return App.Current.IsSilentMode;
            return BrileRoProperties.Current.IsSilent;
        } }

        public static string PrivateTempDir { get {
            if (App.Current != null) return App.Current.PrivateTempDir;
            return BrileRoProperties.Current.PrivateTempDir.Path;
        } }
    }
}
