/*
 * Lists the four VSS provider columns, all of them text, and exposes each as a static Field
 * carrying the table name.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class VSSProvidersTbl : Table
    {
        private const string _tableName = "VSSProvidersTbl";
        /// <summary>
        /// This static method hides the inherited one. VSSProvidersTbl.ToString() returns the table
        /// name, while an instance reached through Table or object keeps the inherited behaviour.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public static Field VSSProviderName_LTH
        {
            get { return new Field(_tableName, Fields.VSSProviderName_LTH); }
        }

        public static Field VSSProviderId_LTH
        {
            get { return new Field(_tableName, Fields.VSSProviderId_LTH); }
        }

        public static Field VSSProviderType_LTH
        {
            get { return new Field(_tableName, Fields.VSSProviderType_LTH); }
        }

        public static Field VSSProviderVersion_LTH
        {
            get { return new Field(_tableName, Fields.VSSProviderVersion_LTH); }
        }

        /// <summary>
        /// Numbering starts explicitly at 0, so members run 0 to 3. Every column is also flagged
        /// FieldIndex.Charting.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Char, FieldIndex.Charting)]
            VSSProviderName_LTH = 0,
            [FieldEnum(FieldType.Char, FieldIndex.Charting)]
            VSSProviderId_LTH,
            [FieldEnum(FieldType.Char, FieldIndex.Charting)]
            VSSProviderType_LTH,
            [FieldEnum(FieldType.Char, FieldIndex.Charting)]
            VSSProviderVersion_LTH,
        }
    }
}
