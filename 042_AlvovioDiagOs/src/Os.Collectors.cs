/*
 * Collects operating-system diagnostics into the database: scheduled-task actions, IPv4 TCP and
 * UDP endpoint tables, and a process list driven by script items. Action holds one scheduled-task
 * action. It is built from a task-scheduler v1 ITask, a v2 IAction, or a row read back from
 * ScheduledTaskActions, and it inserts itself into that table. DcScheduledTasks walks the folder
 * tree from the ScheduledTasks root and stores folders and tasks inside one transaction, then
 * writes the views. NetConnections writes one NetworkRow per TCP or UDP table row, then a grid
 * view that joins process names. ScProcesses passes its Processes list to ScProcessAll.
 */
namespace Alvovio.Diag.Os {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.DirectoryServices.ActiveDirectory;
    using System.Management;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Windows;
    using System.Windows.Markup;
    using Alvovio.Diag;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Win;
    using Alvovio.Diag.Framework.WinApi;
    using Alvovio.Diag.Framework.WinApi.TaskScheduler1;
    using Alvovio.Diag.Framework.WinApi.TaskScheduler2;
    using Alvovio.Diag.Tables;
    using SdOs = Alvovio.Diag.Framework.Win.SdOs;
    using Alvovio.Help;
    public class Action : SdCom
    {
        /// <summary>
        /// Builds an Exec action from a v1 task. Each COM property read is wrapped on its own, so a
        /// failing getter leaves an empty string instead of aborting the whole action. The action
        /// id is not read here, so it stays null.
        /// </summary>
        internal Action(string task_path, ITask task)
        {
            m_task_path = task_path;
            m_action_type = TaskActionType.Exec;
            try { m_target = task.ApplicationName; } catch { m_target = ""; }
            try { m_arguments = task.Parameters; } catch { m_arguments = ""; }
            try { m_working_directory = task.WorkingDirectory; } catch { m_working_directory = ""; }
        }
        /// <summary>
        /// Builds an action from a v2 IAction. Each property is read in its own try, so one failing
        /// getter does not lose the others. Fields that do not belong to the action's type stay
        /// null.
        /// </summary>
        internal Action(string task_path, IAction action)
        {
            m_task_path = task_path;
            try { m_action_id = action.Id; } catch { m_action_id = ""; }
            // If Type cannot be read, -1 is used. It matches no case below, so only the task path
            // and id are kept.
            try { m_action_type = action.Type; } catch { m_action_type = (TaskActionType) (-1); }

            try
            {
                // Each case casts to the interface for its type. A failed cast is swallowed by the
                // outer catch and leaves the type-specific fields null.
                switch (m_action_type)
                {
                case TaskActionType.ComHandler:
                {
                    IComHandlerAction c = (IComHandlerAction) action;
                    try { m_target = c.ClassId; } catch { }
                    try { m_arguments = c.Data; } catch { }
                    break;
                }
                case TaskActionType.Exec:
                {
                    IExecAction e = (IExecAction) action;
                    try { m_target = e.Path; } catch { }
                    try { m_arguments = e.Arguments; } catch { }
                    try { m_working_directory = e.WorkingDirectory; } catch { }
                    break;
                }
                case TaskActionType.SendEmail:
                {
                    IEmailAction e = (IEmailAction) action;
                    try { m_server = e.Server; } catch { }
                    try { m_subject = e.Subject; } catch { }
                    // m_to is an alias of m_target, so an email recipient is stored in the Target
                    // column.
                    try { m_to = e.To; } catch { }
                    try { m_cc = e.Cc; } catch { }
                    try { m_bcc = e.Bcc; } catch { }
                    try { m_reply_to = e.ReplyTo; } catch { }
                    try { m_from = e.From; } catch { }
                    // Header pairs are flattened into newline-separated "Name: Value" text,
                    // because the table stores them as one string.
                    try { m_mime_headers = ConvertMap(e.HeaderFields); } catch { }
                    try { m_message = e.Body; } catch { }
                    break;
                }
                case TaskActionType.ShowMessage:
                {
                    IShowMessageAction s = (IShowMessageAction) action;
                    try { m_title = s.Title; } catch { }
                    try { m_message = s.MessageBody; } catch { }
                    break;
                }
                }
            }
            catch { }
        }

