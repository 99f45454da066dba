/*
 * Holds side-effect rows, each tied to a parent row by SmrFileRowId and naming a target together
 * with the side effect. Rows for one parent are fetched as a list by an equality filter on that
 * key.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SmrSideEffect : TableRow<SmrSideEffect, SmrSideEffectTbl>
    {
        [FieldProperty(typeof(SmrSideEffectTbl), SmrSideEffectTbl.Fields.SmrFileRowIdFK)]
        public long SmrFileRowId { get; set; }
        [FieldProperty(typeof(SmrSideEffectTbl), SmrSideEffectTbl.Fields.Target)]
        public String Target { get; set; }

        [FieldProperty(typeof(SmrSideEffectTbl), SmrSideEffectTbl.Fields.SmrSideEffect)]
        public String SideEffect { get; set; }

        [FieldProperty(typeof(SmrSideEffectTbl), SmrSideEffectTbl.Fields.SmrSideEffect_LT)]
        public String SideEffectLT { get; set; }

        public SmrSideEffect() : base()
        {
        }

        public SmrSideEffect(long smrFileRowId, String target, String smrSideEffect)
        {
            SmrFileRowId = smrFileRowId;
            Target = target;
            SideEffect = smrSideEffect;
            // The second column is derived by suffixing the same text, e.g. "Delete" gives
            // "Delete_LT"; a null argument gives "_LT", since C# concatenation treats null as
            // empty.
            SideEffectLT = smrSideEffect + "_LT";
        }

        public static List<SmrSideEffect> LookupList(Db db, long smrRowId)
        {
            SqlWhere w = new SqlWhere();
            w.And(SmrSideEffectTbl.SmrFileRowIdFK, SqlWhere.Operator.Equal, smrRowId);
            // Copies the inherited filter-based lookup result into a new List, so callers get a
            // concrete list rather than the base method's return type.
            return new List<SmrSideEffect>(LookupList(db, w));
        }
    }
}
