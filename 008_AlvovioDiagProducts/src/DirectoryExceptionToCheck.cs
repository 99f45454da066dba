/*
 * Decides whether a directory exclusion is covered by built-in exclusions stored in the report
 * database or by user exclusions read from registry rows in that database, and adds a warning or
 * error test row to the report. IsSEPException expands the configured value and runs a direct or
 * contained match, depending on IncludeSubDirs. If nothing matched, it walks up the parent
 * directories, and if the walk also finds nothing, it records an unmatched error.
 * CheckUserExceptions compares a path against the list built by LoadUserExceptions. Exceptions
 * raised while checking or loading go to the crash log instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Directory-type exclusion check; the constructor fixes the type and makes subdirectory
    /// coverage the default.
    /// </summary>
    public class DirectoryExceptionToCheck : ExceptionToCheck
    {
        /// <summary>
        /// Chooses between a contained and a direct built-in match, and is passed to
        /// CheckUserExceptions as its SubDir flag.
        /// </summary>
        public bool IncludeSubDirs {
            get;
            set;
        }

        public DirectoryExceptionToCheck()
            : base()
        {
            // The string form of this type is the type key passed to every EPClientException
            // lookup below.
            base.ExcType = ExceptionType.Directory;
            IncludeSubDirs = true;
        }
        public override void IsSEPException(RptExceptions rptExceptions)
        {
            try {
                bool isMatched = false;
                bool IsUserExcpetion = false;

                // ExpandedValue is set first because every later lookup and report message uses it
                // rather than the raw Value.
                base.ExpandedValue = Expand.Value(rptExceptions.Db, base.ExpandByType, base.Value);
                if (IncludeSubDirs) {
                    // check the value and it's subdirs include or not

                    // Check whether the item is present in EpClientExceptions table which handles Alvovio's internal exclusions.
                    isMatched = EPClientException.IsContainedMatch(rptExceptions.Db, base.ExpandedValue, base.ExcType.ToString());
                    // TestUserExceptions is inherited; when it is false, only the built-in
                    // exclusion table is consulted.
                    if (TestUserExceptions) {
                        IsUserExcpetion = CheckUserExceptions(base.ExpandedValue, IncludeSubDirs, rptExceptions);
                    }
                    if (isMatched || IsUserExcpetion) {
                        rptExceptions.AddTest(new RptTestSingleCol("IsSEPException", SdRptTbl.StatusType.Warning, LtString.Format("RptExceptions_Folder_MatchWithSubDirs_LT", this.ExpandedValue)));
                    }


                } else {
                    // only check the value, but not subdirs

                    // Check whether the item is present in EpClientExceptions table which handles Alvovio's internal exclusions.
                    isMatched = EPClientException.IsDirectMatch(rptExceptions.Db, base.ExpandedValue, base.ExcType.ToString());
                    if (TestUserExceptions) {
                        IsUserExcpetion = CheckUserExceptions(base.ExpandedValue, IncludeSubDirs, rptExceptions);
                    }
                    if (isMatched || IsUserExcpetion) {
                        rptExceptions.AddTest(new RptTestSingleCol("IsSEPException", SdRptTbl.StatusType.Warning, LtString.Format("RptExceptions_Folder_MatchWithoutSubDirs_LT", base.ExpandedValue)));
                    }
                }

                // Reached only when neither the built-in check nor the user check above matched
                // the path itself, so parent directories are tried next.
                if (isMatched == false && IsUserExcpetion == false) {
                    string strLocalPath = base.ExpandedValue;
                    int resultCount = 0;
                    // The walk stops when no backslash remains or once a built-in or user match
                    // has been found at some level.
                    // Example: "C:\A\B" checks "C:\A", then "C:".
                    while ((resultCount = strLocalPath.LastIndexOf(@"\")) != -1 && (isMatched == false && IsUserExcpetion == false)) {
                        strLocalPath = strLocalPath.Remove(resultCount);
                        // At each parent level, a contained match adds a warning and a contained
                        // mismatch adds an error; either one sets isMatched and ends the walk.
                        if (EPClientException.IsContainedMatch(rptExceptions.Db, strLocalPath, base.ExcType.ToString())) {
                            rptExceptions.AddTest(new RptTestSingleCol("IsSEPException", SdRptTbl.StatusType.Warning, LtString.Format("RptExceptions_Folder_ContainedMatch_LT", this.ExpandedValue)));
                            isMatched = true;
                        } else if (EPClientException.IsContainedMisMatch(rptExceptions.Db, strLocalPath, base.ExcType.ToString())) {
                            rptExceptions.AddTest(new RptTestSingleCol("IsSEPException", SdRptTbl.StatusType.Error, LtString.Format("RptExceptions_Folder_ContainedMisMatch_LT", this.ExpandedValue)));
                            isMatched = true;
                        }

                        if (TestUserExceptions) {
                            // Passes the full expanded value rather than the current parent
                            // strLocalPath, so this call gets the same input on every pass of the
                            // loop.
                            IsUserExcpetion = CheckUserExceptions(this.ExpandedValue, IncludeSubDirs, rptExceptions);
                            if (IsUserExcpetion) {
                                rptExceptions.AddTest(new RptTestSingleCol("IsSEPException", SdRptTbl.StatusType.Warning, LtString.Format("RptExceptions_Folder_ContainedMatch_LT", this.ExpandedValue)));
                            }
                        }
                    }
                    // Also reached when the path had no backslash at all, so the loop body never
                    // ran.
                    if (isMatched == false && IsUserExcpetion == false) {
                        rptExceptions.AddTest(new RptTestSingleCol("IsSEPException", SdRptTbl.StatusType.Error, LtString.Format("RptExceptions_Folder_Unmatched_LT", this.ExpandedValue)));
                    }
                }

                
            }
            catch (Exception ex) {
                ex.ReportTo(ReportException.To.RptCrashLog);
            }
        }

        /// <summary>
        /// Reloads the user list on each call and returns true at the first entry equal to inPath
        /// or an ancestor of it, compared case-insensitively through ToLower. With SubDir true, the
        /// entry must also have ExcludeSubDirs set; with SubDir false, any matching entry counts.
        /// </summary>
        bool CheckUserExceptions(string inPath, bool SubDir, RptExceptions rptExceptions)
        {
            bool addException = false;
            List<UserExceptions> userExceptionsList = LoadUserExceptions(rptExceptions);
            if (userExceptionsList.Capacity > 0) {
                foreach (UserExceptions item in userExceptionsList) {
                    // The prefix test below trims trailing backslashes from the entry and appends
                    // exactly one, so "C:\A\" or "C:\A" matches "c:\a\b" but not "C:\AB".
                    if (String.IsNullOrEmpty(item.DirectoryName) == false) {
                        // compare the exact directory names 
                        // and check whether we need to check sub dirs or not.
                        if (inPath.ToLower() == item.DirectoryName.ToLower()) {
                            // When SubDir is true and the entry lacks ExcludeSubDirs, the loop
                            // continues to the prefix test and to later entries.
                            if (SubDir) {
                                if (item.ExcludeSubDirs) {
                                    addException = true;
                                    break;
                                }
                            } else {
                                addException = true;
                                break;
                            }
                        }
                        // Compare non exact directory names 
                        // and check whether we need to check sub dirs or not.
                        if (inPath.ToLower().StartsWith(item.DirectoryName.ToLower().TrimEnd('\\') + @"\", StringComparison.Ordinal)) {
                            if (SubDir) {
                                if (item.ExcludeSubDirs) {
                                    addException = true;
                                    break;
                                }
                            } else {
                                
                                addException = true;
                                break;
                            }
                        }
                    }
                }
            }
            return addException;
        }

        /// <summary>
        /// Finds registry key rows whose path contains AV\Exclusions\, then reads DirectoryName and
        /// ExcludeSubDirs under each key in the native 64-bit view. If an exception occurs, the
        /// entries collected so far are still returned.
        /// </summary>
        internal List<UserExceptions> LoadUserExceptions(RptExceptions dbAccess)
        {
            List<UserExceptions> userDirExceptionList = new List<UserExceptions>();
            try {
  
                // The SQL LIKE pattern with a leading and trailing % matches the exclusions
                // segment anywhere in the key path.
                List<RegistryKeyRow> regExceptionsKeys = new List<RegistryKeyRow>(RegistryKeyRow.LookupList(dbAccess.Db, new SqlWhere().And(RegistryKeyTbl.Path_LTH, SqlWhere.Operator.Like, @"%AV\Exclusions\%")));
                StRegValue pathExceptions;
                StRegValue subDirsExceptions;
                UserExceptions userExceptions;
                foreach (RegistryKeyRow item in regExceptionsKeys) {
                    pathExceptions = StRegValue.LookupByPath(dbAccess.Db, new RegPath(item.HiveName + @"\" + item.Path), "DirectoryName", SystemView.Native_64);
                    subDirsExceptions = StRegValue.LookupByPath(dbAccess.Db, new RegPath(item.HiveName + @"\" + item.Path), "ExcludeSubDirs", SystemView.Native_64);
                    userExceptions = new UserExceptions();
                    // Both values must be found; if either lookup returns null, the entry keeps an
                    // empty DirectoryName and is dropped below.
                    if (pathExceptions != null && subDirsExceptions != null) {
                        if (pathExceptions.IsPresent()) {
                            userExceptions.DirectoryName = pathExceptions.Value;
                        }
                        if (subDirsExceptions.IsPresent()) {
                            userExceptions.ExcludeSubDirs = subDirsExceptions.BoolValue;
                        }
                    }
                    // Only entries with a directory name are kept, so CheckUserExceptions never
                    // sees an empty name from this list.
                    if (String.IsNullOrEmpty(userExceptions.DirectoryName) == false) {
                        userDirExceptionList.Add(userExceptions);
                    }
                }
            }
            catch (Exception ex) {
                ex.ReportTo(ReportException.To.RptCrashLog);
            }
            return userDirExceptionList;
        }
    }
}
