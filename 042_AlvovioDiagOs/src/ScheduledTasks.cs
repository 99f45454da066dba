namespace Alvovio.Diag.Os {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.WinApi.TaskScheduler1;
    using Alvovio.Diag.Framework.WinApi.TaskScheduler2;
    using SDT = Alvovio.Diag.Tables;

    /// <summary>
    /// The Task Scheduler's folders from the root: Task Scheduler 2.0 ("Schedule.Service", read by
    /// name through IDispatch), else the one flat folder of Task Scheduler 1.0.
    /// </summary>
    public class ScheduledTasks
    {
        public Folder m_root { get; private set; }

        public ScheduledTasks()
        {
            Type v2 = Type.GetTypeFromProgID("Schedule.Service");
            if (v2 != null)
            {
                dynamic service = Activator.CreateInstance(v2);
                service.Connect();
                m_root = new Folder(service.GetFolder("\\"), "");
            }
            else
            {
                m_root = new Folder((ITaskScheduler) Activator.CreateInstance(Type.GetTypeFromCLSID(TaskScheduler.CLSID)));
            }
        }

        /// <summary>Adds the field with the value read, unless reading it fails or gives nothing.</summary>
        internal static void Add(SqlInst sql, Field field, Func<object> read)
        {
            object value;
            try { value = read(); } catch { return; }
            if (value is string) sql.AddField(field, (string) value);
            else if (value is DateTime) sql.AddField(field, (DateTime) value);
            else if (value is bool) sql.AddField(field, (bool) value);
            else if (value != null) sql.AddField(field, Convert.ToInt32(value));
        }

        /// <summary>The first value of the reads that succeeds (a trigger has only its type's properties).</summary>
        internal static Func<object> First(params Func<object>[] reads)
        {
            return () =>
            {
                foreach (Func<object> read in reads)
                {
                    try { return read(); } catch { }
                }
                return null;
            };
        }
    }

    public class Folder
    {
        private const int TASK_ENUM_HIDDEN = 1;
        private readonly dynamic m_folder;
        private readonly ITaskScheduler m_v1;

        internal Folder(object folder, string parent)
        {
            m_folder = folder;
            m_path = m_folder.Path;
            m_parent = parent;
        }

        internal Folder(ITaskScheduler v1)
        {
            m_v1 = v1;
            m_path = "\\";
            m_parent = "";
        }

        public string m_path { get; private set; }
        public string m_parent { get; private set; }

        internal void Store(Db db)
        {
            Sql<SDT.ScheduledTaskFolders> s = new Sql<SDT.ScheduledTaskFolders>(db);
            s.AddField(SDT.ScheduledTaskFolders.Path_LTH, m_path);
            s.AddField(SDT.ScheduledTaskFolders.ParentFolder_LTH, m_parent);
            s.Insert(DbException.Throw.Yes);
        }

        public List<Task> GetTasks()
        {
            List<Task> list = new List<Task>();
            if (m_v1 == null)
            {
                foreach (object task in m_folder.GetTasks(TASK_ENUM_HIDDEN))
                {
                    list.Add(new Task(task, m_path));
                }
                return list;
            }
            IEnumWorkItems items = m_v1.Enum();
            IntPtr names;
            uint fetched;
            Guid iid = typeof(ITask).GUID;
            while (items.Next(1, out names, out fetched) == 0 && fetched == 1)
            {
                IntPtr name = Marshal.ReadIntPtr(names);
                string job = Marshal.PtrToStringUni(name);
                Marshal.FreeCoTaskMem(name);
                Marshal.FreeCoTaskMem(names);
                list.Add(new Task("\\" + job, (ITask) m_v1.Activate(job, ref iid)));
            }
            return list;
        }

        public List<Folder> GetSubfolders()
        {
            if (m_v1 != null)
            {
                return null;
            }
            List<Folder> list = new List<Folder>();
            foreach (object folder in m_folder.GetFolders(0))
            {
                list.Add(new Folder(folder, m_path));
            }
            return list;
        }
    }

    public class Task
    {
        private readonly dynamic m_task;
        private readonly ITask m_v1;

        internal Task(object task, string parent)
        {
            m_task = task;
            m_path = m_task.Path;
            m_parent = parent;
        }

        internal Task(string path, ITask v1)
        {
            m_v1 = v1;
            m_path = path;
            m_parent = "\\";
        }

        public string m_path { get; private set; }
        public string m_parent { get; private set; }

        /// <summary>
        /// Stores the task, then its triggers and actions. Each property is read on its own, so one
        /// that fails is left empty and the rest are still stored.
        /// </summary>
        internal void Store(Db db)
        {
            Sql<SDT.ScheduledTasks> s = new Sql<SDT.ScheduledTasks>(db);
            s.AddField(SDT.ScheduledTasks.Path_LTH, m_path);
            s.AddField(SDT.ScheduledTasks.ParentFolder_LTH, m_parent);
            List<Action> actions = new List<Action>();
            if (m_v1 != null)
            {
                actions.Add(new Action(m_path, m_v1));
            }
            else
            {
                dynamic t = m_task;
                ScheduledTasks.Add(s, SDT.ScheduledTasks.Status_LTHD, () => t.State);
                ScheduledTasks.Add(s, SDT.ScheduledTasks.LastRunTime_LTH, () => t.LastRunTime);
                ScheduledTasks.Add(s, SDT.ScheduledTasks.NextRunTime_LTH, () => t.NextRunTime);
                ScheduledTasks.Add(s, SDT.ScheduledTasks.LastTaskResult_LTH, () => t.LastTaskResult);
                ScheduledTasks.Add(s, SDT.ScheduledTasks.NumberOfMissedRuns_LTH, () => t.NumberOfMissedRuns);
                dynamic d = null;
                try { d = t.Definition; } catch { }
                if (d != null)
                {
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.Description_LTH, () => d.RegistrationInfo.Description);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.Author_LTH, () => d.RegistrationInfo.Author);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.Version_LTH, () => d.RegistrationInfo.Version);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.CreationDate_LTH, () => DateTime.Parse(d.RegistrationInfo.Date));
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.Documentation_LTH, () => d.RegistrationInfo.Documentation);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.URI_LTH, () => d.RegistrationInfo.URI);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.Source_LTH, () => d.RegistrationInfo.Source);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.Compatibility_LTHD, () => d.Settings.Compatibility);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.MultipleInstancePolicy_LTHD, () => d.Settings.MultipleInstances);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.Priority_LTHD, () => d.Settings.Priority);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.RestartInterval_LTH, () => d.Settings.RestartInterval);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.RestartCount_LTH, () => d.Settings.RestartCount);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.ExecutionTimeLimit_LTH, () => d.Settings.ExecutionTimeLimit);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.DeleteExpiredTaskAfter_LTH, () => d.Settings.DeleteExpiredTaskAfter);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.IdleDuration_LTH, () => d.Settings.IdleSettings.IdleDuration);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.IdleDeadline_LTH, () => d.Settings.IdleSettings.WaitTimeout);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.LogonType_LTHD, () => d.Principal.LogonType);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.RunLevel_LTHD, () => d.Principal.RunLevel);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.PrincipalId_LTH, () => d.Principal.Id);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.PrincipalName_LTH, () => d.Principal.DisplayName);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.UserId_LTH, () => d.Principal.UserId);
                    ScheduledTasks.Add(s, SDT.ScheduledTasks.GroupId_LTH, () => d.Principal.GroupId);
                    try
                    {
                        foreach (object trigger in d.Triggers)
                        {
                            StoreTrigger(db, trigger);
                        }
                    }
                    catch { }
                    try
                    {
                        foreach (object action in d.Actions)
                        {
                            actions.Add(new Action(m_path, (IAction) action));
                        }
                    }
                    catch { }
                }
            }
            s.Insert(DbException.Throw.Yes);
            foreach (Action a in actions)
            {
                a.Store(db);
            }
        }

        private void StoreTrigger(Db db, dynamic g)
        {
            Sql<SDT.ScheduledTaskTriggers> s = new Sql<SDT.ScheduledTaskTriggers>(db);
            s.AddField(SDT.ScheduledTaskTriggers.TaskPath_LTH, m_path);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.TriggerId_LTH, () => g.Id);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.TriggerType_LTHD, () => g.Type);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.ExecutionTimeLimit_LTH, () => g.ExecutionTimeLimit);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.StartBoundary_LTH, () => DateTime.Parse(g.StartBoundary));
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.EndBoundary_LTH, () => DateTime.Parse(g.EndBoundary));
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.Enabled_LTH, () => g.Enabled);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.RepetitionInterval_LTH, () => g.Repetition.Interval);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.RepetitionDuration_LTH, () => g.Repetition.Duration);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.StopAtDurationEnd_LTH, () => g.Repetition.StopAtDurationEnd);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.Delay_LTH, ScheduledTasks.First(() => g.Delay, () => g.RandomDelay));
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.UserId_LTH, () => g.UserId);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.Interval_LTH, ScheduledTasks.First(() => g.DaysInterval, () => g.WeeksInterval));
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.WhichDays_LTH, ScheduledTasks.First(() => g.DaysOfWeek, () => g.DaysOfMonth));
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.WhichWeeks_LTH, () => g.WeeksOfMonth);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.WhichMonths_LTH, () => g.MonthsOfYear);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.RunOnLastOfMonth_LTH, ScheduledTasks.First(() => g.RunOnLastDayOfMonth, () => g.RunOnLastWeekOfMonth));
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.StateChange_LTH, () => g.StateChange);
            ScheduledTasks.Add(s, SDT.ScheduledTaskTriggers.Subscription_LTH, () => g.Subscription);
            s.Insert(DbException.Throw.Yes);
        }
    }
}
