/*
 * Declares the UserGroupsTbl layout and a UserGroups row class whose string properties bind to its
 * columns through FieldProperty attributes. Every column is Binary with a Unique index. The two
 * GroupType constants give named values for the GroupType column.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    #region UserGroupsTbl_RowLayout
    /// <summary>
    /// UserGroups unique table definition.
    /// </summary>
    public class UserGroupsTbl : Table
    {
        #region table
        private const string _tableName = "UserGroupsTbl";

        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }
        #endregion

        #region columns
        public static Field UserName_LTH { get { return new Field(_tableName, Fields.UserName_LTH); } }
        public static Field GroupName_LTH { get { return new Field(_tableName, Fields.GroupName_LTH); } }
        public static Field DomainName_LTH { get { return new Field(_tableName, Fields.DomainName_LTH); } }
        public static Field LocalSystemName_LTH { get { return new Field(_tableName, Fields.LocalSystemName_LTH); } }
        /// <summary>
        /// The accessors list LocalSystemName before GroupType, while the enum lists them the other
        /// way. Each accessor uses the enum member by name, so this order does not matter.
        /// </summary>
        public static Field GroupType_LTHD { get { return new Field(_tableName, Fields.GroupType_LTHD); } }
        #endregion

        #region fields
        public enum Fields
        {
            /// <summary>
            /// All five columns are Binary with a Unique index, including GroupType_LTHD.
            /// </summary>
            [FieldEnum(FieldType.Binary, FieldIndex.Unique)]
		    UserName_LTH,
            [FieldEnum(FieldType.Binary, FieldIndex.Unique)]
		    GroupName_LTH,
            [FieldEnum(FieldType.Binary, FieldIndex.Unique)]
		    DomainName_LTH,
            [FieldEnum(FieldType.Binary, FieldIndex.Unique)]
		    GroupType_LTHD,
            [FieldEnum(FieldType.Binary, FieldIndex.Unique)]
		    LocalSystemName_LTH
        }
        #endregion

        #region constants
        /// <summary>
        /// Code that tests a row's GroupType against these must use the exact strings, including
        /// the _LT suffix.
        /// </summary>
        public const string GroupType_Domain = "Domain_LT";
        public const string GroupType_Local = "Local_LT";
        #endregion
    }
    #endregion

    #region UserGroups row
    /// <summary>
    /// Each property binds to its column through the enum member named in its attribute, not
    /// through the order in which it is declared.
    /// </summary>
    public class UserGroups : TableRow<UserGroups, UserGroupsTbl>
    {
        #region fields
        [FieldProperty(typeof(UserGroupsTbl), UserGroupsTbl.Fields.UserName_LTH)]
        public String UserName { get; set; }
        
        [FieldProperty(typeof(UserGroupsTbl), UserGroupsTbl.Fields.GroupName_LTH)]
        public String GroupName { get; set; }

        [FieldProperty(typeof(UserGroupsTbl), UserGroupsTbl.Fields.DomainName_LTH)]
        public String DomainName { get; set; }

        [FieldProperty(typeof(UserGroupsTbl), UserGroupsTbl.Fields.LocalSystemName_LTH)]
        public String LocalSystemName { get; set; }

        /// <summary>
        /// GroupType binds to the GroupType_LTHD column and is typed String;
        /// UserGroupsTbl.GroupType_Domain and GroupType_Local are the values named for it.
        /// </summary>
        [FieldProperty(typeof(UserGroupsTbl), UserGroupsTbl.Fields.GroupType_LTHD)]
        public String GroupType { get; set; }
        #endregion
    }
    #endregion
}
