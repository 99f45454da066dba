using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using System;
using SdRptTbl = Alvovio.Diag.Tables.SdRptTbl;
using SdCmdLogTbl = Alvovio.Diag.Tables.SdCmdLogTbl;
using StRegValueExtension = Alvovio.Diag.Os.StRegValueExtension;

namespace Alvovio.Diag.Products
{
/// <summary>
/// Report to check if debugging has been turned on in the registry
/// </summary>
    public class SYVENOR_DebugOn : ParameterizedReporter
    {
        private string RptGuid = "SYVENOR_DebugOn";
		private string RptOK = "SYM_DebugOK_LT";
		private string RptERR = "SYM_DebugERR_LT";
        private string RptOKFmt = "SYM_DebugOKFMT_LT";
        private string RptERRFmt = "SYM_DebugERRFMT_LT";
        private string DebugOnErrFmt = "DebugOnErrFmt_LT";
        private string DebugOnOKFmt  = "DebugOnOKFmt_LT";
        private string DebugOnErr    = "DebugOnErr_LT";
        private string DebugOnOK     = "DebugOnOK_LT";		
        private string DebugLevelDifferentOK = "DebugLevelDifferentOK_LT";
		private string DebugLevelDifferentERR = "DebugLevelDifferentERR_LT";
		private string DebugLevelDifferentOK_FMT = "DebugLevelDifferentOK_FMT_LT";
		private string DebugLevelDifferentERR_FMT = "DebugLevelDifferentERR_FMT_LT";
		private string SYVENOR_DebugLevelOK = "SYVENOR_DebugLevelOK_LT";
		private string SYVENOR_DebugLevelOKFMT = "SYVENOR_DebugLevelOKFMT_LT";
		private string SYVENOR_DebugLevelERR = "SYVENOR_DebugLevelERR_LT";
		private string SYVENOR_DebugLevelERRFMT = "SYVENOR_DebugLevelERRFMT_LT";

		/// <summary>
		/// Separate the report name from the reporter class name so that multiple reports can run in each reporter class.
		/// </summary>
		protected override string ReportName
		{
			get
			{
				return Name;  
			}
		}

        /// <summary>
        /// Category enumeration defined in header file of SDScan
        /// </summary>
        public override CategoryType Category
        {
            get { return CategoryType.ProdIssues; }
        }

        /// <summary>
        /// Overview
        /// Put LT in the literal text if user is supose to change this at customer
        /// lab site
        /// </summary>
        public override string Overview
        {
            get { return LTPrefix + "_Overview_LT"; }
        }

        /// <summary>
        /// Problem
        /// Put LT in the literal text if user is supose to chane this at customer
        /// lab site
        /// </summary>
        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string TitleForReporting
        {
            get { return "Check the debug state"; }
        }
       
/// <summary>
        /// Title
        /// Title of the report that will appear in Diagdata.xml
        /// Put LT in the literal text if user is supose to chane this at customer
        /// lab site
        /// </summary>
        public override string Title
        {
            get { return LTPrefix + "_Title_LT"; }
        }

        /// <summary>
        /// Show the registry values in the results
        /// </summary>
        public bool DisplayRegValues { get; set; }

        /// <summary>
        /// Debug items to check
        /// </summary>
        public List<SYVENORDebugItem> SYVENORDebugItems { get; set; }

        /// <summary>
        /// Debug module name
        /// </summary>
        public string DebugModule { get; set; }

