using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    #region UserSidsEntryTbl_RowLayout
 	
    /// <summary>
    /// Row for the UserSids table; only a single-row lookup by SID is offered here.
    /// </summary>
    public class UserSidsEntry : TableRow<UserSidsEntry, UserSids>
    {
        #region fields
        /// <summary>
        /// Sid_LTH field provides access to the SID_LTH column in UserSids.
        /// </summary>
        [FieldProperty(typeof(UserSids), UserSids.Fields.SID_LTH)]
        public string SID_LTH { get; set; }

        /// <summary>
        /// Domain_LTH field provides access to the Domain_LTH column in UserSids.
        /// </summary>
        [FieldProperty(typeof(UserSids), UserSids.Fields.Domain_LTH)]
        public string Domain_LTH { get; set; }

        /// <summary>
        /// Name_LTH field provides access to the Name_LTH column in UserSids.
        /// </summary>
        [FieldProperty(typeof(UserSids), UserSids.Fields.Name_LTH)]
        public string Name_LTH { get; set; }

        /// <summary>
        /// SidType_LTHD field provides access to the SidType_LTHD column in UserSids.
        /// </summary>
        [FieldProperty(typeof(UserSids), UserSids.Fields.SidType_LTHD)]
        public int SidType_LTHD { get; set; }
        #endregion fields

        #region standard lookup stuff
        public UserSidsEntry() { }

        /// <summary>
        /// Lookup a sid type entry.
        /// </summary>
        /// <param name="db">the database</param>
        /// <param name="sid">string SID 'Sid_LTH' encoded value</param>
        /// <returns>row corresponding to results of query</returns>
        public static UserSidsEntry LookupSid(Db db, String sid)
        {
            // One condition only, an exact match on the SID column, so the SID must be passed in
            // the same encoded form it is stored in.
            SqlWhere sqlWhere = new SqlWhere();

            // specifies the required column and value
            sqlWhere.And<string>(UserSids.SID_LTH, SqlWhere.Operator.EqualTo, sid);

            // Returns one row for the SID; what happens when none or several match depends on the
            // base Lookup.
            return Lookup(db, sqlWhere);
        }
        #endregion standard lookup stuff
    }
    #endregion
}
