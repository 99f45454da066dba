/*
 * Represents one named product setting: a lookup name, a text value, a product short name, a state
 * and a type. The constructors cover a state-only setting and a value setting with an optional
 * state. Get<T> reads a setting back by lookup name and converts its text according to its type.
 */
using System;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Tables
{
    public class SdProdSetting : TableRow<SdProdSetting, SdProdSettingTbl>
    {
        [FieldProperty(typeof(SdProdSettingTbl), SdProdSettingTbl.Fields.LookupName)]
        public string LookupName { get; set; }

        [FieldProperty(typeof(SdProdSettingTbl), SdProdSettingTbl.Fields.Value)]
        public string Value { get; set; }

        [FieldProperty(typeof(SdProdSettingTbl), SdProdSettingTbl.Fields.ShortNameFK)]
        public string ShortName { get; set; }

        [FieldProperty(typeof(SdProdSettingTbl), SdProdSettingTbl.Fields.StateI, SdProdSettingTbl.Fields.StateStr)]
        public SdProdSettingTbl.State State { get; set; }

        [FieldProperty(typeof(SdProdSettingTbl), SdProdSettingTbl.Fields.TypeI, SdProdSettingTbl.Fields.TypeStr)]
        public SdProdSettingTbl.Type Type { get; set; }

        public SdProdSetting() { }

        /// <summary>
        /// A state-only setting: Type is fixed to State and Value stays null.
        /// </summary>
        public SdProdSetting(string lookupName, SdProdSettingTbl.State state, string shortName)
        {
            this.LookupName = lookupName;
            this.State = state;
            this.ShortName = shortName;
            this.Type = SdProdSettingTbl.Type.State;
        }

        public SdProdSetting(string lookupName, string value, string shortName, SdProdSettingTbl.Type type)
            : this(lookupName, value, shortName, type, SdProdSettingTbl.State.NoData)
        { }

        public SdProdSetting(string lookupName, string value, string shortName, SdProdSettingTbl.Type type, SdProdSettingTbl.State state)
        {
            this.LookupName = lookupName;
            this.Value = value;
            this.ShortName = shortName;
            this.Type = type;
            this.State = state;
        }

        public static T Get<T>(Db db, string lookupName)
        {
            SqlWhere where = new SqlWhere();
            where.And(SdProdSettingTbl.LookupName, SqlWhere.Operator.Equal, lookupName);
            // LookupName is declared with a unique index in the table, so this clause matches at
            // most one row.
            SdProdSetting t = Lookup(db, where);
            switch (t.Type)
            {
                case SdProdSettingTbl.Type.State:
                    {
                        // For State, the stored text is converted straight to T.
                        return SdConvert.ChangeType<T>(t.Value);
                    }
                case SdProdSettingTbl.Type.DateTime:
                    {
                        // For DateTime, the text is read as a tick count with 0L passed as the
                        // fallback, then turned into a DateTime before converting to T.
                        DateTime time = new DateTime(SdConvert.ChangeType<long>(t.Value, 0L));
                        return SdConvert.ChangeType<T>(time);
                    }
                // Type has only State and DateTime, so this branch is reached only for a Type
                // value outside those two.
                default:
                    throw new NullReferenceException("Unable to convert");
            }
        }
    }
}
