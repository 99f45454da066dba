/*
 * Health check that warns when Internet Explorer Enhanced Security Configuration is turned on for
 * a console that uses a non-embedded database. Run delegates to CheckIEEnhancedSecurity, which
 * first reads the recorded database type. Only when that type is not the embedded one and SEPMREM
 * is installed does it read a registry value and add a Warning or Ok test. Otherwise the
 * reporter's Status is set to NotApplicable and no test is added, while lookup failures become
 * NoData tests.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class RHC_IEESC : Reporter
    {
        /// <summary>
        /// Set by CheckIEEnhancedSecurity from the recorded database type; it stays false if that
        /// value can't be read.
        /// </summary>
        bool EmbeddedDb = false;

        public override string ShortName
        {
            get { return "EPConsole"; }
        }

        public override string TitleForReporting
        {
            get
            {
                return
                    "Is the Internet Explorer Enhanced Security Configuration interfering with the display of some of the information in the Alvovio Endpoint Protection Manager console?";
            }
        }

        public override Diag.Database.ProdScan.CategoryType Category
        {
            get { return Database.ProdScan.CategoryType.Health; }
        }

        public override string Overview
        {
            get { return "EPConsole_IEESC_Overview_LT"; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public RHC_IEESC()
        {
            RptTitleList.AddRange(new[]
                {
                    new RptTitle(SdRptTbl.StatusType.Ok,
                                 "EPConsole_IEESC_TitleOk_LT"),
                    new RptTitle(SdRptTbl.StatusType.Warning,
                                 "EPConsole_IEESC_TitleWarning_LT"),
                    new RptTitle(SdRptTbl.StatusType.Invalid,
                                 "EPConsole_IEESC_StatusTitle_LT")
                });
        }

        #region KB List

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb>
                    {
                        NewKb("EPConsole_IEESC_StatusTitle_LT", 0,
                            "", "TECH177561")
                    };
            }
        }

        #endregion

        public override SdCmdTbl.Status Run()
        {
            CheckIEEnhancedSecurity();
            // Returns Ok whatever the check found; the outcome is carried by the added test or by
            // Status.
            return SdCmdTbl.Status.Ok;
        }

        void CheckIEEnhancedSecurity()
        {
            try
            {
                string DBUsed = String.Empty;
                // The opened database is used only to read the DbVar and is disposed on exit; a
                // failure to open it lands in the outer catch.
                using (Db database = App.Current.Sdb.OpenDb())
                {
                    try
                    {
                        DBUsed = DbVar.Get<String>(database, "EPConsole.DBUsed");
                        // Exact, case-sensitive comparison: only the value "SQL Anywhere" counts
                        // as embedded, and any other value is treated as an external database.
                        EmbeddedDb = "SQL Anywhere".Equals(DBUsed);
                        if (!EmbeddedDb && SdProd.IsInstalled(this.Db, SdProd.ProductShortName.SEPMREM.ToString()))
                        {
                            bool esc = false;
                            StRegValue regValue = StRegValue.LookupByPath(this.Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Active Setup\Installed Components\{A509B1A7-37EF-4B3F-8CFC-4F3A74704073}", "isinstalled", SystemView.Native);
                            // Only the string "1" counts as ESC being on, and any other value
                            // gives Ok; if the lookup or the Value read throws, the inner catch
                            // reports NoData instead.
                            esc = (regValue.Value == "1");
                            if (esc)
                            {
                                AddTest(new RptTestSingleCol("IEESCStatus", SdRptTbl.StatusType.Warning, "EPConsole_IEESC_CheckIEEnhancedSecurity_Warning_LT"));
                            }
                            else
                            {
                                AddTest(new RptTestSingleCol("IEESCStatus", SdRptTbl.StatusType.Ok, "EPConsole_IEESC_CheckIEEnhancedSecurity_Ok_LT"));
                            }
                        }
                        else
                            this.Status = SdRptTbl.StatusType.NotApplicable;
                    }
                    catch (Exception)
                    {
                        // Errors that occur after the database is open (the DbVar read, the
                        // product check, the registry read) report NoData with their own message
                        // key, separate from the outer catch's key.
                        AddTest(new RptTestSingleCol("IEESCStatus", SdRptTbl.StatusType.NoData, "EPConsole_IEESC_SybaseService_NoData_LT"));
                    }
                }
            }
            catch
            {
                AddTest(new RptTestSingleCol("IEESCStatus", SdRptTbl.StatusType.NoData, "EPConsole_IEESC_NoData_LT"));
            }
        }
    }
}