        /// <summary>
        /// The order of these fields is the column order of the query result. The DataRow
        /// constructor reads the row by position 0 to 14, so the two must stay in step.
        /// </summary>
        static Field[] columns = new Field[]
        {
            ScheduledTaskActions.TaskPath_LTH,
            ScheduledTaskActions.ActionId_LTH,
            ScheduledTaskActions.ActionType_LTHD,
            ScheduledTaskActions.Target_LTH,
            ScheduledTaskActions.Arguments_LTH,
            ScheduledTaskActions.WorkingDirectory_LTH,
            ScheduledTaskActions.Title_LTH,
            ScheduledTaskActions.Message_LTH,
            ScheduledTaskActions.Server_LTH,
            ScheduledTaskActions.Cc_LTH,
            ScheduledTaskActions.Bcc_LTH,
            ScheduledTaskActions.ReplyTo_LTH,
            ScheduledTaskActions.From_LTH,
            ScheduledTaskActions.MimeHeaders_LTH,
            ScheduledTaskActions.ExecFileUID_LTH
        };
        /// <summary>
        /// Rebuilds an action from a row produced by LookupChildrenOf, reading each column by index
        /// in the order of columns.
        /// </summary>
        private Action(DataRow row)
        {
            m_task_path = row[0].ToString();
            m_action_id = row[1].ToString();
            TaskActionType action_type;
            // Store writes the type with ToString, so a stored "Exec" parses back to
            // TaskActionType.Exec. Text that does not parse becomes 0.
            m_action_type = Enum.TryParse(row[2].ToString(), out action_type) ? action_type : (TaskActionType) 0;
            m_target = row[3].ToString();
            m_arguments = row[4].ToString();
            m_working_directory = row[5].ToString();
            m_title = row[6].ToString();
            m_message = row[7].ToString();
            m_server = row[8].ToString();
            m_cc = row[9].ToString();
            m_bcc = row[10].ToString();
            m_reply_to = row[11].ToString();
            m_from = row[12].ToString();
            m_mime_headers = row[13].ToString();
            // A null or unconvertible uid becomes 0.
            m_exec_file_uid = SdConvert.ChangeType<long>(row[14], 0L);
        }

        public string m_task_path { get; private set; }
            // path to owning task
        public string m_action_id { get; private set; }
        public TaskActionType m_action_type { get; private set; }

        /// <summary>
        /// Target of the action. Generic for all action types.
        /// For ComHandler actions this is the CLSID.
        /// For Exec action this is the path to the executable.
        /// For SendEmail actions this is who's getting the email.
        /// </summary>
        public string m_target { get; private set; }
        /// <summary>
        /// Alias over m_target, used by the email case so the recipient and the target share one
        /// slot.
        /// </summary>
        public string m_to { get { return m_target; } set { m_target = value; } }

        public string m_arguments { get; private set; }
        public string m_working_directory { get; private set; }
        /// <summary>
        /// Title of ShowMessage and Subject for Email action type.
        /// </summary>
        public string m_title { get; private set; }
        /// <summary>
        /// Alias over m_title, so an email subject lands in the Title column.
        /// </summary>
        public string m_subject { get { return m_title; } set { m_title = value; } }

        public string m_message { get; private set; }
        public string m_server { get; private set; }
        public string m_cc { get; private set; }
        public string m_bcc { get; private set; }
        public string m_reply_to { get; private set; }
        public string m_from { get; private set; }

        public string m_mime_headers { get; private set; }
        /// <summary>
        /// Stays 0 unless file information was collected for an Exec target or read back from the
        /// table.
        /// </summary>
        public long m_exec_file_uid { get; private set; }

