/*
 * Declares the WinFw2Rules table: its name, twenty-two static Field accessors and a nested Fields
 * enum whose FieldEnum attributes type each column. Each accessor pairs the table name with one
 * enum member and returns a fresh Field on each read, so queries can name rule columns directly.
 * Most columns are LongText; five are SpecifiedByEnum, three Boolean and FileUID_LTH NormalString.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class WinFw2Rules : Table
    {
        /// <summary>
        /// The only place the table name is written; ToString and all accessors read it.
        /// </summary>
        private const string _tableName = "WinFw2Rules";

        #region ---- Public static methods ----
        /// <summary>
        /// Static and hiding the inherited ToString, so WinFw2Rules.ToString() yields the table
        /// name with no instance.
        /// </summary>
        public static new string ToString() { return WinFw2Rules._tableName; }
        public WinFw2Rules.Fields Columns { get; private set; }
        #endregion

        #region ---- Fields ----
        /// <summary>
        /// Every read constructs a new Field from the table name and Fields.Profiles_LTHD; the
        /// other accessors follow the same pattern.
        /// </summary>
        public static Field Profiles_LTHD { get { return new Field(_tableName, Fields.Profiles_LTHD); } }
        public static Field Service_LTH { get { return new Field(_tableName, Fields.Service_LTH); } }
        public static Field Name_LTH { get { return new Field(_tableName, Fields.Name_LTH); } }
        public static Field LocalAddresses_LTH { get { return new Field(_tableName, Fields.LocalAddresses_LTH); } }
        public static Field RemoteAddresses_LTH { get { return new Field(_tableName, Fields.RemoteAddresses_LTH); } }
        public static Field Protocol_LTHD { get { return new Field(_tableName, Fields.Protocol_LTHD); } }
        public static Field LocalPorts_LTH { get { return new Field(_tableName, Fields.LocalPorts_LTH); } }
        public static Field RemotePorts_LTH { get { return new Field(_tableName, Fields.RemotePorts_LTH); } }
        public static Field Enabled_LTHD { get { return new Field(_tableName, Fields.Enabled_LTHD); } }
        public static Field IsServiceRule_LTHD { get { return new Field(_tableName, Fields.IsServiceRule_LTHD); } }
        public static Field EdgeTraversal_LTHD { get { return new Field(_tableName, Fields.EdgeTraversal_LTHD); } }
        public static Field Application_LTH { get { return new Field(_tableName, Fields.Application_LTH); } }
        public static Field Description_LTH { get { return new Field(_tableName, Fields.Description_LTH); } }
        public static Field Group_LTH { get { return new Field(_tableName, Fields.Group_LTH); } }
        public static Field ResolvedGroup_LTH { get { return new Field(_tableName, Fields.ResolvedGroup_LTH); } }
        public static Field Interfaces_LTH { get { return new Field(_tableName, Fields.Interfaces_LTH); } }
        public static Field InterfaceTypes_LTH { get { return new Field(_tableName, Fields.InterfaceTypes_LTH); } }
        public static Field IcmpTypesAndCodes_LTH { get { return new Field(_tableName, Fields.IcmpTypesAndCodes_LTH); } }
        public static Field Action_LTHD { get { return new Field(_tableName, Fields.Action_LTHD); } }
        public static Field Direction_LTHD { get { return new Field(_tableName, Fields.Direction_LTHD); } }
        public static Field EdgeTraversalOptions_LTHD { get { return new Field(_tableName, Fields.EdgeTraversalOptions_LTHD); } }
        public static Field FileUID_LTH { get { return new Field(_tableName, Fields.FileUID_LTH); } }
        #endregion

        #region ---- Field Enum ----
        /// <summary>
        /// Members number 0 to 21 by declaration order, Profiles_LTHD 0 and FileUID_LTH 21;
        /// inserting a member shifts every later value.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Profiles_LTHD,
            [FieldEnum(FieldType.LongText)]
            Service_LTH,
            [FieldEnum(FieldType.LongText)]
            Name_LTH,
            [FieldEnum(FieldType.LongText)]
            LocalAddresses_LTH,
            [FieldEnum(FieldType.LongText)]
            RemoteAddresses_LTH,
            /// <summary>
            /// Protocol_LTHD is SpecifiedByEnum while the port columns after it are LongText.
            /// </summary>
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Protocol_LTHD,
            [FieldEnum(FieldType.LongText)]
            LocalPorts_LTH,
            [FieldEnum(FieldType.LongText)]
            RemotePorts_LTH,
            /// <summary>
            /// Enabled_LTHD, IsServiceRule_LTHD and EdgeTraversal_LTHD are the table's three
            /// Boolean columns.
            /// </summary>
            [FieldEnum(FieldType.Boolean)]
            Enabled_LTHD,
            [FieldEnum(FieldType.Boolean)]
            IsServiceRule_LTHD,
            [FieldEnum(FieldType.Boolean)]
            EdgeTraversal_LTHD,
            [FieldEnum(FieldType.LongText)]
            Application_LTH,
            [FieldEnum(FieldType.LongText)]
            Description_LTH,
            [FieldEnum(FieldType.LongText)]
            Group_LTH,
            [FieldEnum(FieldType.LongText)]
            ResolvedGroup_LTH,
            [FieldEnum(FieldType.LongText)]
            Interfaces_LTH,
            [FieldEnum(FieldType.LongText)]
            InterfaceTypes_LTH,
            [FieldEnum(FieldType.LongText)]
            IcmpTypesAndCodes_LTH,
            /// <summary>
            /// Action_LTHD and Direction_LTHD are SpecifiedByEnum, like Profiles_LTHD and
            /// Protocol_LTHD.
            /// </summary>
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Action_LTHD,
            [FieldEnum(FieldType.SpecifiedByEnum)]
            Direction_LTHD,
            /// <summary>
            /// EdgeTraversalOptions_LTHD is typed SpecifiedByEnum, unlike the Boolean
            /// EdgeTraversal_LTHD.
            /// </summary>
            [FieldEnum(FieldType.SpecifiedByEnum)]
            EdgeTraversalOptions_LTHD,
            /// <summary>
            /// FileUID_LTH is the only NormalString column, though it shares the _LTH suffix with
            /// the LongText columns.
            /// </summary>
            [FieldEnum(FieldType.NormalString)]
            FileUID_LTH,
        };
        #endregion
    }
}
