/*
 * Holds one row of LSAUserRightsTbl, with each property tied to its column by a FieldProperty
 * attribute, and answers privilege questions through two static queries. CheckCurrentUserPrivilege
 * asks whether any row for a right has status "Set". CheckUserPrivilege reads the comma-separated
 * Users column of the first "Local" row for a right and compares the given account name with each
 * entry. Both build a Framework.Sql on the name that LSAUserRightsTbl.ToString returns.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables {
    public class LSAUserRights : Framework.TableRow<LSAUserRights, LSAUserRightsTbl> {
        public LSAUserRights() {
        }

        public LSAUserRights(string Name, string Description, string Status, string Users) {
            this.Name = Name;
            this.Description = Description;
            this.Status = Status;
            this.Users = Users;
        }

        [Framework.FieldProperty(typeof(LSAUserRightsTbl), LSAUserRightsTbl.Fields.Name)]
        public string Name {
            get;
            set;
        }

        [Framework.FieldProperty(typeof(LSAUserRightsTbl), LSAUserRightsTbl.Fields.Description)]
        public string Description {
            get;
            set;
        }

        [Framework.FieldProperty(typeof(LSAUserRightsTbl), LSAUserRightsTbl.Fields.Status)]
        public string Status {
            get;
            set;
        }

        [Framework.FieldProperty(typeof(LSAUserRightsTbl), LSAUserRightsTbl.Fields.Users)]
        public string Users {
            get;
            set;
        }

        /// <summary>
        /// Returns true when the query yields at least one row whose Name equals PrivName and whose
        /// Status equals "Set"; only the row count is used, not the selected Status value, and any
        /// exception from the query reaches the caller.
        /// </summary>
        public static bool CheckCurrentUserPrivilege(Framework.Db db, string PrivName) {
            try {
                bool retVal = false;
                Framework.Sql sql = new Framework.Sql(db, LSAUserRightsTbl.ToString());
                sql.AddField(LSAUserRightsTbl.Status);
                sql.Where.And(LSAUserRightsTbl.Name, SqlWhere.Operator.Equal, PrivName);
                sql.Where.And(LSAUserRightsTbl.Status, SqlWhere.Operator.Equal, "Set");
                System.Data.DataTable sqlResult = sql.ExecuteRows(0);
                if (sqlResult.Rows.Count > 0)
                    return true;

                return retVal;
            } catch (Exception e) {
                throw e;
            }
        }

        /// <summary>
        /// Unlike CheckCurrentUserPrivilege, every exception is caught and reported as false,
        /// including the one raised when UserName is null.
        /// </summary>
        public static bool CheckUserPrivilege(Framework.Db db, string UserName, string PrivName) {
            try {
                bool retVal = false;
                Framework.Sql sql = new Framework.Sql(db, LSAUserRightsTbl.ToString());
                sql.AddField(LSAUserRightsTbl.Users);
                sql.Where.And(LSAUserRightsTbl.Name, SqlWhere.Operator.Equal, PrivName);
                sql.Where.And(LSAUserRightsTbl.Status, SqlWhere.Operator.Equal, "Local");

                System.Data.DataTable sqlResult = sql.ExecuteRows(0);
                if (sqlResult != null && sqlResult.Rows.Count > 0) {
                    string[] users = sqlResult.Rows[0][0].ToString().Split(',');
                    foreach (string user in users) {
                        string tempUser = UserName;
                        if (tempUser.Contains(@".\") || tempUser.Contains(@"\")) {
                            string[] tempUserArr = UserName.Split('\\');
                            if (tempUserArr.Length > 1)
                                tempUser = tempUserArr[1];
                            else
                                tempUser = tempUserArr[0];
                        } else if (tempUser.Contains("@")) {
                            string[] tempUserArr = UserName.Split('@');
                            if (tempUserArr.Length > 1)
                                tempUser = tempUserArr[0];
                            else
                                tempUser = tempUserArr[1];
                        }
                        // Whole-name match ignoring case against the account part of each entry;
                        // an empty name never matches.
                        string entry = user.Trim();
                        // LastIndexOf gives -1 when there is no backslash, so adding 1 yields 0
                        // and the whole entry is kept; otherwise only the text after the last
                        // backslash remains.
                        entry = entry.Substring(entry.LastIndexOf('\\') + 1);
                        if (entry.Contains("@"))
                            entry = entry.Split('@')[0];
                        if (tempUser.Length > 0 && string.Equals(entry, tempUser, StringComparison.OrdinalIgnoreCase)) {
                            retVal = true;
                            break;
                        }
                    }
                }
                return retVal;
            } catch (Exception) {
                return false;
            }
        }
    }

}
