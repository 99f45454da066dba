/*
 * Runs a first round of OS data collection as a plugin. Load appends the minimal OS collectors to
 * a list seeded with a drive collector. RunParallelTasks then queues each collector's PreCollect,
 * plus XmlSerializer builds for six types, on a SymThreadPool, and logs finished pre-collections
 * to the user database while it waits. If any serializer build threw, the first exception is
 * reported, the app is flagged as having a broken .NET, and the run stops. Otherwise each Collect
 * runs in list order, followed by RunCollectors. Load then sends OS info and maps the execution
 * directories, while Reload repeats only the parallel run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    public class BeforeProductPlugins : IPlugin
    {
        /// <summary>
        /// Collectors run in both phases; the constructor seeds the list with ScDrives and every
        /// Load call appends another set of minimal collectors.
        /// </summary>
        private readonly List<MultiThreadCollector> _MultiThreadCollectors;
        /// <summary>
        /// Name passed to every Collect call; Load creates it fresh and does not use the source
        /// argument.
        /// </summary>
        private ObjectName _ObjectName;
        /// <summary>
        /// Exceptions from serializer builds on pool threads; the list itself is the lock because
        /// several pool tasks can add to it at once.
        /// </summary>
        private List<Exception> exceptions;

        delegate void Action();

        /// <summary>
        /// Runs fn and stores any exception in the shared list instead of letting it escape the
        /// pool thread, so RunParallelTasks can decide after the wait whether to continue.
        /// </summary>
        private void CompileXmlSerializer(Action fn)
        {
            try
            {
                fn();
            }
            catch (Exception ex)
            {
                lock (exceptions)
                    exceptions.Add(ex);
            }
        }

        public void Init(ObjectName source)
        {
        }

        public void Reload(ObjectName source)
        {
            RunParallelTasks(source);
        }

        public void Load(ObjectName source)
        {
            _ObjectName = new ObjectName();
            // The same factory is asked again at the end of RunParallelTasks, for RunCollectors.
            _MultiThreadCollectors.AddRange(SdFactory.Create<IMinimalOsCollectors>(TranslationContext.Trivial).MultiThreadCollectors);

            RunParallelTasks(source);
            
            // These steps run even when RunParallelTasks returned early after a serializer
            // failure.
            OsInfo.Current.ReplaceFirstOccurrence = false;
            OsInfo.Current.Send();
            MapExecutionDir();
        }

        private void RunParallelTasks(ObjectName source)
        {
            // Clears failures from an earlier run so a Reload is judged only on its own serializer
            // builds.
            lock (exceptions)
                exceptions.Clear();
            var pool = new SymThreadPool(32);

            foreach (var collector in _MultiThreadCollectors)
            {
                // Copies the loop variable so each delegate captures its own collector; under
                // older C# foreach semantics all delegates would share the last one.
                var threadlocal_collector = collector;
                pool.Begin(delegate(SymThreadPool sthreadPool) { threadlocal_collector.PreCollect(); });
            }

            // Building an XmlSerializer generates its serialization code for the type up front, so
            // a failure here marks .NET as broken before any collection runs.
            pool.Begin(
                        delegate(SymThreadPool sthreadPool)
                            {
                                CompileXmlSerializer(
                                    delegate() { new XmlSerializer(typeof (CurrentCulture)); });
                            });
            pool.Begin(
                delegate(SymThreadPool sthreadPool)
                    {
                        CompileXmlSerializer(delegate() { new XmlSerializer(typeof (SystemInformation)); });
                    });
            pool.Begin(delegate(SymThreadPool sthreadPool)
                        {
                            CompileXmlSerializer(delegate()
                                                    {
                                                        new XmlSerializer(typeof (Memory));
                                                    }
                                );
                        }
                );
            pool.Begin(delegate(SymThreadPool sthreadPool)
                        {
                            CompileXmlSerializer(delegate() {new XmlSerializer(typeof (DotNet)); }
                                );
                        }
                );
            pool.Begin(delegate(SymThreadPool sthreadPool)
                        {
                            CompileXmlSerializer(
                                delegate() { new XmlSerializer(typeof (SdSystem)); }
                                );
                        }
                );
            pool.Begin(delegate(SymThreadPool sthreadPool)
            {
                CompileXmlSerializer(
                    delegate() { new XmlSerializer(typeof(PageFile)); }
                    );
            }
                
                );
            // Polls every 250 ms so finished PreCollect calls are logged while others still run;
            // the call after the loop logs those that finished during the last wait.
            while (!pool.Wait(250))
            {
                LogThreadStatusChanges();                
            }

            LogThreadStatusChanges();
            // Only the first captured exception is reported, and returning here skips every
            // Collect call and RunCollectors.
            if (exceptions.Count > 0)
            {
                exceptions[0].ReportToAlvovio();
                App.Current.IsBrokenDotNet = true;
                return;
            }

            // Collect runs one at a time on this thread, only after all pre-collection has
            // finished.
            foreach (var collector in _MultiThreadCollectors)
            {
                collector.Collect(_ObjectName);
            }

           SdFactory.Create<IMinimalOsCollectors>(TranslationContext.Trivial).RunCollectors();      
        }

        private void LogThreadStatusChanges()
        {
            // Picks only collectors in the Complete state; setting them to Reported below keeps
            // each one from being logged again on later polls.
            var doneList = _MultiThreadCollectors.FindAll(p => p.State == MultiThreadCollector.StateType.Complete);
            if (doneList.Count > 0)
            {
                // Without a user database nothing is logged and the states stay Complete, so these
                // collectors are picked up again on the next poll.
                if (UserSdb.Current == null || UserSdb.Current.Sdb == null)
                {
                    return;
                }

                var ns = new ObjectName();
                using (var db = UserSdb.Current.OpenDb())
                {
                    // All log rows for this poll are written in one transaction.
                    Sql.TransactionBegin(db);
                    foreach (var collector in doneList)
                    {
                        if (collector.SdCmdLog != null)
                            collector.SdCmdLog.Write(db);
                        // Writes a progress row such as "Collector ScDrives's PreCollect()
                        // completed in 3 seconds" under a fresh ObjectName.
                        new SdCmdLog(ns, SdCmdLogTbl.EntryType.Progress,
                                     String.Format("Collector {0}'s PreCollect() completed in {1} seconds", collector.GetType().Name, collector.GetSecondsRan())).
                            Write(db);
                        collector.State = MultiThreadCollector.StateType.Reported;
                    }
                    Sql.TransactionEnd(db);
                }
            }
        }
        private void WfDrives(SymThreadPool pool)
        {
        }

        private void WfSystemInformation(SymThreadPool pool)
        {

        }

        private void WfOsInfo(SymThreadPool pool)
        {


        }
        /// <summary>
        /// Records the execution and private temp directories and links each one to its name with
        /// a Dir mapping. Skipped when the UI is closing.
        /// </summary>
        internal void MapExecutionDir()
        {
            if (SdFactory.Return<Help.Globals.IUiProperties>().IsClosing)
            {
                return;
            }

            string executionDir = BrileRoProperties.Current.ExecutionDir;
            string privateTempDir = BrileRoProperties.Current.PrivateTempDir.Path;

            using (var db = UserSdb.Current.OpenDb())
            {
                var finColl = new FileInfoCollector(db);
                // CollectDirectoryInfo returns the location id of the directory's row, and the map
                // entry links the literal name to that id in the native view.
                long executionDirLocationId = finColl.CollectDirectoryInfo(executionDir, SystemView.NativeView);
                new FsRegMap("App.Current.ExecutionDir", executionDirLocationId, FsRegMapTbl.LinkType.Dir, SystemView.NativeView, "BrileRo").Write(db);
                // The same variable is reused to hold the private temp directory's location id.
                executionDirLocationId = finColl.CollectDirectoryInfo(privateTempDir, SystemView.NativeView);
                new FsRegMap("App.Current.PrivateTempDir", executionDirLocationId, FsRegMapTbl.LinkType.Dir, SystemView.NativeView, "BrileRo").Write(db);
            }
        }

        public BeforeProductPlugins()
        {
            // Starts with only the drive collector; Load appends the minimal OS collectors.
            _MultiThreadCollectors = new List<MultiThreadCollector>
                                         {
                                             new ScDrives()
                                         };
            exceptions = new List<Exception>();
        }
    }
}
