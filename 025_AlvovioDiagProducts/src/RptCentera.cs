/*
 * Builds the Centera section of the report from EVCenteraVar records already stored in the
 * database, one test line per configured server. RunTests calls ReadDBVar to fill the test
 * collection and wraps it in a single ChkCentera result, whose status comes from those tests.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Products
{
    public class RptCentera
    {
        private Db Database;
        private TestsSingleCol tests;

        public RptCentera(Db db)
		{
            Database = db;
            tests = new TestsSingleCol(true);
		}

        public TestResult RunTests()
        {
            ReadDBVar();

            return new TestResult("ChkCentera", tests.Status, "CENTERAHEADER_LT", tests);
        }
        
        private void ReadDBVar()
        {
            try
            {
                // Selects stored variable classes whose Source is the EVCenteraVar type's full
                // name, then loads each one as an EVCenteraVar by its row id.
                ICollection<SdVarClass> CenClassList = SdVarClass.LookupList(Database, new SqlWhere("Source='" + typeof(EVCenteraVar).FullName + "'"));
                if (CenClassList != null && CenClassList.Count > 0)
                {
                    foreach (SdVarClass cenSrv in CenClassList)
                    {
                        EVCenteraVar cenSvr = (EVCenteraVar)SdVarClass.Lookup(Database, cenSrv.RowId, App.Current.ExecutionDir);
                        // Records with an empty server name add no test at all, so a list holding
                        // only such records yields an empty section.
                        if (!string.IsNullOrEmpty(cenSvr.CenteraServer))
                        {
                            // An empty result for a named server gives a Warning that the state is
                            // unknown.
                            if (!string.IsNullOrEmpty(cenSvr.CenteraServerResult))
                            {
                                // A result containing "not accessible" gives a Warning naming the
                                // server. Any other non-empty result is reported as Information that
                                // shows the result text.
                                if (cenSvr.CenteraServerResult.Contains("not accessible"))
                                {
                                    tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("EMCNOACCESS_LT", cenSvr.CenteraServer), TextCell.WrapType.Never);
                                }
                                else { tests.AddTest(SdRptTbl.StatusType.Information, LtString.Format("EMCACCESS_LT", cenSvr.CenteraServerResult), TextCell.WrapType.Never); }
                            }
                            else { tests.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("EMCUNKNOWN_LT", cenSvr.CenteraServer), TextCell.WrapType.Never); }
                        }
                    }
                }
                else
                {
                    // No stored Centera records at all.
                    tests.AddTest(SdRptTbl.StatusType.Information, "EMCNOIP_LT", TextCell.WrapType.Never);
                }
            }
            catch (Exception e)
            {
                // Errors are logged, not thrown; RunTests still returns the tests added before the
                // failure.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message).Write(Database);
            }
        }
        
	}
}
