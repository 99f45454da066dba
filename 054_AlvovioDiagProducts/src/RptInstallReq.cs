/*
 * Checks whether the machine meets the minimum installation requirements, with limits that depend
 * on the installed Microsoft Exchange version. The constructor runs the Exchange check first, then
 * picks the supported OS list and the .NET version from the detected version and sets the disk,
 * CPU, RAM and browser limits for the base report. Run adds the PowerShell, DirectX and MDAC
 * checks. A failing check adds a test row and lowers the shared OverAll_Status from Pass to Fail,
 * and that value is copied to Status before the base Run. Failures of the Exchange and MDAC checks
 * also send a ping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using System.Security.AccessControl;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class RptInstallReq : RptSystemRequirements
    {
        public override string TitleForReporting
        {
            get { return "Check if the system meets the minimum installation requirements"; }
        }
        /// <summary>
        /// ChkExchange assigns this only when Exchange is installed. Otherwise it keeps the enum
        /// default, and the constructor falls through to the _SupportedOs list.
        /// </summary>
        private MsftExchange.ExchangeVersionType ExchangeVersion;
       
        /// <summary>
        /// Each list pairs an OS type with the x64 architecture. The constructor adds only the list
        /// that matches ExchangeVersion to SupportedOs.
        /// </summary>
        List<SupportedOsType> _SupportedOs = new List<SupportedOsType>
        {
            new SupportedOsType(SdOs.OsType.WinXP)              {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2003)      {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2008)      {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2008R2)    {Architecture=SupportedOsType.OsArchitecture.x64}
        };
        
        List<SupportedOsType> _SupportedOsEx2007 = new List<SupportedOsType>
        {
            new SupportedOsType(SdOs.OsType.WinXP)              {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2003)      {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2008)      {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2008R2)    {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinVista)           {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.Win7)               {Architecture=SupportedOsType.OsArchitecture.x64}
        };

        List<SupportedOsType> _SupportedOsEx2010 = new List<SupportedOsType>
        {
            new SupportedOsType(SdOs.OsType.WinServer2008)      {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2008R2)    {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2012)      {Architecture=SupportedOsType.OsArchitecture.x64},
        };

        List<SupportedOsType> _SupportedOsEx2013 = new List<SupportedOsType>
        {
            new SupportedOsType(SdOs.OsType.WinServer2008R2)    {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2012R2)    {Architecture=SupportedOsType.OsArchitecture.x64},
            new SupportedOsType(SdOs.OsType.WinServer2016)      {Architecture=SupportedOsType.OsArchitecture.x64},
        };
	    
		internal SdRptTbl.StatusType ii7CompStatus;
        

        /// <summary>
        /// Starts at Pass, and every assignment is guarded by a Pass test and sets Fail. Once
        /// lowered, it stays Fail for the rest of the report.
        /// </summary>
        SdRptTbl.StatusType OverAll_Status = SdRptTbl.StatusType.Pass;

        public RptInstallReq()
        {
            Name = "PELVEZO_ReportInstallReq";
            SetCategory = CategoryType.Status;
            SetShortName = "PELVEZO";
            LTPrefix = "PELVEZO_SysReq";
            TitleProductName = "PELVEZO_LT";
            ii7CompStatus = SdRptTbl.StatusType.Pass;

            // This must run before the OS list is chosen, because it sets ExchangeVersion. It also
            // records its test row and any failure at construction time, before Run.
            ChkExchange();

            // The >= comparison sends Ver2013 and any enum value after it to the 2013 list, while
            // 2010 and 2007 need exact matches.
            if (ExchangeVersion >= MsftExchange.ExchangeVersionType.Ver2013)
            {
                SupportedOs.AddRange(_SupportedOsEx2013);
                DotNetVersionRequired = "3.5";
            }
            else if ( ExchangeVersion == MsftExchange.ExchangeVersionType.Ver2010)
            {
                SupportedOs.AddRange(_SupportedOsEx2010);
                DotNetVersionRequired = "3.5";
            }
            else  if (ExchangeVersion == MsftExchange.ExchangeVersionType.Ver2007)
            {
                SupportedOs.AddRange(_SupportedOsEx2007);
                DotNetVersionRequired = "2.0";
            }
            else
            {
                SupportedOs.AddRange(_SupportedOs);
                DotNetVersionRequired = "2.0";
            }

            DiskSpaceSystemMBRequired = 1024;
            DiskSpaceSystemMBRecommended = 2650;

            CpuSpeedMHzRequired = 1000;
            CpuSpeedMHzRecommended = 1400;

            RamMB64bitRequired = 1024;
            RamMB64bitRecommended = 4048;

            IEMajorVersionRequired = 7;
        }

        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            AddKb("ServerRequirements_LT", 0, "", "TECH200300");

            ChkPowerShell();
            ChkDirectX();
            ChkMDAC();

            // Status is set after the three checks, so it includes their results as well as the
            // Exchange result from construction. RunAdditionalReports and base.Run come after it.
            Status = OverAll_Status;

            RunAdditionalReports();

            return base.Run();
        }

        private void ChkExchange()
        {
            using (Db Sdb = App.Current.Sdb.OpenDb())
            {
                SdRptTbl.StatusType Status = SdRptTbl.StatusType.Fail;
                String sScriptCommandRowsResult = String.Empty;
                String sErrorCode = String.Empty;

                // The version string is read whether or not Exchange is installed, so the failure
                // ping can carry it.
                var exchangeVersion = Alvovio.Diag.Tables.SdProd.GetVersion(Sdb, SdProd.ProductShortName.MsftExchange.ToString());
				if (Alvovio.Diag.Tables.SdProd.IsInstalled(Sdb, SdProd.ProductShortName.MsftExchange.ToString()))
				{
					ExchangeVersion = MsftExchange.GetExchangeType(Sdb);

					// Only 2007, 2010 and 2013 pass. 2003 fails with its own label. Any other type
					// keeps the initial Fail and records an error code for the ping.
					switch (ExchangeVersion)
					{ 
						case MsftExchange.ExchangeVersionType.Ver2013:
                            sScriptCommandRowsResult = "Microsoft Exchange 2013";
                            Status = SdRptTbl.StatusType.Pass;
                            break;

                        case MsftExchange.ExchangeVersionType.Ver2010:
							sScriptCommandRowsResult = "Microsoft Exchange 2010";
							Status = SdRptTbl.StatusType.Pass;
							break;

						case MsftExchange.ExchangeVersionType.Ver2007:
							sScriptCommandRowsResult = "Microsoft Exchange 2007";
							Status = SdRptTbl.StatusType.Pass;
							break;

						case MsftExchange.ExchangeVersionType.Ver2003:
							sScriptCommandRowsResult = "SMSMSExchange2003_LT";
							Status = SdRptTbl.StatusType.Fail;
							break;

						default:
							sScriptCommandRowsResult = "SMSMSExchangeUnknown_LT";
							sErrorCode = "Unknown_Exchange_Version";
							break;
					}
				}
				else
				{
					sScriptCommandRowsResult = "SMSMSExchangeNotInstalled_LT";
					sErrorCode = "Exchange_Not_Installed";
				}

				// One row is added in every case, with a result label even when Exchange is
				// missing.
				AddTest(new RptTestSingleCol("IsExchangeInstalled", Status, sScriptCommandRowsResult));

				if (Status == SdRptTbl.StatusType.Fail) 
				{
					TestStatus.SendPing(Status, "PELVEZO", sErrorCode, exchangeVersion);

					if (OverAll_Status == SdRptTbl.StatusType.Pass)
					{
						OverAll_Status = Status;
					}
				}
            }
        }

        private void ChkDirectX()
        {
            SdRptTbl.StatusType Status = SdRptTbl.StatusType.Fail;
            String sScriptCommandRowsResult = String.Empty;
            String sErrorCode = String.Empty;

            // Using Registry
            ScriptItem item;
            // The DirectX version comes from the registry value item named DxVersion. If that item
            // is absent from ScriptItemList or its value is not present, the check fails.
            if (ScriptItemList.TryGetValue("DxVersion", out item))
            {
                StRegValue result = StRegValue.Lookup(Db, ((ScRegValue)item).Uid);
                if (result.IsPresent())
                {
                    string sValue = result.Value;
                    string[] list = sValue.Split('.');

                    // The check passes when the second dot-separated field is exactly "09". For
                    // example, "4.09.00.0904" splits into 4, 09, 00, 0904 and passes, while "4.9"
                    // or a value without a dot fails.
                    if (list.Length >= 2 && list[1].Equals("09"))
                    {
                        Status = SdRptTbl.StatusType.Pass;
                    }
                }
            }

            sScriptCommandRowsResult = Status == SdRptTbl.StatusType.Pass ? "PELVEZODirectX9_LT" : "PELVEZODirectX9Not_LT";

            // A DirectX failure lowers the overall status but, unlike the Exchange and MDAC
            // checks, sends no ping.
            if (Status != SdRptTbl.StatusType.Pass && OverAll_Status == SdRptTbl.StatusType.Pass)
            {
                OverAll_Status = Status;
            }

            AddTest(new RptTestSingleCol("ChkDirectX", Status, sScriptCommandRowsResult));
        }

        private void ChkMDAC()
		{
		    SdRptTbl.StatusType Status = SdRptTbl.StatusType.Fail;
		    String sScriptCommandRowsResult = String.Empty;

            ScriptItem item;
            string sValue = string.Empty;

            if (ScriptItemList.TryGetValue("MDACVersion", out item))
            {
                StRegValue result = StRegValue.Lookup(Db, ((ScRegValue)item).Uid);
                // The raw value is taken before the presence check so that it can go into the
                // ping. When the value is absent, it is replaced by a label.
                sValue = result.Value;
                if (result.IsPresent())
                {
                    SdVersion Ver = new SdVersion(SdVersion.Type.LocalizedOs, sValue);
                    // Greater and Equal both pass, so version 2.80 itself meets the requirement
                    // and anything lower fails.
                    SdVersion.Result cmpResult = Ver.CompareTo("2.80");
                    if (cmpResult == SdVersion.Result.Greater ||
                        cmpResult == SdVersion.Result.Equal)
                    {
                        Status = SdRptTbl.StatusType.Pass;
                    }
                }
                else
                {
                    sValue = "PELVEZONoRegValue_LT";
                }
            }

		    // A missing MDACVersion item leaves sValue empty and Status at Fail, so the ping goes
		    // out with an empty value.
		    if (Status == SdRptTbl.StatusType.Fail)
		    {
		        // send a ping
                TestStatus.SendPing(Status, "PELVEZO", "MDAC_280_Not_Installed", sValue);

		        AddTest(new RptTestSingleCol("IsMDAC2.80Installed", Status, "SMSMSEMDacNot_LT"));
                if (OverAll_Status == SdRptTbl.StatusType.Pass )
                    OverAll_Status = Status; 
		    }
		    else
		    {
		        AddTest(new RptTestSingleCol("IsMDAC2.80Installed", Status, "SMSMSEMDacIs_LT"));
		    }
        }


		/// <summary>
		/// Returns true with the IIS version from the product table. When IIS is absent, it records
		/// a failing ChkIIS row and returns false with an empty version, without touching
		/// OverAll_Status.
		/// </summary>
		bool IsIISInstalled(out string IISVer)
		{
			bool bResult = false;
			string sVer = string.Empty;
			string sName = "ChkIIS";

			if (Alvovio.Diag.Tables.SdProd.IsInstalled(Db, SdProd.ProductShortName.MsftIIS.ToString()))
			{               
				sVer = Alvovio.Diag.Tables.SdProd.GetVersion(Db, SdProd.ProductShortName.MsftIIS.ToString());              
				bResult = true;
			}
			else
			{				
				AddTest(new RptTestSingleCol(sName, SdRptTbl.StatusType.Fail, "SMSMSIISNotInstalled_LT"));
			}

			IISVer = sVer;
			return bResult;
		}

        private void ChkPowerShell()
        {
            string sValue = string.Empty;
            string sName = "ChkPowershell";


            // The PowerShell check applies only to Exchange 2010. For every other version no row
            // is added.
            if (ExchangeVersion != MsftExchange.ExchangeVersionType.Ver2010)
                return;

            if (Alvovio.Diag.Tables.SdProd.IsInstalled(Db, SdProd.ProductShortName.MsftPowerShell.ToString()))
            {
				sValue = Alvovio.Diag.Tables.SdProd.GetVersion(Db, SdProd.ProductShortName.MsftPowerShell.ToString()); 
                // The installed version is inserted into the pass label.
                AddTest(new RptTestSingleCol(sName, SdRptTbl.StatusType.Pass, LtString.Format("SMSMSPowerShellInstalled_LT", sValue)));
            }
            else
            {
                // Missing PowerShell lowers the overall status without sending a ping.
                if (OverAll_Status == SdRptTbl.StatusType.Pass)
                    OverAll_Status = SdRptTbl.StatusType.Fail;

                AddTest(new RptTestSingleCol(sName, SdRptTbl.StatusType.Fail, "SMSMSPowerShellNotInstalled_LT"));
            }
        }		
		
    }
}
