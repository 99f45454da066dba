/*
 * Represents a row pairing a group SID with an account name; IsSIDPresent checks whether any
 * stored row carries a given SID.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class CurrentUserGroups : TableRow<CurrentUserGroups, CurrentUserGroupsTbl>
    {
        [FieldProperty(typeof(CurrentUserGroupsTbl), CurrentUserGroupsTbl.Fields.GroupSID_LTH)]
        public string GroupSID                  { get; set; }

        [FieldProperty(typeof(CurrentUserGroupsTbl), CurrentUserGroupsTbl.Fields.AccountName_LTH)]
        public string AccountName               { get; set; }

        /// <summary>
        /// Starts both columns as empty strings rather than null.
        /// </summary>
        public CurrentUserGroups()
        {
            GroupSID = string.Empty;
            AccountName = string.Empty;
        }

        public CurrentUserGroups(string groupSid, string accountName)
        {
            GroupSID = groupSid;
            AccountName = accountName;
        }

        /// <summary>
        /// Builds a where clause of GroupSID_LTH equal to sid and returns true when Lookup returns
        /// a non-null row. A null result or a NullReferenceException inside the lookup gives false,
        /// and other exceptions propagate.
        /// </summary>
        public static bool IsSIDPresent(Db db, string sid)
        {
            bool isPresent = false;

            SqlWhere where = new SqlWhere();

            where.And(CurrentUserGroupsTbl.GroupSID_LTH, 
                SqlWhere.Operator.Equal, sid);

            try
            {
                CurrentUserGroups items = CurrentUserGroups.Lookup(db, where);

                if (items != null)
                {
                    isPresent = true;
                }
            }
            catch (NullReferenceException)
            {
                ;
            }

            return isPresent;
        }
    }
}
