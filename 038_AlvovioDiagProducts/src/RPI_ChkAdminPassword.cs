/*
 * Turns the stored outcome of an Administrator logon attempt into a health result. Run attaches a
 * KB entry and calls CheckAdminPassword, which reads two SdVar rows from the database. One row
 * holds the message text shown in the result, and the other holds a numeric logon result code. The
 * code decides the status, and any failure while reading or parsing ends in a single
 * internal-failure result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Products
{
    public class RPI_ChkAdminPassword : GenericReporter
    {
        protected override string ReportName
        {
            get { return "RPI_ChkAdminPassword"; }
        }

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Health; }
        }

        public override string Overview
        {
            get { return "MsftOs_RPI_CAP_Overview_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string TitleForReporting
        {
            get { return "Check that the Administrator account has a password"; }
        }

        public RPI_ChkAdminPassword()
        {
            // Registers one title key for each of the Ok, Warning and NotChecked statuses.
            RptTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.Ok, "MsftOs_RPI_CAP_TitleOk_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "MsftOs_RPI_CAP_TitleWarning_LT"),
                new RptTitle(SdRptTbl.StatusType.NotChecked, "MsftOs_RPI_CAP_Title_LT"),
            });
        }

        public override SdCmdTbl.Status Run()
        {
            AddKb("MsftOs_RPI_CAP_KB_LT", 0, "", "MsftOs_RPI_CAP_KBURL_LT");

            CheckAdminPassword();
            // The command always reports Ok. The outcome is carried only by the test added in
            // CheckAdminPassword.
            return SdCmdTbl.Status.Ok;
        }

        private void CheckAdminPassword()
        {
            try
            {
                SqlWhere var_name = new SqlWhere();
                var_name.And(SdVarTbl.Name, SqlWhere.Operator.eq, "UserAuthentication.Administrator");
                var logonStatusResultcode = Alvovio.Diag.Framework.TableRow<SdVar, SdVarTbl>.Lookup(Db, var_name);

                var_name = new SqlWhere();
                var_name.And(SdVarTbl.Name, SqlWhere.Operator.eq, "UserAuthentication.Administrator.ResultCode");
                var logonStatusResultcodeNumber = Alvovio.Diag.Framework.TableRow<SdVar, SdVarTbl>.Lookup(Db, var_name);

                // The stored value is text, and Int32.Parse turns it into the LogonStatus code. A
                // non-numeric or null value throws into the catch below.
                ScUserAuthentication.LogonStatus statusCode = (ScUserAuthentication.LogonStatus) Int32.Parse(logonStatusResultcodeNumber.Value);

                SdSystem sys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);

                // Only ERROR_LOGON_FAILURE counts as Ok, and every other code yields a Warning.
                // Both cases show the text from the first variable.
                if (statusCode == ScUserAuthentication.LogonStatus.ERROR_LOGON_FAILURE)
                {
                    AddTest(new RptTestSingleCol("ChkAdminPassword",
                       SdRptTbl.StatusType.Ok, logonStatusResultcode.Value));
                }
                else
                {
                    AddTest(new RptTestSingleCol("ChkAdminPassword",
                       SdRptTbl.StatusType.Warning, logonStatusResultcode.Value));
                }
            }
            catch (Exception)
            {
                // The exception is not logged. The result only says that no data was available.
                AddTest(new RptTestSingleCol("ChkAdminPassword",
                       SdRptTbl.StatusType.InternalScriptFailure, "MsftOs_RPI_CAP_NoData_LT"));
            }

        }
    }
}
