/*
 * Reports whether the DioLogAll value under the key in SYVENOR_REGKEY_BEDBUG is set to all ones,
 * adding a single test inside a database transaction. A DWORD of UInt32.MaxValue yields Error and
 * any other value yields Ok. An exception during the lookup or read yields an Ok test carrying the
 * no-data message.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Database = Alvovio.Help.Database;

namespace Alvovio.Diag.Products
{
    public class RHC_DeviceMediaDebugStatus : Reporter
    {
        private const string SYVENOR_REGKEY_BEDBUG = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec for Windows\adamm";

        protected override bool AddNameToSource { get { return true; } }

        public override string ShortName { get { return "BE_MS"; } }

        public override Database.ProdScan.CategoryType Category
        {
            get { return Database.ProdScan.CategoryType.RogueHunter; }
        }

        public override string Overview
        {
            get { return "RHC_DMDS_OV_LT"; }
        }

        public override String Problem
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Error and InternalError each get their own title; every other status, including Warn and
        /// NotApplicable, gets the OK title.
        /// </summary>
        public override String Title
        {
            get
            {
                if (Status == Tables.SdRptTbl.StatusType.Error)
                {
                    return "RHC_DMDSTitleErr_LT";
                }
                else if (Status == Tables.SdRptTbl.StatusType.InternalError)
                {
                    return "RHC_DMDSTitleNoData_LT";
                }
                else
                {
                    return "RHC_DMDSTitleOk_LT";
                }
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName overviewForName = new ObjectName(this, ShortName);
                return new List<RptKb>
                {
                    new RptKb("RHC_DMDS_KBTitle_LT", overviewForName, 0, "", "TECH73648")
                };
            }
        }

        public override Tables.SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);
            TestDebugStatus();
            Sql.TransactionEnd(Db);
            return Tables.SdCmdTbl.Status.Ok;
        }

        private void TestDebugStatus()
        {
            try
            {
                RegPath RegKeyPath = new RegPath(SYVENOR_REGKEY_BEDBUG);

                StRegValue szRegValue = StRegValue.LookupByPath(Db, RegKeyPath, "DioLogAll", SystemView.Default);

                // Only the exact value 0xFFFFFFFF counts, so 1 or 0xFFFF reports Ok. Reading
                // DwordValue on a null result would throw, and the catch below turns that into the
                // no-data test.
                if (szRegValue.DwordValue == UInt32.MaxValue)
                {
                    AddTest(new RptTestSingleCol("DeviceMediaDebugStatus", Tables.SdRptTbl.StatusType.Error, "RHC_DMDSTitleErr_LT"));
                }
                else
                {
                    AddTest(new RptTestSingleCol("DeviceMediaDebugStatus", Tables.SdRptTbl.StatusType.Ok, "RHC_DMDSTitleOk_LT"));
                }
            }
            catch (Exception)
            {
                // A failed read is added with Ok status and the no-data message, so it is not
                // reported as an error.
                AddTest(new RptTestSingleCol("DeviceMediaDebugStatus", Tables.SdRptTbl.StatusType.Ok, "RHC_DMDSTitleNoData_LT"));
            }
        }
    }
}
