/*
 * Records every thread of one process as a row of ProcessThreadTbl: ID, priority, start time,
 * processor times in whole seconds, state and, for waiting threads, the wait reason. Each value is
 * read through a small getter selected by a private enum. Each getter discards exceptions and
 * returns a default (0, an empty string or a default DateTime), so one unreadable property leaves
 * a default in its column instead of losing the row. Write is the entry point and the constructor
 * does the work. WriteViewThreads separately builds the grid view that joins these rows to the
 * process table.
 */
using System;
using Alvovio.Diag.Tables;
using Process = System.Diagnostics.Process;
using System.Diagnostics;
using Alvovio.Diag.Framework;
using System.ComponentModel;



namespace Alvovio.Diag.Os
{
    class ProcessThread
    {
        /// <summary>
        /// These enums only select which property a getter reads; each getter switches on them.
        /// </summary>
        enum ProcessThreadDateTime { StartTime }
        enum ProcessThreadInt { Id, ThreadPriorityLevel, ThreadState, WaitReason }
        enum ProcessThreadLong { TotalProcessorTimeSecs, PrivilegedProcessorTimeSecs, UserProcessorTimeSecs }
        enum ProcessThreadStr { PriorityLevel, ThreadState, WaitReason }

        public static void Write(Db db, Process process, int processId, BackgroundWorker worker)
        {
            new ProcessThread(db, process, processId, worker);
        }//end Write

        internal ProcessThread(Db db, Process process, int processId, BackgroundWorker worker)
        {
            // Nothing is written for process ID 0.
            if (processId == 0) return;
            // Every exception from the loop, including any raised by CheckForCancel, is discarded.
            // Rows inserted before it stay, and the remaining threads are skipped.
            try 
            {
                foreach (System.Diagnostics.ProcessThread processThread in process.Threads)
                {
                    if (worker != null)
                        worker.CheckForCancel();
                    Sql<ProcessThreadTbl> sqlOut = new Sql<ProcessThreadTbl>(db);
                    sqlOut.AddField(ProcessThreadTbl.ProcessIDFK, processId);
                    sqlOut.AddField(ProcessThreadTbl.ThreadID_LTH, GetProcessThreadInt(ProcessThreadInt.Id, processThread));
                    sqlOut.AddField(ProcessThreadTbl.PriorityLevelI, GetProcessThreadInt(ProcessThreadInt.ThreadPriorityLevel, processThread));
                    sqlOut.AddField(ProcessThreadTbl.PriorityLevel_LTHD, GetProcessThreadStr(ProcessThreadStr.PriorityLevel, processThread));
                    sqlOut.AddField(ProcessThreadTbl.StartTime_LTH, GetProcessThreadDateTime(ProcessThreadDateTime.StartTime, processThread));
                    sqlOut.AddField(ProcessThreadTbl.TotalProcessorTimeSecs_LTH, GetProcessThreadLong(ProcessThreadLong.TotalProcessorTimeSecs, processThread));
                    sqlOut.AddField(ProcessThreadTbl.PrivilegedProcessorTimeSecs_LTH, GetProcessThreadLong(ProcessThreadLong.PrivilegedProcessorTimeSecs, processThread));
                    sqlOut.AddField(ProcessThreadTbl.UserProcessorTimeSecs_LTH, GetProcessThreadLong(ProcessThreadLong.UserProcessorTimeSecs, processThread));
                    sqlOut.AddField(ProcessThreadTbl.ThreadStateI, GetProcessThreadInt(ProcessThreadInt.ThreadState, processThread));
                    sqlOut.AddField(ProcessThreadTbl.ThreadState_LTHD, GetProcessThreadStr(ProcessThreadStr.ThreadState, processThread));
                    // ProcessThread.WaitReason throws when the thread is not waiting, and
                    // ThreadState.Wait has value 5. For other threads, the two wait-reason columns
                    // are left out of the insert.
                    if (GetProcessThreadInt(ProcessThreadInt.ThreadState, processThread) == 5) //get the WaitReason for only Wait (5) State threads
                    {
                        sqlOut.AddField(ProcessThreadTbl.WaitReasonI, GetProcessThreadInt(ProcessThreadInt.WaitReason, processThread));
                        sqlOut.AddField(ProcessThreadTbl.WaitReason_LTHD, GetProcessThreadStr(ProcessThreadStr.WaitReason, processThread));
                    }
                    sqlOut.Insert();
                }//end foreach
            }
            catch (Exception){}
        }//end ctor

