/*
 * Looks for signs that the machine needs a restart before or after installing the client. Run
 * always makes two queries on the pending updates table, one per update type text, then one
 * release-dependent registry check: the RebootRequesters subkeys for releases at or above SEP_14,
 * or the InstallRequestsReboot value for older ones. Each check adds one test, either BadStatus
 * listing what is pending or GoodStatus when nothing is found. Finally Run chooses _Title from the
 * inherited Status. The two dictionaries filled in the constructor turn the requester and reason
 * DWORDs read from the registry into display text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RPI_ChkPendingUpdates : Alvovio.Diag.Framework.Reporter
    {
        /// <summary>
        /// Returned by Title; Run resets it to either the generic key or the error key at the end
        /// of every run.
        /// </summary>
        string _Title = "EPClient_RPI_ChkPendingUpdates_Title_LT";

        public override string TitleForReporting
        {
            get { return "Does the computer need to be restarted?"; }
        }

        public override string ShortName
        {
            get { return "EPClient"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.Problem; }
        }

        public override string Overview
        {
            get { return "EPClient_RPI_ChkPendingUpdates_Overview_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string Title
        {
            get { return _Title; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                List<RptKb> RptKbs = new List<RptKb>();
                RptKbs.Add(NewKb("EPClient_RPI_ChkPendingUpdatesKBTitle_LT", RptKb.RptType.Custom, string.Empty, "TECH92413"));
                return RptKbs;
            }
        }

        public RPI_ChkPendingUpdates()
        { 
            // Requester codes 0 to 7 and reason codes 0 to 8 are the only keys. CheckRebootManager
            // looks codes up with the indexer, so a code outside these ranges throws inside its
            // try.
            RequesterIDS = new Dictionary<uint, string>
            {
                {0, "AVMan"},
                {1, "LUMan"},
                {2, "FW"},
                {3, "CMC"},
                {4, "Installer"},
                {5, "RepMgtMan"},
                {6, "ACDC"},
                {7, "An Unknow Agent"},
            };

            RebootReasons = new Dictionary<uint, string>
            {
                {0, "No reboot was required"},
                {1, "Threat remediation"},
                {2, "Product patch installation"},
                {3, "Content download installation"},
                {4, "Completed installation"},
                {5, "SPC reboot command"},
                {6, "Component malfunction"},
                {7, "Driver configuration change"},
                {8, "Unknown reason"},
            };
        }

        private Dictionary<uint, string> RequesterIDS;
        private Dictionary<uint, string> RebootReasons;

        public override SdCmdTbl.Status Run()
        {
            //If the 'Reboot Pending' flag is set in the Windows Installer database, then an update needs rebooting prior to installation
            CheckPendingUpdate("Update source file", 0);
            //If the 'Reboot Pending' flag is set in the Windows Installer database, then an update needs rebooting after installation
            CheckPendingUpdate("Application requires reboot", 1);

            // Relies on the enum order of MajorRelease: every value at or above SEP_14 takes the
            // RebootRequesters path.
            if (EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_14)
            {
                //This is specific for Versions 14 to 12.1 RU2           
                CheckRebootManager();
            }
            else
            //this applies for version 12.1 RU1 and older.
            {
                //Look for InstallRequestReboot
                CheckSEPReboot();
            }

            // Status is read after all tests are added. Any value other than GoodStatus, including
            // Warning or NoData, selects the error title.
            if (Status == SdRptTbl.StatusType.GoodStatus)
            {
                _Title = "EPClient_RPI_ChkPendingUpdates_Title_LT";
            }
            else
            {
                _Title = "EPClient_RPI_ChkPendingUpdates_TitleErr_LT";
            }

            return SdCmdTbl.Status.NoData;
        }

        private void CheckPendingUpdate(string UpdateType, int UpdateTypeI)
        {
            // A query exception is treated like an empty result, because control falls through the
            // catch to the GoodStatus block below.
            try
            {
                Sql<PendingUpdatesTbl> SqlUpdate = new Sql<PendingUpdatesTbl>(Db);
                SqlUpdate.AddField(PendingUpdatesTbl.Destination_LTH);
                SqlUpdate.Where.And(PendingUpdatesTbl.UpdateType_LTH, SqlWhere.Operator.Equal, UpdateType);
                DataTable oDataTable = SqlUpdate.ExecuteRows();

                if (oDataTable != null && oDataTable.Rows.Count > 0)
                {
                    string sType;
                    // UpdateTypeI picks only the wording: 0 comes from Run's first call, and any
                    // other value is treated like 1.
                    if (UpdateTypeI == 0)
                    {
                        sType = "SysRebootForUpdate_LT";
                    }
                    else
                    {
                        sType = "SysRebootWinAgentUpdate_LT";
                    }
                    RptTestMultipleCol test = new RptTestMultipleCol("ChkPendingupdatesAgent", sType, new List<TestColHeader> { new TestColHeader("PendingUpdatesFor_LT") });
                    foreach (DataRow row in oDataTable.Rows)
                    {
                        // row[0] is Destination, the only field selected, so each pending
                        // destination becomes one BadStatus row.
                        test.AddTestRow(new TestRow(SdRptTbl.StatusType.BadStatus, row[0].ToString()));
                    }
                    AddTest(test);
                    // Returning here keeps the GoodStatus test below from also being added for
                    // this update type.
                    return;
                }
            }
            catch (Exception err)
            {
                string e = err.Message;
            }
            {
                // Reached when the table was null, had no rows, or the query threw. For example,
                // Run's second call with no matching rows adds test2 as GoodStatus.
                string sDescription;
                if (UpdateTypeI == 0)
                {
                    sDescription = "EPClient_RPI_ChkPendingUpdates_test1_LT";
                }
                else
                {
                    sDescription = "EPClient_RPI_ChkPendingUpdates_test2_LT";
                }
                this.AddTest(new RptTestSingleCol("ChkPendingupdatesAgent", SdRptTbl.StatusType.GoodStatus, sDescription));
            }
        }

        //This is specific for SEP14 to 12.1 RU2
        private void CheckRebootManager()
        {
            //Check the Registry for the RebootManger
            try
            {
                RegPath rebootPath = new RegPath("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\RebootMgr\\RebootRequesters");
                var regKey = StRegKey.LookupByPath(Db, rebootPath);
                // When the key is absent no exception occurs, and control still reaches the
                // GoodStatus test3 block below.
                if (StRegKey.IsPresent(regKey))
                {
                    RptTestMultipleCol test = new RptTestMultipleCol("ChkPendingupdatesSEP", "SEPComponentRebootReq_LT", new List<TestColHeader> { new TestColHeader("SEPComponent_LT"), new TestColHeader("RebootReason_LT"), new TestColHeader("Pendingfrom_LT") });
                    foreach (StRegKey subitem in regKey.GetSubkeys())
                    {
                        string[] data = subitem.Name.Split(':');
                        // Subkey names are expected to have seven colon-separated parts. The first
                        // six are parsed as year, month, day, hour, minute and second in local
                        // time, and the seventh is not used. Names with any other number of parts
                        // are skipped without a row.
                        if (data.Length == 7)
                        {
                            // Int16.Parse throws on a non-numeric part, and DateTime throws on an
                            // out-of-range one. Either exception ends the whole loop in the catch
                            // below, and the partly filled test is not added.
                            DateTime dTime = new DateTime(Int16.Parse(data[0]), Int16.Parse(data[1]), Int16.Parse(data[2]), Int16.Parse(data[3]), Int16.Parse(data[4]), Int16.Parse(data[5]), DateTimeKind.Local);
                            var RequesterID = subitem.GetValue("RequesterID");
                            string RID = this.RequesterIDS[(uint)RequesterID.DwordValue];
                            var RebootReason = subitem.GetValue("RebootReason");
                            string RReason = this.RebootReasons[(uint)RebootReason.DwordValue];

                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.BadStatus, RID, RReason, dTime.ToString()));
                        }
                    }
                    // Added even when no subkey had seven parts, in which case it has no rows; the
                    // return then skips the GoodStatus block.
                    this.AddTest(test);
                    return;
                }
            }
            catch (System.Exception)
            {
            }
            {
                // string.Format with no arguments returns the key unchanged.
                string sDescription = string.Format("EPClient_RPI_ChkPendingUpdates_test3_LT");
                this.AddTest(new RptTestSingleCol("ChkPendingupdatesAgent", SdRptTbl.StatusType.GoodStatus, sDescription));
            }

        }

        //this applies for version 12.1 RU1 and older.
        private void CheckSEPReboot()
        {
            // Unlike the other checks, this method has no try, so an exception from this lookup
            // propagates out of Run.
            RegPath rebootPath = new RegPath("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC\\install");
            var iSRebootValue = StRegValue.LookupByPath(Db, rebootPath, "InstallRequestsReboot");

            // A null Value means InstallRequestsReboot is absent. That case is reported like any
            // value other than 1: GoodStatus with test4.
            if (iSRebootValue.Value != null)
            {
                if (iSRebootValue.DwordValue == 1)
                {
                    string sDescription = "EPClient_RPI_ChkPendingUpdates_test5_LT";
                    this.AddTest(new RptTestSingleCol("ChkPendingupdatesAgent", SdRptTbl.StatusType.BadStatus, sDescription));
                    return;
                }
                else
                {
                    string sDescription = "EPClient_RPI_ChkPendingUpdates_test4_LT";
                    this.AddTest(new RptTestSingleCol("ChkPendingupdatesAgent", SdRptTbl.StatusType.GoodStatus, sDescription));
                    return;
                }

            }
            {
                string sDescription = "EPClient_RPI_ChkPendingUpdates_test4_LT";
                this.AddTest(new RptTestSingleCol("ChkPendingupdatesAgent", SdRptTbl.StatusType.GoodStatus, sDescription));
            }

        }
    }
}
