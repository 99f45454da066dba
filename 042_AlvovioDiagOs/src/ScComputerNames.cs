using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;

using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Displays information about the various computer names that a computer might have.
    /// </summary>
    public class ScComputerNames : Collector
    {
        #region Enums

        /// <summary>
        /// The values run from 0 to 7 in declared order. They are passed straight to
        /// GetComputerNameEx as the format code, so reordering or inserting members changes what is
        /// queried.
        /// </summary>
        private enum ComputerNameFormats : int
        {
            ComputerNameNetBIOS,
            ComputerNameDnsHostname,
            ComputerNameDnsDomain,
            ComputerNameDnsFullyQualified,
            ComputerNamePhysicalNetBIOS,
            ComputerNamePhysicalDnsHostname,
            ComputerNamePhysicalDnsDomain,
            ComputerNamePhysicalDnsFullyQualified,
        };

        #endregion

        #region Public methods

        /// <summary>
        /// Run the collector.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);
            AddComputerNames();
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.Okay;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Create os variables in the database that are the different types of
        /// computer names in the ComputerNameFormats enum.  Then write a view.
        /// </summary>
        private void AddComputerNames()
        {
            // Write the computer name variables.
            var os                      = new OsVar();
            os.SystemView               = SystemView.TargetOs;
            os.VarType                  = OsVarTbl.VarType.ComputerName;
            // Enum values are boxed, and unboxing them as int works because the enum is backed by
            // int.
            foreach (int format in Enum.GetValues(typeof(ComputerNameFormats)))
            {
                string computerName     = GetComputerName((int)format);
                if (!String.IsNullOrEmpty(computerName))
                {
                    // The display name is the enum member name with "_LT" appended, then
                    // translated. Renaming a member changes the stored name.
                    os.Name             = LtStringEx.Translate(Enum.GetName(typeof(ComputerNameFormats), format) + "_LT");
                    os.Value            = computerName;
                    os.Write(Db);
                }
            }

            // Write a view of the collected os variables.
            {
                Sql sql = new Sql(Db, OsVarTbl.ToString());
                sql.AddFields(
                        OsVarTbl.Name_LTH,
                        OsVarTbl.Value_LTH
                    );
                sql.AddOrderBy(OsVarTbl.Name_LTH, Sql.OrderBy.Ascending);
                // Filters on the ComputerName type so that other OS variables in the same table
                // stay out of this view.
                sql.Where.And(OsVarTbl.Type_LTHD, SqlWhere.Operator.Equal, "ComputerName_LT");
                new ScGridView(sql, Source, "Os_LT\\User_LT\\ComputerNames_LT").Write(Db);
            }
        }


        /// <summary>
        /// Use the microsoft api to get the computer name in a specified format.
        /// </summary>

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetComputerNameEx(
            [In] int NameFormat,
            [Out] StringBuilder lpNameBuffer,
            [In, Out] ref int lpnSize
            );

        private static string GetComputerName(int Format)
        {
            // The buffer holds MAX_PATH characters. A name longer than that makes the call fail,
            // and the format is then skipped.
            StringBuilder sb = new StringBuilder((int)WinDef.MAX_PATH);
            int Size = sb.Capacity;
            // On failure an empty string is returned, so AddComputerNames writes no variable for
            // that format.
            if (!GetComputerNameEx(Format, sb, ref Size))
            {
                return string.Empty;
            }
            return sb.ToString();
        }

        #endregion
    }
}
