namespace Alvovio.Diag.Os
{
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.NativeApi.Cmd;
    using Alvovio.Diag.Tables;
    using Alvovio.Help;
    using Alvovio.Help.DC;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Collects widows folders
    /// </summary>
    /// <remarks>Table Rows Used</remarks>
	public class WinFolders : MultiThreadCollector
	{
        /// <summary>
        /// CSIDL for All Users/Program Files/Common Files
        /// </summary>
        public const string CSIDL_PROGRAM_FILES_COMMON = "CommonProgramFiles";
        /// <summary>
        /// CSIDL for Program Files folder
        /// </summary>
        public const string CSIDL_PROGRAM_FILES = "ProgramFiles";
        /// <summary>
        /// CSIDL for Program Files (x86) folder
        /// </summary>
        public const string CSIDL_PROGRAM_FILESX86 = "ProgramFilesX86";
        /// <summary>
        /// CSIDL for Common Application Data folder
        /// </summary>
        public const string CSIDL_COMMON_APPDATA = "CommonApplicationData";

        /// <summary>
        /// Null means not yet collected; after pre-collect it is never null, though it may be
        /// empty.
        /// </summary>
        private List<GetWinFolders.WinFolderInfo> list = null;

        /// <summary>
        /// Process the data in PreCollect
        /// </summary>
        /// <returns>A status indicating the outcome of the execution.</returns>
        public override SdCmdTbl.Status Run()
        {
            OsVar osVar = new OsVar();
            osVar.VarType = OsVarTbl.VarType.SPECIAL_FOLDER;
            osVar.SystemView = SystemView.Local;

            Sql.TransactionBegin(Db);

            // Runs inside the transaction so folder rows and the environment view are committed
            // together.
            this.PreCollect();
            foreach (var e in this.list)
            {
                // A single OsVar is reused for every row and only name and value change, so every
                // row shares the special-folder type and local view.
                osVar.Name = e.Name;
                osVar.Value = e.Path;
                osVar.Write(Db);
            }
            
            // Collect to the OsDosEnvironment table 
            OsDosEnvironment.WriteView(this.Db, new ObjectName(this));
            
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.OK;
        }

        /// <summary>
        /// Get windows folders from NativeApi
        /// </summary>
		public override void OnPreCollect()
		{
            if (list == null)
            {
                Exception exception = null;
                try
                {
                    // The native folder query waits up to 30000 ms (30 s).
                    new GetWinFolders().Run<List<GetWinFolders.WinFolderInfo>>(out this.list, 30000);//30s
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                // A failed or timed-out query leaves an empty list so Run can still iterate over
                // it.
                if (this.list == null)
                    this.list = new List<GetWinFolders.WinFolderInfo>();
                // An empty result with no exception logs a trace error; an exception is reported
                // to the database instead.
                if (exception == null && this.list.Count == 0)
                    this.SdCmdLog = new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.TraceError, "PreCollect error: No win folders");
                else if (exception != null)
                    exception.ReportToDb(this.Db, "PreCollect Exception: ");
            }
        }
	}
}