        /// <summary>
        /// Inserts one ScheduledTaskActions row. For Exec actions it first tries to link the
        /// executable's file record. Insert errors are thrown to the caller.
        /// </summary>
        internal void Store(Db db)
        {
            Sql<ScheduledTaskActions> s = new Sql<ScheduledTaskActions>(db);

            if (m_action_type == TaskActionType.Exec)
            {
                try
                {
                    // When the target is empty, no file lookup is made, but the uid field is still
                    // added with its current value.
                    if (!String.IsNullOrEmpty(m_target))
                    {
                        // The target is passed through SdOs.ExpandNativeEnvironmentVariables and
                        // Path.UnquoteSpaces before the lookup.
                        string path = Path.UnquoteSpaces(SdOs.ExpandNativeEnvironmentVariables(m_target));

                        try
                        {
                            // The uid returned by FileInfoCollector links this action to the
                            // collected file record. Any failure here resets it to 0.
                            m_exec_file_uid = FileInfoCollector.CollectFileInfo(db, path, SystemView.Orig);
                        }
                        catch { m_exec_file_uid = 0L; }
                    }

                    // The ExecFileUID column is set only for Exec actions, so other types leave it
                    // to the table default.
                    s.AddField(ScheduledTaskActions.ExecFileUID_LTH, m_exec_file_uid);
                }
                catch (Exception) { }
            }

            s.AddField(ScheduledTaskActions.TaskPath_LTH, m_task_path);
            s.AddField(ScheduledTaskActions.ActionId_LTH, m_action_id);
            s.AddField(ScheduledTaskActions.ActionType_LTHD, m_action_type.ToString());
            s.AddField(ScheduledTaskActions.Target_LTH, this.m_target);
            s.AddField(ScheduledTaskActions.Arguments_LTH, this.m_arguments);
            s.AddField(ScheduledTaskActions.WorkingDirectory_LTH, this.m_working_directory);
            s.AddField(ScheduledTaskActions.Title_LTH, this.m_title);
            s.AddField(ScheduledTaskActions.Message_LTH, this.m_message);
            s.AddField(ScheduledTaskActions.Server_LTH, this.m_server);
            s.AddField(ScheduledTaskActions.Cc_LTH, this.m_cc);
            s.AddField(ScheduledTaskActions.Bcc_LTH, this.m_bcc);
            s.AddField(ScheduledTaskActions.ReplyTo_LTH, this.m_reply_to);
            s.AddField(ScheduledTaskActions.From_LTH, this.m_from);
            s.AddField(ScheduledTaskActions.MimeHeaders_LTH, this.m_mime_headers);
            s.Insert(DbException.Throw.Yes);
        }

        /// <summary>
        /// Returns every stored action for one task path, in query order. A DbException yields
        /// whatever rows were added so far, usually none. Other exceptions propagate.
        /// </summary>
        internal static List<Action> LookupChildrenOf(Db db, string task_path)
        {
            List<Action> list = new List<Action>();
            try
            {
                Sql<ScheduledTaskActions> s = new Sql<ScheduledTaskActions>(db);
                s.Where.And(ScheduledTaskActions.TaskPath_LTH, SqlWhere.Operator.EqualTo, task_path);
                s.AddFields(columns);
                DataTable table = s.ExecuteRows();
                foreach (DataRow row in table.Rows)
                {
                    list.Add(new Action(row));
                }
            }
            catch (DbException) { }
            return list;
        }

