/*
 * Queries the local computer's directory object name in each of nine name formats on a thread
 * pool, stores the non-empty results as OS variables and registers a sorted grid view over them.
 * Run wraps the whole collection in one database transaction. AddUserNames queues one
 * AddUserNameFormat call per format. Each worker calls the native GetComputerObjectName wrapper
 * and appends a (format, name) pair to the shared _ComputerObjectNames list under its lock. The
 * calling thread polls the pool, advancing progress and checking for cancellation, then writes the
 * pairs and the view once every worker has finished.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    public class ScUserNames : Collector
    {
        // UserNameFormats listed at:
        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/secauthn/security/extended_name_format_constants.asp
        enum UserNameFormats
        {
            // Fully Qualified Distinguished Name (FQDN).
            NameFullyQualifiedDN = 1,

            // SAM Compatible (SAM-Account-Name).
            NameSamCompatible = 2,

            // Display Name.
            NameDisplay = 3,

            // Enterprise unique identifier for the directory object(e.g. {4fa050f0-f561-11cf-bdd9-00aa003a77b6}).
            NameUniqueId = 6,

            // Canonical name of the directory object.
            NameCanonical = 7,

            // User logon name of the directory object.
            NameUserPrincipal = 8,

            // Canonical name of the directory object including the domain portion of the name
            NameCanonicalEx = 9,

            // Service Principal name of the directory object.
            NameServicePrincipal = 10,

            // DNS domain name and the SAM account name of the directory object.
            NameDnsDomain = 12,
        }

        /// <summary>
        /// Filled by pool workers while the polling loop reads it, so every access locks on the
        /// list itself; pairs appear in completion order, not enum order.
        /// </summary>
        private LinkedList<KeyValuePair<int, string>> _ComputerObjectNames;

        /// <summary>
        /// Fills lpNameBuffer and takes the buffer size in lpnSize; the wrapper below treats a
        /// false return as no name for that format.
        /// </summary>
        [DllImport("secur32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetComputerObjectName(
            [In] int NameFormat,
            [Out] StringBuilder lpNameBuffer,
            [In, Out] ref int lpnSize);

        /// <summary>
        /// Same buffer contract as GetComputerObjectName, but names the calling user rather than
        /// the computer account; only the GetUserName wrapper calls it.
        /// </summary>
        [DllImport("secur32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetUserNameEx(
            [In] int NameFormat,
            [Out] StringBuilder lpNameBuffer,
            [In, Out] ref Int32 lpnSize);

        public override SdCmdTbl.Status Run()
        {
            // All variable rows and the grid view below are written inside this single
            // transaction.
            Sql.TransactionBegin(Db);
            AddUserNames();
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.EXECUTOR_COMPLETED_SUCCESS;
        }

        private void AddUserNames()
        {
            // One OsVar instance is reused for every row; Name and Value are overwritten before
            // each Write.
            OsVar Variable = new OsVar();

            // registry lookup not at the present time possible so set to tell
            // later read routines that this is file system derived data
            Variable.SystemView = SystemView.NATIVE;

            // Nine formats, so the progress range is 9 with a step of 1, one increment per
            // collected result.
            int Count = Enum.GetValues(typeof(UserNameFormats)).Length;
            ResetProgress(Alvovio.Help.ProgressModeType.INDETERMINATE, 
                          Framework.App.Current.ProgressSubItem.Operation,
                          Count, 1);

            _ComputerObjectNames = new LinkedList<KeyValuePair<int, string>>();

            // Nine workers, one per format, so every query can run at once.
            SymThreadPool Pool = new SymThreadPool(9);

            foreach (int Format in Enum.GetValues(typeof(UserNameFormats)))
            {
                // Copies the loop value so each delegate captures its own format instead of a
                // variable shared across iterations.
                int threadlocal_value = Format;


                Pool.Begin(delegate(SymThreadPool p)
                {
                    AddUserNameFormat(threadlocal_value);
                });
            }

            try
            {
                // Counts results already reported to progress and persists across polls, so each
                // result is counted once; for example, 3 results at the first poll give 3
                // increments and 5 at the next give 2 more.
                int i = 0;

                // Wait returns false after 250 ms while workers are still running, which gives a
                // cancellation check and a progress update about four times a second.
                while (!Pool.Wait(250))
                {
                    CheckForCancel();

                    lock (_ComputerObjectNames)
                    {
                        for (; i < _ComputerObjectNames.Count; i++)
                        {
                            IncrementProgress();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Stops outstanding workers before the cancellation propagates, so no results are
                // written.
                Pool.Cancel();
                throw;
            }

            lock (_ComputerObjectNames)
            {
                foreach (KeyValuePair<int, string> pair in _ComputerObjectNames)
                {
                    Variable.VarType = OsVarTbl.VarType.USER_OBJECT_NAME;

                    // Failed lookups were stored as empty strings, so formats the machine cannot
                    // supply produce no row.
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        Variable.Value = pair.Value;

                        // The row name is the enum member name plus _LT, for example
                        // NameDisplay_LT for format 3, passed through Translate.
                        Variable.Name = Alvovio.Help.LtStringEx.Translate(
                            Enum.GetName(typeof(UserNameFormats), pair.Key) + "_LT", null, null);

                        Variable.Write(Db);
                    }
                }
            }

            Sql sql = new Sql(Db, OsVarTbl.ToString());

            sql.AddFields(OsVarTbl.Name_LTH, OsVarTbl.Value_LTH);
            sql.AddOrderBy(OsVarTbl.Name_LTH, Sql.OrderBy.ASCENDING);
            // Selects rows whose type text is UserObjectName_LT, ordered by name so the grid does
            // not depend on the order in which workers finished.
            sql.Where.And<string>(OsVarTbl.Type_LTHD, SqlWhere.Operator.EQUALS,
                "UserObjectName_LT");

            new ScGridView(sql, Source, "Os_LT\\User_LT\\UserNames_LT").Write(Db);
        }

        private void AddUserNameFormat(int format)
        {
            // Runs on a pool thread; the native call happens outside the lock, so workers
            // serialize only on the append.
            string computerObjectName = GetComputerObjectName(format);

            lock (_ComputerObjectNames)
            {
                _ComputerObjectNames.AddLast(new KeyValuePair<int, string>(format, computerObjectName));
            }
        }

        internal static string GetComputerObjectName(int Format)
        {
            // Uses a 1024-character buffer whose capacity is passed as the in/out size; a false
            // return for any reason yields an empty string rather than an error.
            StringBuilder sb = new StringBuilder(1024);
            int iResult = sb.Capacity;

            if (!GetComputerObjectName(Format, sb, ref iResult))
            {
                return string.Empty;
            }

            return sb.ToString();
        }

        internal static string GetUserName(int Format)
        {
            // Same buffer handling as GetComputerObjectName: 1024 characters, and an empty string
            // whenever GetUserNameEx returns false.
            StringBuilder sb = new StringBuilder(1024);
            int iResult = sb.Capacity;

            if (!(GetUserNameEx(Format, sb, ref iResult)))
            {
                return string.Empty;
            }

            return sb.ToString();
        }
    }
}
