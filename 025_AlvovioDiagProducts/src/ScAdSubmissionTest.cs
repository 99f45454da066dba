/*
 * Writes a text report of task names, their current status and their account to a temporary file,
 * then marks the file for collection. Run opens the file through a SqlScriptCollector kept in a
 * field and writes a header line. It then calls CheckTask once per directory view. CheckTask reads
 * the rows of that view and asks a TaskConnector for each task's state; the TaskConnector wraps a
 * COM object created from a class ID. The file must be open before CheckTask runs and closed
 * before CollectFile marks it. The connector is released in Run's finally block whatever the
 * outcome.
 */
using System;
using System.Data;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    [Serializable]
    public class ScTaskStatusScan : Collector
    {
        /// <summary>
        /// Set in Run and read by CheckTask for both its database handle and its output file, so
        /// CheckTask only works after Run has assigned and opened it.
        /// </summary>
        private SqlScriptCollector scriptCollector;
        private const string fileName = "Task_Status.txt";
        public override string ProgressOperation
        {
            get { return "ScTaskStatusScan_LT"; }
        }

        /// <summary>
        /// Runs this collector.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            TaskConnector taskConnector = null;
            try
            {
                // Validate DB connection.
                CommonDb commonDb = EVUtils.GetSqlDb(Db);
                if (commonDb == null) return SdCmdTbl.Status.Error;
                this.scriptCollector = new SqlScriptCollector(commonDb, Db);
                string fullPath = Path.Combine(App.Current.PrivateTempDir, fileName);

                if (!this.scriptCollector.OpenFile(fullPath))
                {
                    return SdCmdTbl.Status.Error;
                }
                // Column header. Rows below use fixed runs of spaces rather than padded widths, so
                // entries line up only loosely with these headings.
                scriptCollector.AppendToFile("Task Name                                   Status       Account");
                // Written as the account for any task whose UN column is empty, so every row shows
                // an account.
                string VSA = EVUtils.GetAdminServiceUser(Db);
                taskConnector = new TaskConnector();
                if (taskConnector == null)
                {
                    scriptCollector.AppendToFile("Unable to collect task information");
                }
                else
                {
                    // Each view is queried for the same three columns. A view that fails is logged
                    // inside CheckTask, and the remaining views still run.
                    CheckTask("EnterpriseVaultDirectory.dbo.view_Task_Exchange", VSA, taskConnector);
                    CheckTask("EnterpriseVaultDirectory.dbo.PSTCollectorTaskView", VSA, taskConnector);
                    CheckTask("EnterpriseVaultDirectory.dbo.PSTMigratorTaskView", VSA, taskConnector);
                    CheckTask("EnterpriseVaultDirectory.dbo.PSTLocatorTaskView", VSA, taskConnector);
                    CheckTask("EnterpriseVaultDirectory.dbo.SharePointTaskView", VSA, taskConnector);
                    CheckTask("EnterpriseVaultDirectory.dbo.NotesJournalingTaskView", VSA, taskConnector);
                    CheckTask("EnterpriseVaultDirectory.dbo.ExchangePolicySyncTaskView", VSA, taskConnector);
                    CheckTask("EnterpriseVaultDirectory.dbo.FileSystemArchivingTaskView", VSA, taskConnector);
                }

                // Close the file.
                this.scriptCollector.CloseFile();

                // Mark the file to be zipped up.
                this.scriptCollector.CollectFile(fullPath, null, "EVTextFiles");


                return SdCmdTbl.Status.Ok;
            }
            catch (Exception ex)
            {
                // Mark command as corrupted in command log.
                (new CmdLogEntry(Source, SdCmdLogTbl.EntryType.ExpectedOther, ex.Message)).Write(Db);
                // Any exception from the database or file steps ends the run as Corrupt after its
                // message is logged. The finally block below still releases the COM wrapper.
                return SdCmdTbl.Status.Corrupt;
            }
            finally
            {
                // Reached on success, on early Error returns and after exceptions alike.
                if (taskConnector != null)
                    taskConnector.Dispose();
            }
        }

        /// <summary>
        /// Queries one directory view for TaskEntryId, Name and UN and appends one line per row:
        /// name, status, then account. The view name is placed straight into the SQL text, so
        /// callers pass literal view names. An empty result writes nothing. Any exception is
        /// written to the command log and swallowed, so Run carries on with the next view.
        /// </summary>
        private void CheckTask(string TableName, string VSA, TaskConnector taskConnector)
        {
            try
            {
                string sqlQry = String.Format("select TaskEntryId, Name, UN from {0}", TableName);

                DataTable dt = Sql.ExecuteRows(scriptCollector.SQLDB, sqlQry);
                if (dt != null && dt.Rows.Count > 0)
                {
                    string taskState;
                    foreach (DataRow row in dt.Rows)
                    {
                        taskState = taskConnector.GetTaskStatus(row["TaskEntryId"].ToString());
                        // An empty or DBNull UN takes this branch, because DBNull.ToString returns
                        // an empty string. Either way the admin service user is shown instead.
                        if (String.IsNullOrEmpty(row["UN"].ToString()))
                        {
                            scriptCollector.AppendToFile(String.Format("{0}        {1}     {2}", row["Name"].ToString(), taskState, VSA));
                        }
                        else
                        {
                            scriptCollector.AppendToFile(String.Format("{0}        {1}     {2}", row["Name"].ToString(), taskState, row["UN"].ToString()));
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                (new CmdLogEntry(Source, SdCmdLogTbl.EntryType.ExpectedOther, ex.Message)).Write(Db);
            }

        }
    }
    /// <summary>
    /// Holds one COM object created by class ID and cast to ITaskConnector; the field is null if
    /// the cast fails. Dispose releases the object once and clears the field, so a second Dispose
    /// does nothing.
    /// </summary>
    sealed class TaskConnector:
        IDisposable

    {
        private ITaskConnector itc;
        #region Constructor
        public TaskConnector()
        {
            itc = Activator.CreateInstance(Type.GetTypeFromCLSID(
                new Guid("7DB927A8-A2F9-4B72-B10B-359353D3A39F"))) as ITaskConnector;
        }
        #endregion


        #region Internal Methods

        /// <summary>
        /// Returns the enum name for recognised task states, a fixed message when the task
        /// controller is not running, and an empty string for any other value or on exception. The
        /// state is taken from GetTaskState's return value; the ref argument is passed in but not
        /// read afterwards.
        /// </summary>
        internal string GetTaskStatus(string TaskEntryID)
        {
            try
            {
                string result;
                EVTaskState taskState = EVTaskState.Stopped;
                EVTaskState retstate = EVTaskState.Stopped;
                retstate = itc.GetTaskState(TaskEntryID, ref taskState);
                
                switch (retstate)
                {
                    case EVTaskState.Stopped:
                    case EVTaskState.Running:
                    case EVTaskState.Paused:
                    case EVTaskState.Disabled:
                    case EVTaskState.Loading:
                    case EVTaskState.Stopping:
                    case EVTaskState.Failed:
                    case EVTaskState.Refreshing:
                    case EVTaskState.Error:
                    case EVTaskState.Completed:
                    case EVTaskState.CompletedWithErrors:
                    case EVTaskState.Queued:
                    case EVTaskState.NotInSchedule:
                       // For example, a Running state yields the text "Running", which is written
                       // straight into the report line.
                       result = Enum.GetName(typeof(EVTaskState), retstate);
                        break;
                    case EVTaskState.TaskControllerNotRunning:
                        result= "Task Controller not running.  Unable to obtain Task status";
                        break;
                        default: 
                        result="";
                        break;
                }


                return result;
         
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName("ScTaskStatus"), SdCmdLogTbl.EntryType.ExpectedOther, ex.Message);
                return "";
            }
        }
        #endregion
        #region IDisposable contracts
        public void Dispose()
        {
            if (itc != null)
            {
                // Drops the runtime callable wrapper's reference to the COM object. Setting the
                // field to null next keeps a repeat Dispose from releasing it again.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(itc);
                itc = null;
            }
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
