/*
 * Maps one row of the autofix table and offers two database calls: LookupList reads every row
 * whose stored result equals a given AutofixResult.Type, and Update writes back only the result
 * column of the rows matched by AutofixId.
 */
namespace Alvovio.Diag.Tables
{
    using System;
    using System.Collections.Generic;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Reporting;

    public class SdAutofix : TableRow<SdAutofix, SdAutofixTbl>
    {
        [FieldProperty(typeof(SdAutofixTbl), SdAutofixTbl.Fields.AutofixId)]
        public string AutofixId { get; set; }
        [FieldProperty(typeof(SdAutofixTbl), SdAutofixTbl.Fields.AutofixResultI)]
        public AutofixResult.Type AutofixResult { get; set; }
        [FieldProperty(typeof(SdAutofixTbl), SdAutofixTbl.Fields.DataType)]
        public string DataType { get; set; }
        [FieldProperty(typeof(SdAutofixTbl), SdAutofixTbl.Fields.DataDll)]
        public string DataDll { get; set; }
        [FieldProperty(typeof(SdAutofixTbl), SdAutofixTbl.Fields.AutofixType)]
        public string AutofixType { get; set; }
        [FieldProperty(typeof(SdAutofixTbl), SdAutofixTbl.Fields.AutofixDll)]
        public string AutofixDll { get; set; }

        public static ICollection<SdAutofix> LookupList(Db db, AutofixResult.Type result)
        {
            Sql<SdAutofixTbl> sql = new Sql<SdAutofixTbl>(db);
            sql.Where = new SqlWhere();
            // The enum is compared as its int value, the form in which the AutofixResultI column
            // holds it.
            sql.Where.And(SdAutofixTbl.AutofixResultI, SqlWhere.Operator.Equal, (int)result);
            return LookupList(sql);
        }

        public void Update(Db db)
        {
            SqlWhere where = new SqlWhere();
            where.And(SdAutofixTbl.AutofixId, SqlWhere.Operator.Equal, AutofixId);
            // Only AutofixResultI is written, so other changed properties are not saved, and every
            // row sharing this AutofixId gets the new result.
            base.Update(db, new List<Field>{SdAutofixTbl.AutofixResultI}, where);
        }
    }
}