        /// <summary>
        /// Joins the pairs with a leading newline each, then drops the first character. For
        /// example, (A,1),(B,2) gives "\nA: 1\nB: 2", which becomes "A: 1\nB: 2". An empty map
        /// gives "".
        /// </summary>
        private string ConvertMap(ITaskNamedValueCollection map)
        {
            string csv = "";
            foreach (ITaskNamedValuePair pair in map)
            {
                csv = csv + "\n" + pair.Name + ": " + pair.Value;
            }
            return csv.Substring(csv.Length > 0 ? 1 : 0);
        }
    }
    public class DcScheduledTasks : Collector
    {
        /// <summary>
        /// Depth-first walk. A folder is stored before its tasks, and then each subfolder is
        /// handled recursively. Null folders and null lists are skipped.
        /// </summary>
        private void StoreTasks(Folder f)
        {
            if (f != null)
            {
                f.Store(Db);
                List<Task> tasks = f.GetTasks();
                if (tasks != null)
                {
                    foreach (Task t in tasks)
                    {
                        t.Store(Db);
                    }
                }
                List<Folder> folders = f.GetSubfolders();
                if (folders != null)
                {
                    foreach (Folder folder in folders)
                    {
                        StoreTasks(folder);
                    }
                }
            }
        }
        public override SdCmdTbl.Status Run()
        {
            // All folder, task and view writes share one transaction. Any exception rolls it back
            // and is rethrown, so a partial tree is not committed.
            Sql.TransactionBegin(Db);
            try {
                ScheduledTasks t = new ScheduledTasks();
                StoreTasks(t.m_root);
                WriteViews();
                Sql.TransactionEnd(Db);
                return SdCmdTbl.Status.RanOk;
            }
            catch (Exception e) { Sql.TransactionRollBack(Db); throw e; }
        }

        private void WriteViews()
        {
            // Writes the view entry for the scheduled-task data under the given localized path.
            new ScView("SdvData.SchedTasks", new ObjectName(), "Os_LT\\ScheduledTasksPendingChanges_LT\\ScheduledTasks_LT").Write(Db);
            ScheduledTaskActionView();
        }


        /// <summary>
        /// The query is built without a Db because it only describes the grid. ScGridView stores it
        /// through Write(Db). Rows are sorted by task path so that actions of one task sit
        /// together.
        /// </summary>
        private void ScheduledTaskActionView()
        {
            Sql select = new Sql(null, ScheduledTaskActions.ToString());
            select.AddFields(
                ScheduledTaskActions.TaskPath_LTH,
                ScheduledTaskActions.ActionType_LTHD,
                ScheduledTaskActions.Target_LTH,
                ScheduledTaskActions.Arguments_LTH);
            select.AddOrderBy(ScheduledTaskActions.TaskPath_LTH, SqlInst.OrderBy.Ascending);
            new ScGridView(select, new ObjectName(this), "Os_LT\\ScheduledTasksPendingChanges_LT\\ScheduledTasks_LT\\ScheduledTaskActions_LT").Write(Db);
        }
    }
    public class NetConnections : Collector
    {
        /// <summary>
        /// TCP rows, UDP rows and the view are written in one transaction. There is no catch here,
        /// so an exception propagates before TransactionEnd.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);
            GetTcp4();
            GetUdp4();
            WriteView();
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.RanOk;
        }

        private void GetTcp4()
        {
            // A null table skips the TCP phase entirely, including the progress reset.
            Network.MIB_TCPROW_OWNER_PID[] rows = Network.GetAllTcp4();
            if (rows != null)
            {
                // The progress total is the row count, and it is incremented once per row before
                // that row is written. For example, 40 rows count up from 1 to 40.
                ResetProgress(ProgressModeType.Total, (LtStringEx) "GetTCP_LT", rows.Length);

                foreach (Network.MIB_TCPROW_OWNER_PID row in rows)
                {
                    IncrementProgress();
                    WriteTcpRow(row);
                }
            }
        }

