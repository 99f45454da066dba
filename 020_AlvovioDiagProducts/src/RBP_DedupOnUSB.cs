/*
 * Checks whether the PDDE database, storage and log locations configured for this machine sit on
 * USB-attached drives, and skips the report when the PDDE feature is not installed. Run calls
 * CheckDebupOnUSB, which reads the PDDE configuration rows whose server name matches
 * Environment.MachineName and passes each path to AttachedToUSB. AttachedToUSB cuts a path to its
 * first three characters, looks that drive up in the FsDrive table and reads its bus type. Each
 * checked path yields one Pass or Fail test row, and any USB hit makes the result Fail. An
 * unexpected exception turns the result into Error and adds an internal-error test.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RBP_DedupOnUSB : Reporter
    {
        /// <summary>
        /// Text keys used when adding tests; RptGuid is the test id shared by every row this report
        /// adds.
        /// </summary>
        string RptGuid = "RBP_DedupOnUSB";
        /// <summary>
        /// RptFMT is formatted with three arguments: the location key (dbPath, StorePath or
        /// LogPath), the drive root, and the bus type name.
        /// </summary>
        string RptFMT = "DeduponUSB_Param_OK_LT";
        string dbPath = "DeduponUSB_DatabasePath_LT";
        string StorePath = "DeduponUSB_StoragePath_LT";
        string LogPath = "DeduponUSB_LogPath_LT";
        string RptInternalError = "RBP_DedupOnUSB_InternalError_LT";
        string _Title = "RBP_DedupOnUSB_Title_LT";

        protected override bool AddNameToSource
        {
            get { return true; }
        }

        public override string ShortName
        {
            get { return "BE_MS"; }
        }

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.BackupandRestore; }
        }

        public override string Overview
        {
            get { return "RBP_DedupOnUSB_OV_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string Title
        {
            get { return _Title; }
        }

        #region Report Creation
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName src = new ObjectName(this, ShortName);
                return new List<RptKb>() { 
					new RptKb("RBP_DedupOnUSB_KBTitle_LT",src, 0, "RBP_DedupOnUSB_KBPurpose_LT","TECH143402")
				};
            }
        }
        #endregion

        public override Tables.SdCmdTbl.Status Run()
        {
            // Without the PDDE feature there is nothing to check, so the report is marked Skip and
            // the command still succeeds.
            bool PddeInstalled = new RHC_PDDE_Postgresql().PDDEFeatureInstalled();
            if (!PddeInstalled)
            {
                this.Status = Tables.SdRptTbl.StatusType.Skip;
                return Tables.SdCmdTbl.Status.Success;
            }

            Tables.SdRptTbl.StatusType retstatus = Tables.SdRptTbl.StatusType.Pass;

            // Check that the Database, Storage and Log locations are not on USB drives.
            retstatus = CheckDebupOnUSB();
            // Only Error from the check fails the command; a Fail finding (a path on USB) still
            // returns Success.
            return (retstatus != Tables.SdRptTbl.StatusType.Error) ? Tables.SdCmdTbl.Status.Success : Tables.SdCmdTbl.Status.Fail;
        }
        
        internal Tables.SdRptTbl.StatusType CheckDebupOnUSB()
        {
            Tables.SdRptTbl.StatusType status = Tables.SdRptTbl.StatusType.Pass;
            try
            {
                // The server name is matched with IsLike against the local machine name, so only
                // configurations for this host are checked.
                SqlWhere where = new SqlWhere();
                where.And(Tables.BEDB_PDDEConfigTbl.BEDB_PDDEConfig_ServerName_LTH, SqlWhere.Operator.IsLike, Environment.MachineName);
                List<BEDB_PDDEConfig> DeDuplicationConfigs = new List<BEDB_PDDEConfig>(BEDB_PDDEConfig.LookupList(Db, where));

                foreach (BEDB_PDDEConfig entryCfg in DeDuplicationConfigs)
                {

                    // DeviceType is reused across the three checks; each AttachedToUSB call
                    // overwrites it.
                    string DeviceType = string.Empty;
                    // The length guard covers only DatabasePath, because Remove(3) needs at least
                    // three characters. A configuration with a shorter database path is skipped
                    // entirely. A StoragePath or LogPath shorter than three characters makes
                    // Remove(3) below throw, and the catch turns that into Error.
                    if (entryCfg.DatabasePath.Length >= 3)
                    {
                        if (AttachedToUSB(entryCfg.DatabasePath, out DeviceType))
                        {
                            AddTest(new RptTestSingleCol(RptGuid, Tables.SdRptTbl.StatusType.Fail, LtString.Format(RptFMT,
                                dbPath, entryCfg.DatabasePath.Remove(3), DeviceType)));
                            // Fail stays set: a later Pass row does not reset status.
                            status = Tables.SdRptTbl.StatusType.Fail;
                        }
                        else
                        {
                            AddTest(new RptTestSingleCol(RptGuid, Tables.SdRptTbl.StatusType.Pass, LtString.Format(RptFMT,
                                dbPath, entryCfg.DatabasePath.Remove(3), DeviceType)));
                        }

                        if (AttachedToUSB(entryCfg.StoragePath, out DeviceType))
                        {
                            AddTest(new RptTestSingleCol(RptGuid, Tables.SdRptTbl.StatusType.Fail, LtString.Format(RptFMT,
                                StorePath, entryCfg.StoragePath.Remove(3), DeviceType)));
                            status = Tables.SdRptTbl.StatusType.Fail;
                        }
                        else
                        {
                            AddTest(new RptTestSingleCol(RptGuid, Tables.SdRptTbl.StatusType.Pass, LtString.Format(RptFMT,
                                StorePath, entryCfg.StoragePath.Remove(3), DeviceType)));
                        }

                        if (AttachedToUSB(entryCfg.LogPath, out DeviceType))
                        {
                            AddTest(new RptTestSingleCol(RptGuid, Tables.SdRptTbl.StatusType.Fail, LtString.Format(RptFMT,
                                LogPath, entryCfg.LogPath.Remove(3), DeviceType)));
                            status = Tables.SdRptTbl.StatusType.Fail;
                        }
                        else
                        {
                            AddTest(new RptTestSingleCol(RptGuid, Tables.SdRptTbl.StatusType.Pass, LtString.Format(RptFMT,
                                LogPath, entryCfg.LogPath.Remove(3), DeviceType)));
                        }
                    }                    
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop. Tests already added stay in place, and an
                // internal-error test is appended with status Error.
                status = Tables.SdRptTbl.StatusType.Error;
                Log(new Tables.CmdLogEntry(new ObjectName(), Tables.SdCmdLogTbl.EntryType.Exception, e.ToString()));
                AddTest(new RptTestSingleCol(RptGuid, status, RptInternalError));
            }
            return status;
        }

        internal bool AttachedToUSB(string inDrive, out string DeviceType)
        {
			bool retval = false;
			// Defaults to Unknown so callers get a bus type name even when no drive row is read.
			DeviceType = Framework.BusType.Unknown.ToString();
			Tables.FsDrive drive = null;
			try
            {
                // Matches the drive table against the first three characters of the path with
                // IsLike, for example "E:\".
                SqlWhere where = new SqlWhere();
                where.And(Tables.FsDriveTbl.Name_LTH, SqlWhere.Operator.IsLike, inDrive.Remove(3));
                drive = Tables.FsDrive.Lookup(Db, where);
            }
            catch (NullReferenceException) { }
            catch (Exception e)
            {
                Log(new Tables.CmdLogEntry(new ObjectName(), Tables.SdCmdLogTbl.EntryType.Exception, "AttachedToUSB Exception Caught: " + e.ToString()));
            }

            // drive stays null when the lookup threw; a NullReferenceException, such as one from a
            // null inDrive, is ignored without logging. The path then counts as not on USB, with
            // DeviceType left as Unknown.
            if (drive != null)
            {
				DeviceType = drive.BusType.ToString();
				// Only the Usb bus type counts as attached; other types still report their name
				// through DeviceType.
				retval = (drive.BusType == Framework.BusType.Usb);
            }

            return retval;
        }
    }
}
