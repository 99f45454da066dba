/*
 * Reports whether the data file of the database named "BEDB" is within a size limit, provided that
 * database is an Express one. Run asks MsftSQL.IsDBExpress first and, if so, calls IsSizeOk, which
 * calls SetDBSize to look up the instance record and its data file. As a side effect, SetDBSize
 * stores in bIs2k8_OR_More whether the version text contains "2008 R2". That flag then selects the
 * 2008 R2 variants of the OK, Warn and Error strings, so titles are set only after the size check
 * has run. A size near the limit adds a separate Warn test alongside the main OK or Error test.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using Database = Alvovio.Help.Database;

namespace Alvovio.Diag.Products
{
    public class RHC_DBExpressSize : GenericReporter
    {
        private const string Str_SQL2k8R2 = "2008 R2";

        /// <summary>
        /// Used as the test id of every test this class adds, including the warning tests added
        /// from IsSizeOk.
        /// </summary>
        private string RptGuid = "RHC_DBExpressSize";

        /// <summary>
        /// File UID copied from the instance record in SetDBSize and used there to look up the data
        /// file.
        /// </summary>
        private long SQLDatUID;

        private string RptOK = "MsftOs_RHC_DBExpressSize_OK_LT";

        private string RptOK_2k8R2 = "MsftOs_RHC_DBExpressSize_2k8R2_OK_LT";

        private string RptError = "MsftOs_RHC_DBExpressSize_Error_LT";

        private string RptError_2k8R2 = "MsftOs_RHC_DBExpressSize_2k8R2_Error_LT";

        private string RptWarn = "MsftOs_RHC_DBExpressSize_Warn_LT";

        private string RptWarn_2k8R2 = "MsftOs_RHC_DBExpressSize_2k8R2_Warn_LT";

        private string RptInfo = "MsftOs_RHC_DBExpressSize_Info_LT";

        private string RptInternalError = "MsftOs_RHC_DBExpressSize_InternalError_LT";

        /// <summary>
        /// Written only by SetDBSize; it stays false when the instance record is not found, which
        /// selects the non-2008 R2 limit and strings.
        /// </summary>
        private bool bIs2k8_OR_More;

        public override Database.ProdScan.CategoryType Category
        {
            get
            {
                return Database.ProdScan.CategoryType.RogueHunter;
            }
        }

        public override string Problem
        {
            get
            {
                return string.Empty;
            }
        }

        public override string Overview
        {
            get
            {
                return "MsftOs_RHC_DBExpressSize_OV_LT";
            }
        }

        protected override string ReportName
        {
            get
            {
                return "RHC_DBExpressSize";
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName forName = new ObjectName(this, ShortName);
                return new List<RptKb>
                {
                    new RptKb("MsftOs_RHC_DBExpressSize_KBTitle_LT", forName, 0, "MsftOs_RHC_DBExpressSize_KBPurpose_LT", "TECH51462")
                };
            }
        }

        public RHC_DBExpressSize()
        {
            bIs2k8_OR_More = false;
        }

        /// <summary>
        /// Builds one main test and sets Status; any exception caught here becomes InternalError
        /// with the stack trace logged. Only InternalError makes the command status Error, so an
        /// oversize file still returns command status Ok.
        /// </summary>
        public override Tables.SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType statusType = SdRptTbl.StatusType.Ok;
            RptTest tst = null;

            try
            {
                // A database that is not Express yields only an Info result and skips the size
                // check entirely.
                if (MsftSQL.IsDBExpress(Db, "BEDB"))
                {
                    // IsSizeOk must run before the ternaries below read bIs2k8_OR_More, because
                    // SetDBSize sets that flag.
                    if (!IsSizeOk())
                    {
                        statusType = SdRptTbl.StatusType.Error;
                        tst = (!bIs2k8_OR_More) ? new RptTestSingleCol(RptGuid, statusType, RptError) : new RptTestSingleCol(RptGuid, statusType, RptError_2k8R2);
                    }
                    else
                    {
                        statusType = SdRptTbl.StatusType.Ok;
                        tst = (!bIs2k8_OR_More) ? new RptTestSingleCol(RptGuid, statusType, RptOK) : new RptTestSingleCol(RptGuid, statusType, RptOK_2k8R2);
                    }
                }
                else
                {
                    statusType = SdRptTbl.StatusType.Info;
                    tst = new RptTestSingleCol(RptGuid, statusType, RptInfo);
                }
            }
            catch (Exception ex)
            {
                Log(new Tables.CmdLogEntry(new ObjectName(this), Tables.SdCmdLogTbl.EntryType.ProgramFailure, ex.StackTrace));
                statusType = SdRptTbl.StatusType.InternalError;
                tst = new RptTestSingleCol(RptGuid, statusType, RptInternalError);
            }

            // Titles are added after the check so they follow bIs2k8_OR_More as IsSizeOk left it;
            // on the Info path the flag is still false from the constructor, so the non-2008 R2
            // titles are used.
            SetReportTitles();
            AddTest(tst);
            Status = statusType;

            if (statusType != SdRptTbl.StatusType.InternalError) return Tables.SdCmdTbl.Status.Ok;
            return Tables.SdCmdTbl.Status.Error;
        }

        /// <summary>
        /// Maps each status to its title key, with Unknown reusing the OK title; each call appends
        /// four entries to RptTitleList.
        /// </summary>
        private void SetReportTitles()
        {
            RptTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.Ok, (!bIs2k8_OR_More) ? RptOK : RptOK_2k8R2),
                new RptTitle(SdRptTbl.StatusType.Warn, (!bIs2k8_OR_More) ? RptWarn : RptWarn_2k8R2),
                new RptTitle(SdRptTbl.StatusType.Error, (!bIs2k8_OR_More) ? RptError : RptError_2k8R2),
                new RptTitle(SdRptTbl.StatusType.Unknown, (!bIs2k8_OR_More) ? RptOK : RptOK_2k8R2)
            });
        }

        /// <summary>
        /// Finds the instance record whose product database name equals "BEDB", records the 2008 R2
        /// flag, and returns that instance's data file, or null when no record is found. A failed
        /// record lookup is swallowed and leaves the result null. Any other exception is logged and
        /// null is returned; only an exception whose exact type is DbException is logged with
        /// prependError set to false.
        /// </summary>
        internal FileInfo SetDBSize()
        {
            FileInfo fileInfo = null;
            bool flag = false;
            try
            {
                SqlWhere w = new SqlWhere();
                w.And<string>(Tables.SqlInstVersionEditionTbl.ProductDatabaseName_LTH, SqlWhere.Operator.Eq, "BEDB");
                Tables.SqlInstVersionEdition sqlInstVersionEdition = null;
                try
                {
                    sqlInstVersionEdition = Tables.SqlInstVersionEdition.Lookup(Db, w);
                }
                catch
                {
                }

                if (sqlInstVersionEdition != null)
                {
                    // Case-insensitive substring test: text containing "2008 r2" in any case sets
                    // the flag, while text with only "2008" does not.
                    flag = sqlInstVersionEdition.SQLVersion.ToLower().Contains(Str_SQL2k8R2.ToLower());
                    SQLDatUID = sqlInstVersionEdition.SQLFileUID;
                    fileInfo = (Alvovio.Diag.Os.FileInfo)FileInfo.Lookup(Db, SQLDatUID);
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType() == typeof(DbException))
                {
                    Log(new Tables.CmdLogEntry(new ObjectName(this), Tables.SdCmdLogTbl.EntryType.ProgramFailure, ex.ToString()), prependError: false);
                }
                else
                {
                    Log(new Tables.CmdLogEntry(new ObjectName(this), Tables.SdCmdLogTbl.EntryType.ProgramFailure, ex.ToString()));
                }
            }
            // Assigned after the try, so an exception in the file lookup still keeps the flag
            // already computed, while a missing record leaves it false.
            bIs2k8_OR_More = flag;
            return fileInfo;
        }

        /// <summary>
        /// Returns true only when the data file is found and present and is under the limit. A
        /// missing record or file, or any exception, returns false, which Run reports as Error.
        /// Warn tests are added here directly, so a file near the limit yields a Warn test plus
        /// Run's OK or Error test.
        /// </summary>
        internal bool IsSizeOk()
        {
            bool flag = false;
            try
            {
                FileInfo fileInfo = SetDBSize();
                if (fileInfo != null && FileInfo.IsPresent(fileInfo))
                {
                    if (!bIs2k8_OR_More)
                    {
                        // 4294967296 bytes is 4 GiB. The warning threshold 3758096384 is 4 GiB
                        // minus 512 MiB and is exclusive, so a file of exactly 4 GiB gets both a
                        // warning and a false result.
                        if (fileInfo.Size < 4294967296L)
                        {
                            flag = true;
                        }
                        if (fileInfo.Size > 3758096384L)
                        {
                            AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.Warn, RptWarn));
                        }
                    }
                    else
                    {
                        // 10737418240 bytes is 10 GiB; the warning fires from 536870912 bytes, 512
                        // MiB, below that limit, inclusive.
                        if (fileInfo.Size < 10737418240L)
                        {
                            flag = true;
                        }
                        // Traced: 10737418240 - 536870912 = 10200547328, so a file of 10200547328
                        // bytes warns but passes, while one of 10737418240 bytes warns and fails.
                        if (fileInfo.Size >= 10737418240L - 536870912)
                        {
                            AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.Warn, RptWarn_2k8R2));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(new Tables.CmdLogEntry(new ObjectName(this), Tables.SdCmdLogTbl.EntryType.ProgramFailure, ex.ToString()));
            }
            return flag;
        }
    }
}
