/*
 * Collects the contents of chosen Windows registry keys and values, and records the IDs of the
 * collected values either in the database or in an LpaData object. The constructor seeds a fixed
 * set of targets; ParseList or ParseSideEffects then appends paths taken from scan messages or
 * from the side-effect table. CollectValues and CollectKeys read every target in the 32-bit view,
 * and also in the 64-bit view on 64-bit systems. Each ID they find goes into one shared
 * dictionary, and the save methods write out only that dictionary. Both public entry points run
 * the whole sequence inside one database transaction.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Smr
{
    public class LpaRegistry
    {
        #region Data

        /// <summary>
        /// Works as a set of collected value IDs, with each ID stored as both key and value. It is
        /// filled only through AddToRegValueList, so a zero ID or a repeated ID is never stored.
        /// </summary>
        Dictionary<long, long> _LpRegValues;
        /// <summary>
        /// Key path and value-name pairs to read one by one. Entries are appended on each parse and
        /// never cleared, so they build up across calls on the same instance.
        /// </summary>
        List<RegValuePath> _CollectValues;
        /// <summary>
        /// Key paths whose values are all read. Entries build up across calls, just as they do in
        /// _CollectValues.
        /// </summary>
        List<string> _CollectKeyValues;
        #endregion

        public LpaRegistry()
        {
            _LpRegValues = new Dictionary<long, long>();
            _CollectValues = new List<RegValuePath>()
            {
                new RegValuePath(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "Shell"), 
                new RegValuePath(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "userinit")
            };
            _CollectKeyValues = new List<string>()
            {
                @"HKEY_CLASSES_ROOT\.exe",                           
                @"HKEY_LOCAL_MACHINE\SOFTWARE\CLASSES\batfile\shell\open\command",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\CLASSES\comfile\shell\open\command",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\CLASSES\exefile\shell\open\command",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\CLASSES\regfile\shell\open\command",
                @"HKEY_LOCAL_MACHINE\SOFTWARE\CLASSES\scrfile\shell\open\command"
            };
        }

        #region Collect Registry

        /// <summary>
        /// Without an lpa, this reports progress itself, writes one SmrLpRegValue row per ID and
        /// writes the grid view. With an lpa, it only hands the IDs to the lpa. It returns this, so
        /// calls can be chained.
        /// </summary>
        public LpaRegistry Collect(List<SmrMessage> list, LpaData lpa = null)
        {
            if (lpa == null)
                App.Current.ProgressSubItem.Reset(ProgressModeType.Run, "CollectingRegValues_LT", 100);

            using (Db db = App.Current.Sdb.OpenDb())
            {
                RegistryCollector reg = new RegistryCollector(db);
                reg.DisplayProgress = RegistryCollector.ProgressType.SubItem;
                Sql.TransactionBegin(db);

                ParseList(list);
                CollectValues(reg);
                CollectKeys(reg);

                if (lpa == null)
                {
                    SaveLpRegValues(db);
                    SaveView(db);
                }
                else
                {
                    SaveLpRegValues(lpa);
                }

                Sql.TransactionEnd(db);
            }
             return this;
        }

        void ParseList(List<SmrMessage> list)
        {
            foreach (SmrMessage sm in list)
            {
                // Only messages that passed and whose Param starts with a hive prefix are taken,
                // matched without regard to case. Params that contain a wildcard are skipped.
                if (Equals(sm.SmrStatusCode, SmrStatusCode.Passed) && !String.IsNullOrEmpty(sm.Param) && sm.Param.StartsWith("hkey_", StringComparison.InvariantCultureIgnoreCase))
                    if (!sm.Param.Contains("*"))
                    {
                        // A backslash followed by a quote separates the key path from the value
                        // name. For example, HKEY_X\A\"Run" splits into path HKEY_X\A and value
                        // "Run", and the quotes are then stripped to give Run.
                        int x = sm.Param.IndexOf("\\\"");

                        if (x < 0)
                            _CollectKeyValues.Add(sm.Param);
                        else
                        {
                            string path = sm.Param.Substring(0, x);
                            string value = sm.Param.Substring(x + 1);

                            // The quotes are removed only when both ends carry one. A lone quote
                            // or text quoted on one side only is kept as it is.
                            if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
                                value = value.Substring(1, value.Length - 2);

                            _CollectValues.Add(new RegValuePath(path, value));
                        }
                    }
            }
        }

        /// <summary>
        /// The caller owns db: it is neither opened nor disposed here. A failure to write the log
        /// entry is ignored, so it does not stop the collection.
        /// </summary>
        public LpaRegistry CollectRegistrySideEffects(Db db)
        {
            RegistryCollector reg = new RegistryCollector(db);
            reg.DisplayProgress = RegistryCollector.ProgressType.SubItem;
            try
            {
                new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Information, "Threat scan: Collecting 'side effect' registry keys and values").Write(db);
            }
            catch { }
            Sql.TransactionBegin(db);

            ParseSideEffects(db);
            CollectValues(reg);
            CollectKeys(reg);
            SaveLpRegValues(db);
            SaveView(db);

            Sql.TransactionEnd(db);
            return this;
        }

        void ParseSideEffects(Db db)
        {
            // Reads the Target and SmrSideEffect columns, in that order, so dr[0] is the path and
            // dr[1] is the side-effect type.
            Sql sql = new Sql(db, "SmrSideEffectTbl");
            sql.AddField(SmrSideEffectTbl.Target);
            sql.AddField(SmrSideEffectTbl.SmrSideEffect);
            SqlWhere where = new SqlWhere();
            where.And(SmrSideEffectTbl.SmrSideEffect, SqlWhere.Operator.Equal, "RegistryKey");
            where.Or(SmrSideEffectTbl.SmrSideEffect, SqlWhere.Operator.Equal, "RegistryValue");
            sql.Where = where;
            System.Data.DataTable dt = sql.ExecuteRows();

            foreach (System.Data.DataRow dr in dt.Rows)
            {
                string param = dr[0].ToString();
                string type =  dr[1].ToString();

                if (type.Equals("RegistryKey"))
                    _CollectKeyValues.Add(dr[0].ToString());

                if (type.Equals("RegistryValue"))
                {
                    // A RegistryValue target with no backslash-quote separator is treated as a
                    // whole key. Otherwise it is split the same way ParseList splits it.
                    int x = param.IndexOf("\\\"");

                    if (x < 0)
                        _CollectKeyValues.Add(param);
                    else
                    {
                        string path = param.Substring(0, x);
                        string value = param.Substring(x + 1);

                        if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
                            value = value.Substring(1, value.Length - 2);

                        _CollectValues.Add(new RegValuePath(path, value));
                    }
                }
            }
        }

        void CollectValues(RegistryCollector reg)
        {
            // The 32-bit view is always read. The 64-bit view is added only when the app runs on a
            // 64-bit architecture, so every target may be read twice.
            CollectValues(reg, SystemView.ThirtyTwo);
            if(App.Current.Architecture == Framework.SdOs.OsArchitecture.W64)
                CollectValues(reg, SystemView.SixtyFour);
        }

        void CollectValues(RegistryCollector reg, SystemView view)
        {
            foreach (RegValuePath rv in _CollectValues)
            {
                try
                {
                    AddToRegValueList(reg.CollectValue(rv.Key, rv.Value, view));
                }
                catch (Exception e)
                {
                    string msg = "Threat scan: Error collecting registry key [" + rv.Key + "] : \"" + rv.Value + "\": " + e.Message;
                    new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Information, msg).Write(reg.Db);
                }
            }
        }

        void CollectKeys(RegistryCollector reg)
        {
            CollectKeyValues(reg, SystemView.ThirtyTwo);
            if (App.Current.Architecture == Framework.SdOs.OsArchitecture.W64)
                CollectKeyValues(reg, SystemView.SixtyFour);
        }

        void CollectKeyValues(RegistryCollector reg, SystemView view)
        {
            foreach (string rc in _CollectKeyValues)
            {
                try
                {
                    // CollectKeyValues returns the UID of the key. Its stored values are then
                    // looked up, and only those that are present are kept.
                    long UID = reg.CollectKeyValues(rc, view);
                    foreach (StRegValue rv in StRegValue.LookupAllByKey(reg.Db, UID))
                    {
                        if (rv.IsPresent())
                            AddToRegValueList(rv.UID);
                    }
                }
                catch (Exception) { }
            }
        }

        void AddToRegValueList(long id)
        {
            if (id != 0 && !_LpRegValues.ContainsKey(id))
                _LpRegValues.Add(id, id);
        }

        void SaveLpRegValues(Db db)
        {
            foreach (var rv in _LpRegValues)
            {
                new SmrLpRegValue(rv.Key).Write(db);
            }
        }

        void SaveLpRegValues(LpaData lpa)
        {
            lpa.AddRegValues(_LpRegValues.Keys);
        }

        /// <summary>
        /// Builds a grid showing hive, path and value name joined into one File column, followed by
        /// the type and the value. Rows come from an inner join of each value to its parent key and
        /// are sorted by hive, then path, then name.
        /// </summary>
        internal static void SaveView(Db db)
        {
            Sql sql = new Sql(db, RegistryValueTbl.ToString());
            sql.AddField("RegistryKeyTbl.HiveName_LTH || '\\' || RegistryKeyTbl.Path_LTH || '\\' || RegistryValueTbl.Name_LTH AS File");
            sql.AddFields(RegistryValueTbl.TypeName_LTH, RegistryValueTbl.Value_LTH);
            sql.Join(Sql.JoinType.Inner, RegistryKeyTbl.UID_LTH, RegistryValueTbl.ParentKey_LTH);
            sql.AddOrderBy(RegistryKeyTbl.HiveName_LTH);
            sql.AddOrderBy(RegistryKeyTbl.Path_LTH);
            sql.AddOrderBy(RegistryValueTbl.Name_LTH);
            string title = @"ThreatAnalysis_LT\Registry_LT";
            // The title depends on the major version of the runtime the process runs under.
            if(Environment.Version.Major == 2)
                title = @"LoadPoint_LT\AllRegistry_LT";
            new ScGridView(sql, new ObjectName(), title).Write(db);
        }
        #endregion
    }
}