        /// <summary>
        /// Destructor
        /// </summary>
        ~SYVENOR_DebugOn()
        {
            if (SYVENORDebugItems != null && SYVENORDebugItems.Count > 0)
            {
                SYVENORDebugItems.Clear();
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>

        public SYVENOR_DebugOn()
        {

            SYVENORDebugItems = new List<SYVENORDebugItem>();

            this.RptTitleList.AddRange(
                        new RptTitle[]
                        {
                        new RptTitle(SdRptTbl.StatusType.SD_OK, "SYVENOR_DebugOn_RPT_Title_OK_LT"),
                        new RptTitle(SdRptTbl.StatusType.SD_WARNING, "SYVENOR_DebugOn_RPT_Title_Warn_LT"),
                        new RptTitle(SdRptTbl.StatusType.SD_ERROR, "SYVENOR_DebugOn_RPT_Title_Error_LT"),
                        new RptTitle(SdRptTbl.StatusType.SD_NOTSET, "SYVENOR_DebugOn_RPT_Title_LT")
                        });
            DisplayRegValues = false;
        }

        /// <summary>
        /// InitReport
        /// </summary>
        public override void InitReport()
        {
            Name = ReportName;

            base.InitReport();
        }

        /// <summary>
        /// Method to start the test
        /// </summary>
        /// <returns></returns>
        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType oStatus = SdRptTbl.StatusType.SD_OK;

            try
            {
                foreach (SYVENORDebugItem oSYVENOR in SYVENORDebugItems)
                {
                    SdRptTbl.StatusType result = SdRptTbl.StatusType.SD_OK;
                    // An undefined status value read from configuration is reset to SD_OK, so a
                    // bad setting never raises a finding for this item.
                    if (!Enum.IsDefined(typeof(SdRptTbl.StatusType), oSYVENOR.OnErrorStatus))
                        oSYVENOR.OnErrorStatus = SdRptTbl.StatusType.SD_OK;

                    if (!Enum.IsDefined(typeof(SdRptTbl.StatusType), oSYVENOR.DefaultDebugLevelErrStatus))
                        oSYVENOR.DefaultDebugLevelErrStatus = SdRptTbl.StatusType.SD_OK;

					result = TestDebugStatus(oSYVENOR);      

                    // The first non-OK item sets the overall status; a later error replaces it.
                    if (result != SdRptTbl.StatusType.SD_OK && (oStatus == SdRptTbl.StatusType.SD_OK || result == SdRptTbl.StatusType.SD_ERROR))
                        oStatus = result;

                }//End foreach (SYVENORDebugItem oSYVENOR in SYVENORDebugItems)
               
            }
            catch(Exception e)
            {
                Log( new CmdLogEntry(new ObjectName(this),SdCmdLogTbl.EntryType.SD_FAILURE,"Run " + e.StackTrace));
            }

            this.Status = oStatus;

            return SdCmdTbl.Status.SD_COMPLETED;
        }

        private SdRptTbl.StatusType TestDebugStatus(SYVENORDebugItem oSYVENOR)
        {
        	SdRptTbl.StatusType sResult = SdRptTbl.StatusType.SD_OK;

			try
			{
	         	string oPath; 

	         	// With ExpandBy.Default the configured key is used as a literal path; otherwise it
	         	// is expanded first, and an expansion failure yields an empty path.
	         	if (oSYVENOR.ExpandRegKeyBy != ExpandBy.Default)
	                oPath = ExpandDbgPath(oSYVENOR);
	            else
	            	oPath = oSYVENOR.RegistryKey;
	            	
				TestsMultipleCol oResults = InitMultiColRpt();
	            SdRptTbl.StatusType oDebug = SdRptTbl.StatusType.SD_OK;
				string sRptTest = string.Empty;
				string scRes = string.Empty;
				
				if(oSYVENOR.TestDebugOnValue)
				{

				// Each enabled check adds its own row to the report.
				if (IsDebugEnabled(oSYVENOR, oPath, out oDebug, out scRes))
				{
					sResult = oSYVENOR.OnErrorStatus;
					sRptTest = string.IsNullOrEmpty(oSYVENOR.DebugModule) ? LtString.Format(RptERR) : LtString.Format(RptERRFmt, oSYVENOR.DebugModule);
				}
				else
				{
					sRptTest = string.IsNullOrEmpty(oSYVENOR.DebugModule) ? LtString.Format(RptOK) : LtString.Format(RptOKFmt, oSYVENOR.DebugModule);
				}
				oResults.Rows.Add(CreateTestRow(oDebug, scRes));
				
				}

				// When both checks run, this result replaces the debug-on result and message only
				// while the debug-on check found nothing.
				if (oSYVENOR.TestDebugLevelNotDefault)
				{
					if(!IsDebugLevelDifferent(oSYVENOR, oPath, out oDebug, out scRes))
					{
						if (sResult == SdRptTbl.StatusType.SD_OK)
							sRptTest = string.IsNullOrEmpty(oSYVENOR.DebugModule) ? LtString.Format(SYVENOR_DebugLevelOK) : LtString.Format(SYVENOR_DebugLevelOKFMT, oSYVENOR.DebugModule);
					}
					else if (sResult == SdRptTbl.StatusType.SD_OK)
					{
						sResult = oSYVENOR.DefaultDebugLevelErrStatus;	
						sRptTest = string.IsNullOrEmpty(oSYVENOR.DebugModule) ? LtString.Format(SYVENOR_DebugLevelERR) : LtString.Format(SYVENOR_DebugLevelERRFMT, oSYVENOR.DebugModule);
					}
					oResults.Rows.Add(CreateTestRow(oDebug, scRes));
				}
				
				// An empty scRes means neither check ran, so no row or test is added for this
				// item.
				if (!String.IsNullOrEmpty(scRes))
				{
					oResults.Sort();
					AddTest(new TestResult(RptGuid, sResult, sRptTest, oResults));
				}

			}
			catch(Exception errs)
            {
            	// logging
                Log( new CmdLogEntry(new ObjectName(this),SdCmdLogTbl.EntryType.SD_FAILURE, "TestDebugStatus " + oSYVENOR.RegistryValue +  " " + oSYVENOR.RegValueType.ToString()  + " " + errs.StackTrace));
            }

            // If an exception was caught, the status set before the failure is returned unchanged.
            return sResult;
        }


		/// <summary>
        /// IsDebugEnabled
        /// Returns true if Debug has been enabled on the CODE
        /// </summary>
        /// <returns></returns>
        private bool IsDebugEnabled(SYVENORDebugItem oDI, string DebugPath, out SdRptTbl.StatusType oDbgStatus, out string oDbgResult)
        {
            bool err = false;

          	string oRV = string.Empty;
            try
			{
                // A missing value is not an error: err stays false and the item reports as OK,
                // with an empty value shown.
                StRegValue oTmpSRV = StRegValue.LookupByPath(Db, new RegPath(DebugPath), oDI.RegistryValue, oDI.RegistryView);

                if (StRegValueExtension.IsPresent(oTmpSRV))
                {     	
                     oRV = oTmpSRV.Value;
                	
                	// String matching is a case-insensitive substring test, so a DebugOnValue of
                	// "on" also matches "none".
                	if(oDI.RegValueType == RegValueKind.SZ && oRV.ToLower().Contains(oDI.DebugOnValue.ToLower()))
					{
						err = true;
					}
					// For MULTI_SZ any one matching entry is enough; later entries cannot clear
					// the flag.
					if(oDI.RegValueType == RegValueKind.MULTI_SZ)
					{
						foreach(string str in oTmpSRV.MultiString)
						{
							if(str.ToLower().Contains(oDI.DebugOnValue.ToLower()))
							{
								err = true;
							}
						}
					}
					
					// Every other value kind is compared as an integer, so DebugOnValue must parse
					// as Int32; otherwise Convert throws, the failure is logged, and the item
					// reports as OK.
					if(oDI.RegValueType != RegValueKind.SZ && oDI.RegValueType != RegValueKind.MULTI_SZ)
					{
						// -1 for all, 0 for none and 7 for more.
						if(oTmpSRV.IntValue == Convert.ToInt32(oDI.DebugOnValue))
						{
							err = true;
						}
					}
                }

			}
			catch(Exception errs)
            {
            	// logging
                Log( new CmdLogEntry(new ObjectName(this),SdCmdLogTbl.EntryType.SD_FAILURE, "IsDebugEnabled " + oDI.RegistryValue +  " " + oDI.RegValueType.ToString()  + "  " + oDI.DebugOnValue.ToString() + " " + errs.StackTrace));
            }	
			
			// The status is derived after the catch, so a lookup failure still produces an OK
			// status and message.
			oDbgStatus = err ? oDI.OnErrorStatus : SdRptTbl.StatusType.SD_OK;

            if (DisplayRegValues)
            {
                oDbgResult = LtString.Format(err ? DebugOnErrFmt : DebugOnOKFmt, oDI.RegistryValue, oRV, oDI.DebugOffValue, DebugPath);
            }
            else
            {
                oDbgResult = LtString.Format(err ? DebugOnErr : DebugOnOK, oDI.DebugModule);
            }

            return err;
        }//END IsDebugEnabled
        
        
        /// <summary>
        /// IsDebugLevelDifferent
        /// Returns true if Debug level has been set on the CODE
        /// </summary>
        /// <returns></returns>
        private bool IsDebugLevelDifferent(SYVENORDebugItem oDI, string DebugPath, out SdRptTbl.StatusType oDbgStatus, out string oDbgResult)
        {
            bool err = false;

          	string oRV = string.Empty;
            try
			{
                StRegValue oTmpSRV = StRegValue.LookupByPath(Db, new RegPath(DebugPath), oDI.RegistryValue, oDI.RegistryView);

                if (StRegValueExtension.IsPresent(oTmpSRV))
                {     	
                     oRV = oTmpSRV.Value;
                	
                	// Here the string form of the registry object is searched for DebugOffValue
                	// rather than the value text; a match counts as a difference from the default.
                	if(oDI.RegValueType == RegValueKind.SZ && oTmpSRV.ToString().ToLower().Contains(oDI.DebugOffValue.ToLower()))
					{
						err = true;
					}
					if(oDI.RegValueType == RegValueKind.MULTI_SZ)
					{
						foreach(string str in oTmpSRV.MultiString)
						{
							if(str.ToLower().Contains(oDI.DebugOffValue.ToLower()))
							{
								err = true;
							}
						}
					}
					
					// For numeric kinds the check is inverted: any value unequal to
					// DefaultDebugLevelValue is a difference. For example, a default of 0 and a
					// stored 7 gives true.
					if(oDI.RegValueType != RegValueKind.SZ && oDI.RegValueType != RegValueKind.MULTI_SZ)
					{
						// -1 for all, 0 for none and 7 for more.
						if(oTmpSRV.IntValue != Convert.ToInt32(oDI.DefaultDebugLevelValue))
						{
							err = true;
						}
					}
                }

			}
			catch(Exception errs)
            {
            	// logging
                Log( new CmdLogEntry(new ObjectName(this),SdCmdLogTbl.EntryType.SD_FAILURE, "IsDebugLevelDifferent " + oDI.RegistryValue +  " " + oDI.RegValueType.ToString()  + "  " + oDI.DefaultDebugLevelValue + " " + errs.StackTrace));
            }	
			
			oDbgStatus = err ? oDI.DefaultDebugLevelErrStatus : SdRptTbl.StatusType.SD_OK;

            if (DisplayRegValues)
            {
                // The argument order differs from the debug-on format, so the two localized format
                // strings must use matching placeholders.
                oDbgResult = LtString.Format(err ? DebugLevelDifferentERR_FMT : DebugLevelDifferentOK_FMT,oDI.DebugModule, oDI.RegistryValue, oRV, oDI.DefaultDebugLevelValue,DebugPath);
            }
            else
            {
                oDbgResult = LtString.Format(err ? DebugLevelDifferentERR : DebugLevelDifferentOK, oDI.DebugModule);
            }

            return err;
        }//END IsDebugLevelDifferent
         
        /// <summary>
        /// Create a single row for a test column
        /// </summary>
        /// <param name="DbgErr">status of this error</param>
        /// <param name="sErrString">the message</param>
        /// <returns>returns the row</returns>
        private Row CreateTestRow(SdRptTbl.StatusType DbgErr, string sErrString)
        {
			Row oRow = new Row();
        	
			try
			{
				oRow.Cells.Add(new StatusCell(DbgErr));
                oRow.Cells.Add(new TextCell(sErrString));
			}
			catch(Exception err)
            {
            	// logging
                Log( new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.SD_FAILURE, "CreateTestRow " + err.StackTrace));
            }
            
            return oRow;
        }