        private void WriteTcpRow(Network.MIB_TCPROW_OWNER_PID row)
        {
            NetworkRow r = new NetworkRow();
            r.Protocol = NetworkRowTbl.NetworkProtocol.Tcp;
            // The native state value is cast directly to the .NET TcpState enum.
            r.TcpState = (TcpState) row.state;

            // set local endpoint info
            IPEndPoint ip = Network.GetTcp4EndPoint(row, false);
            r.LocalAddress = ip.Address.ToString();
            r.LocalPort = ip.Port;

            // set remote endpoint info
            ip = Network.GetTcp4EndPoint(row, true);
            r.RemoteAddress = ip.Address.ToString();
            r.RemotePort = ip.Port;
            // The owning process id lets WriteView join each connection to its process name.
            r.ProcessId = row.owningPid;

            r.Write(Db);
        }

        private void GetUdp4()
        {
            Network.MIB_UDPROW_OWNER_PID[] rows = Network.GetAllUdp4();
            if (rows != null)
            {
                // Same progress scheme as TCP: the total is reset to the UDP row count.
                ResetProgress(ProgressModeType.Total, (LtStringEx) "GetUDP_LT", rows.Length);

                foreach (Network.MIB_UDPROW_OWNER_PID row in rows)
                {
                    IncrementProgress();
                    WriteUdpRow(row);
                }
            }
        }

        private void WriteUdpRow(Network.MIB_UDPROW_OWNER_PID row)
        {
            NetworkRow r = new NetworkRow();
            r.Protocol = NetworkRowTbl.NetworkProtocol.Udp;

            // UDP connections are bound locally to a given port, listening
            // for anything from anywhere, therefore remote endpoint is nonsense.
            // set local endpoint info
            IPEndPoint ip = Network.GetUdp4EndPoint(row);
            r.LocalAddress = ip.Address.ToString();
            r.LocalPort = ip.Port;
            r.ProcessId = row.owningPid;
            // Remote fields and TcpState are not set, so they keep NetworkRow's defaults.
            r.Write(Db);
        }

        /// <summary>
        /// A left outer join on process id keeps connections whose process has no ProcessTbl row;
        /// their process name is empty.
        /// </summary>
        private void WriteView()
        {
            Sql s = new Sql(Db, NetworkRowTbl.ToString());

            s.AddFields(
                NetworkRowTbl.Protocol_LTH,
                NetworkRowTbl.ProcessId_LTH,
                ProcessTbl.ProcessName_LTH,
                NetworkRowTbl.State_LTHD,
                NetworkRowTbl.LocalAddress_LTH,
                NetworkRowTbl.LocalPort_LTH,
                NetworkRowTbl.RemoteAddress_LTH,
                NetworkRowTbl.RemotePort_LTH);
            s.Join( SqlInst.JoinType.LeftOuter,
                    ProcessTbl.ProcessID_LTH,
                    NetworkRowTbl.ProcessId_LTH);

            new ScGridView(s, new ObjectName(this), "Network_LT\\Connections_LT").Write(Db);
        }
    }
    /// <summary>
    /// Script item that names one service for the process collection.
    /// </summary>
    public class ScProcess : ScriptItem
    {
        public string ServiceName { get; set; }
        public ScProcess() { }
        public ScProcess(string serviceName)
        {
            ServiceName = serviceName;
        }
    }
    /// <summary>
    /// ContentProperty makes child elements in XAML fill the Processes list.
    /// </summary>
    [ContentProperty("Processes")]
    public class ScProcesses : Collector
    {
        /// <summary>
        /// Asks the base Collector to add this collector's name to the source.
        /// </summary>
        protected override bool AddNameToSource { get { return true; } }
        public List<ScProcess> Processes { get; private set; }
        public ScProcesses() { Processes = new List<ScProcess>(); }
        /// <summary>
        /// Uses the given list directly, without copying it.
        /// </summary>
        public ScProcesses(List<ScProcess> processes) { Processes = processes; }

        /// <summary>
        /// Hands the whole Processes list to ScProcessAll, with this collector as the caller. It
        /// reports RanOk unless that command throws.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            new ScProcessAll() { ProcessList = Processes }.DirectCmd(new ObjectName(), this);
            return SdCmdTbl.Status.RanOk;
        }
    }
}
