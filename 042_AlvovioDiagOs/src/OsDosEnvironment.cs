using System;
using System.Collections;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Collects the environment variables of the machine, the user and this process into the OS
    /// variables (Dos_Machine, Dos_User, Dos_Process), which Expand reads for %name% values.
    /// </summary>
    public class OsDosEnvironment : MultiThreadCollector
    {
        static readonly KeyValuePair<EnvironmentVariableTarget, OsVarTbl.VarType>[] Targets =
        {
            new KeyValuePair<EnvironmentVariableTarget, OsVarTbl.VarType>(EnvironmentVariableTarget.Machine, OsVarTbl.VarType.Dos_Machine),
            new KeyValuePair<EnvironmentVariableTarget, OsVarTbl.VarType>(EnvironmentVariableTarget.User, OsVarTbl.VarType.Dos_User),
            new KeyValuePair<EnvironmentVariableTarget, OsVarTbl.VarType>(EnvironmentVariableTarget.Process, OsVarTbl.VarType.Dos_Process),
        };

        private List<OsVar> list;

        public override void OnPreCollect()
        {
            if (list != null)
                return;
            list = new List<OsVar>();
            foreach (var target in Targets)
            {
                foreach (DictionaryEntry e in Environment.GetEnvironmentVariables(target.Key))
                {
                    list.Add(new OsVar { VarType = target.Value, SystemView = SystemView.Local, Name = (string)e.Key, Value = (string)e.Value });
                }
            }
        }

        public override SdCmdTbl.Status Run()
        {
            PreCollect();
            Sql.TransactionBegin(Db);
            foreach (var osVar in list)
                osVar.Write(Db);
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.RanOk;
        }

        /// <summary>
        /// The grid view of the environment variables, with their kind (machine, user, process).
        /// </summary>
        public static void WriteView(Db db, ObjectName source)
        {
            Sql sql = new Sql(db, OsVarTbl.ToString());
            sql.AddFields(OsVarTbl.Type_LTHD, OsVarTbl.Name_LTH, OsVarTbl.Value_LTH);
            sql.Where.And(OsVarTbl.TypeI, SqlWhere.Operator.LessThanEqual, (int)OsVarTbl.VarType.Dos_Process);
            sql.AddOrderBy(OsVarTbl.TypeI, SqlInst.OrderBy.Ascending);
            sql.AddOrderBy(OsVarTbl.Name_LTH, SqlInst.OrderBy.Ascending);
            new ScGridView(sql, source, "Os_LT\\Environment_LT").Write(db);
        }
    }
}