        /// <summary>
        /// Creates a multiple column report
        /// </summary>
        /// <returns></returns>
        private TestsMultipleCol InitMultiColRpt()
        {
            TestsMultipleCol oRH = new TestsMultipleCol();

            try
            {
                oRH.ShowGridLines = false;
                oRH.ShowHeaders = false;

                oRH.Headers = AddReportHeader();
            }
            catch(Exception err)
            {
                Log( new CmdLogEntry(new ObjectName(this),SdCmdLogTbl.EntryType.SD_FAILURE, "InitMultiColRpt " + err.StackTrace));
            }

            return oRH;
        }


        /// <summary>
        /// Add the column names for the report
        /// </summary>
        /// <returns></returns>
        internal List<Header> AddReportHeader()
        {
            List<Header> oRpt1Headers = new List<Header>();

            try
            {
                oRpt1Headers.Add(new Header("SYVENOR_DebugOn_RPT_Status_LT"));
                oRpt1Headers.Add(new Header("SYVENOR_DebugOn_RPT_Results_LT"));
            }
            catch(Exception err)
            {
                Log( new CmdLogEntry(new ObjectName(this),SdCmdLogTbl.EntryType.SD_FAILURE, "AddReportHeader " + err.StackTrace));
            }

            return oRpt1Headers; ;
        }
        private string ExpandDbgPath(SYVENORDebugItem oDI)
		{
            try
            {
				if (oDI.ExpandRegKeyBy == ExpandBy.Registry || oDI.ExpandRegKeyBy == ExpandBy.Registry32)
                   {
					   // Registry-based expansion and every other expansion go through separate
					   // helpers; both receive the same key, row and owner.
					   return ExpandFromReg.Value(Db, oDI.ExpandRegKeyBy, oDI.RegistryKey,  RowId, new ObjectName(this));
				   }
				   else
		   			return Expand.Value(Db, oDI.ExpandRegKeyBy, oDI.RegistryKey,  RowId, new ObjectName(this));
            }
		    catch(Exception err)
	    	{
            	// logging
                Log( new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.SD_FAILURE, "ExpandDbgPath " + err.StackTrace));
            }

            // Reached only after an exception; callers then look up an empty path.
            return string.Empty;

		}
    }
}
