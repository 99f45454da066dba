/*
 * Collects Windows performance counters from three named categories into PerfMon rows and then
 * writes a grid view over PerfMonTbl, all in one transaction. Counters whose names start with "%"
 * are rate-style values that need several samples. They are deferred, sampled together over about
 * two seconds, and written afterwards. All other counters are written at once from their raw
 * value. Read and write failures are swallowed at each level, so missing categories, instances or
 * unreadable counters only drop rows instead of failing the collector.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Os
{
    public class ScPerfMon : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);
            CollectAndPopulatePerfCounters();
            AddView();
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.Success;
        }

        private void CollectAndPopulatePerfCounters()
        {
            List<string> listofCountersCategories = new List<string>();

            // Category names are matched exactly against the names enumerated from the machine, so
            // a category that is absent yields no rows.
            listofCountersCategories.Add("LogicalDisk");
            listofCountersCategories.Add("Paging File");
            listofCountersCategories.Add("ProcessorPerformance");

            List<PerfmonCounter> percents = new List<PerfmonCounter>();

            try
            {
                foreach (var counterCategory in PerformanceCounterCategory.GetCategories())
                {
                    if (listofCountersCategories.Contains(counterCategory.CategoryName))
                    {
                        try
                        {
                            // A category that reports no instance names contributes no counters,
                            // because counters are only fetched per instance.
                            foreach (var instanceName in counterCategory.GetInstanceNames())
                            {
                                // The catch around each instance drops only that instance's
                                // counters. The outer catches skip a whole category, or stop
                                // enumeration while keeping what was already gathered.
                                try
                                {
                                    foreach (var counter in counterCategory.GetCounters(instanceName))
                                    {
                                        var currentCounter = new PerfmonCounter
                                        {
                                            Category = counterCategory,
                                            InstanceName = instanceName,
                                            Counter = counter
                                        };
                                        // Percent counters are held back for sampling. Writing
                                        // them now would record an unprimed reading.
                                        if (counter.CounterName.StartsWith("%"))
                                            percents.Add(currentCounter);
                                        else
                                            WriteCounter(currentCounter);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch { }

            // The first call only primes the counter; after the next two, previousValue and currentValue hold
            // readings taken one second apart.
            percents.ForEach(counter => counter.NextValue());
            // Every deferred counter is sampled in the same pass, so the total wait stays about
            // two seconds however many counters there are.
            Thread.Sleep(1000);
            percents.ForEach(counter => counter.NextValue());
            Thread.Sleep(1000);
            percents.ForEach(counter => counter.NextValue());
            // Writing happens only after the third sample, so Value sees the second and third
            // readings as previous and current.
            percents.ForEach(counter => WriteCounter(counter));
        }

        /// <summary>
        /// Copies one counter into a PerfMon record. Any failure, from reading the counter's
        /// properties or from the database write, silently loses just that counter.
        /// </summary>
        private void WriteCounter(PerfmonCounter counter)
        {
            try
            {
                new PerfMon
                {
                    Object = counter.Category.CategoryName,
                    Instance = counter.InstanceName,
                    Counter = counter.Counter.CounterName,
                    ExplainText = counter.Counter.CounterHelp,
                    TimeSpan = counter.Counter.InstanceLifetime.ToString(),
                    Parent = counter.Counter.MachineName,
                    Value = counter.Value
                }.Write(Db);
            }
            catch { }
        }

        /// <summary>
        /// Bundles a counter with its category and instance and keeps its last two sampled values.
        /// Both values start at 0.
        /// </summary>
        class PerfmonCounter
        {
            public PerformanceCounterCategory Category;
            public string InstanceName;
            public PerformanceCounter Counter;

            private double previousValue;

            private double currentValue;

            /// <summary>
            /// Shifts the previous reading into previousValue; a failed read stores 0 rather than aborting
            /// the sampling.
            /// </summary>
            public void NextValue()
            {
                // The shift happens before the read, so after three calls previousValue holds the
                // second reading and currentValue the third.
                previousValue = currentValue;
                try
                {
                    currentValue = Counter.NextValue();
                }
                catch
                {
                    currentValue = 0;
                }
            }

            /// <summary>
            /// Percent counters in the listed disk and usage cases report the mean of the last two
            /// samples. For example, readings of 40 and 60 give "50.00". Other percent counters
            /// report the latest sample. Non-percent counters report RawValue as an integer string.
            /// Any exception gives "0".
            /// </summary>
            public string Value
            {
                get
                {
                    try
                    {
                        if (Counter.CounterName.StartsWith("%"))
                        {
                            switch (Counter.CounterName)
                            {
                                case "% Free Space":
                                    return currentValue.ToString("f2");
                                case "% Disk Time":
                                case "% Disk Read Time":
                                case "% Disk Write Time":
                                case "% Idle Time":
                                case "% Usage":
                                case "% Usage Peak":
                                    return ((previousValue + currentValue) / 2.0).ToString("f2");
                                default:
                                    return currentValue.ToString("f2");
                            }
                        }
                        return Counter.RawValue.ToString();
                    }
                    catch
                    {
                        return "0";
                    }
                }
            }
        }

        void AddView()
        {
            Sql query = new Sql(this.Db, PerfMonTbl.ToString());
            query.AddFields(PerfMonTbl.Object_LTH, PerfMonTbl.Instance_LTH, PerfMonTbl.Counter_LTH, PerfMonTbl.Value_LTH, PerfMonTbl.TimeSpan_LTH, PerfMonTbl.ExplainText_LTH);
            query.AddOrderBy(PerfMonTbl.Object_LTH);
            // Marks the Value column as decimal for display, because the stored values are
            // strings.
            query.FieldDisplayTypes = new List<FieldDisplayType>() { new FieldDisplayType("Value_LTH", typeof(decimal)) };
            new ScGridView(query, Source, "Os_LT\\Info_LT\\PerMonCounter_LT").Write(Db);
        }
    }

}