        private int GetProcessThreadInt(ProcessThreadInt processThreadInt, System.Diagnostics.ProcessThread processThread)
        {
            try
            {
                switch (processThreadInt)
                {
                    case ProcessThreadInt.Id: return processThread.Id;
                    case ProcessThreadInt.ThreadPriorityLevel: return (int)processThread.PriorityLevel;
                    case ProcessThreadInt.ThreadState: return (int)processThread.ThreadState;
                    case ProcessThreadInt.WaitReason: return (int)processThread.WaitReason;
                }
            }
            catch (Exception) { }
            // Fallback for a property that throws or a selector that matches no case.
            return 0;
        }//end GetProcessThreadInt

        private string GetProcessThreadStr(ProcessThreadStr processThreadStr, System.Diagnostics.ProcessThread processThread)
        {
            try
            {
                switch (processThreadStr)
                {
                    case ProcessThreadStr.PriorityLevel: 
                        // The text columns reuse the integer getter and cast back to the library
                        // enum. A failed read therefore appears as the name of value 0, such as
                        // "Normal" for priority or "Initialized" for state, not as an empty
                        // string.
                        ThreadPriorityLevel threadPriorityLevel = (ThreadPriorityLevel)GetProcessThreadInt(ProcessThreadInt.ThreadPriorityLevel, processThread);
                        return threadPriorityLevel.ToString();
                    case ProcessThreadStr.ThreadState: 
                        System.Diagnostics.ThreadState threadState = (System.Diagnostics.ThreadState)GetProcessThreadInt(ProcessThreadInt.ThreadState, processThread);
                        return threadState.ToString();
                    case ProcessThreadStr.WaitReason:
                        ThreadWaitReason threadWaitReason = (ThreadWaitReason)GetProcessThreadInt(ProcessThreadInt.WaitReason, processThread);
                        return threadWaitReason.ToString();
                }
            }
            catch (Exception) { }
            return string.Empty;
        }//end GetProcessThreadStr

        private DateTime GetProcessThreadDateTime(ProcessThreadDateTime processThreadDateTime, System.Diagnostics.ProcessThread processThread)
        {
            try
            {
                switch (processThreadDateTime)
                {
                    case ProcessThreadDateTime.StartTime: return processThread.StartTime;
                }
            }
            catch (Exception) { }
            // Fallback is default(DateTime), equal to DateTime.MinValue, for threads whose start
            // time cannot be read.
            return new DateTime();
        }//end GetProcessThreadDateTime
        
        private long GetProcessThreadLong(ProcessThreadLong processThreadLong, System.Diagnostics.ProcessThread processThread)
        {
            try
            {
                switch (processThreadLong)
                {
                    // Convert.ToInt64 rounds fractional seconds to the nearest whole number, with
                    // ties going to even. For example, 2.5 s becomes 2, 3.5 s becomes 4, and 0.4 s
                    // becomes 0.
                    case ProcessThreadLong.TotalProcessorTimeSecs: return Convert.ToInt64(processThread.TotalProcessorTime.TotalSeconds);
                    case ProcessThreadLong.UserProcessorTimeSecs: return Convert.ToInt64(processThread.UserProcessorTime.TotalSeconds);
                    case ProcessThreadLong.PrivilegedProcessorTimeSecs: return Convert.ToInt64(processThread.PrivilegedProcessorTime.TotalSeconds);
                }
            }
            catch (Exception) { }
            return 0;
        }//end GetProcessThreadLong

        /// <summary>
        /// The query starts from the thread table, puts the process's leading columns first through
        /// the inner join on process ID, and adds the thread columns in display order. The inner
        /// join drops any thread row whose process ID has no match in the process table.
        /// </summary>
        internal static void WriteViewThreads(Db db)
        {
            Sql sql = new Sql(db, ProcessThreadTbl.ToString());
            sql.AddFields(ScProcessAll.ProcessFirstFields());
            sql.Join(SqlInst.JoinType.Inner, ProcessTbl.ProcessID_LTH, ProcessThreadTbl.ProcessIDFK);
            sql.AddFields(new Field[] { ProcessThreadTbl.ThreadID_LTH, ProcessThreadTbl.StartTime_LTH,
                                      ProcessThreadTbl.ThreadState_LTHD, ProcessThreadTbl.WaitReason_LTHD, ProcessThreadTbl.PriorityLevel_LTHD,
                                      ProcessThreadTbl.TotalProcessorTimeSecs_LTH, ProcessThreadTbl.PrivilegedProcessorTimeSecs_LTH,
                                      ProcessThreadTbl.UserProcessorTimeSecs_LTH});
            SdvView scView = new ScGridView(sql, new ObjectName(), "Os_LT\\Processes_LT\\Threads_LT");
            scView.Write(db);
        }//end WriteViewThreads
    }//end class ProcessThread
}//end namespace
