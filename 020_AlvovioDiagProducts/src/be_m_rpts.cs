using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using Microsoft.Win32;
using Alvovio.Diag.Database;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
  public class RHC_RoboticLibarySupportInstalled : GenericReporter
  {
    // This is the handle for the RemoteDiag.xml file we'll be using. Generally should be the same 
    // as the class name.
    private string RptGuid = "RHC_RoboticLibarySupportInstalled";

    // RemoteDiag.xml messages used in this module. Each is a name in RemoteDiag.xml.
    private string RptOK   = "RHC_RoboticLibarySupportInstalled_OK_LT";
    private string RptWarn = "RHC_RoboticLibarySupportInstalled_Warn_LT";

    // This is a base class for a catalog reporter. The names will match what is already presented
    // in the report.
    public RHC_RoboticLibarySupportInstalled() 
    {
      // This logic currently in Report Center.
      RptTitleList.AddRange (new RptTitle[] 
      {
        new RptTitle (SdRptTbl.StatusType.Ok,     RptOK),
        new RptTitle (SdRptTbl.StatusType.Warn,   RptWarn),
        new RptTitle (SdRptTbl.StatusType.Error,  RptWarn),
        new RptTitle (SdRptTbl.StatusType.Unused, RptOK)
      });
    }

    // This is a short name we add to the standard Name/Value array. Method on GenericReporter base
    // class. It is the product code - see ExportNameValue method in the reporter class.
    public override string ShortName { get { return "BE_MS"; }}

    // This is the category of the diagnostic. Category determines where in the report this will
    // be put. You can change it if it needs to go somewhere else.
    public override ProdScan.CategoryType Category { get { return ProdScan.CategoryType.ProductFunctionality; }}

    // These are names of messages in RemoteDiag.xml that make sense to someone at this level.
    // This is base code that is currently used by Report Center.
    public override string Overview { get { return "RHC_RoboticLibarySupportInstalled_OV_LT"; } }
    public override string Problem  { get { return string.Empty; } }

    // This is a special one. The parent class will replace anything with a name of <Subject> with
    // what you provide here. This is used by the generic reporter class to create the output
    // which is then processed and written to the report. Useful in this case because the message
    // customization for ReportCenter has no logic in it. Just says <Subject>.
    protected override string ReportName { get { return "RHC_UnknownMediumChanger"; } }

    // We need a knowledge base article for this.
    public override List<RptKb> RptKbList
    {
      get 
      {
        ObjectName ReporterName = new ObjectName (this, ShortName);
        return new List<RptKb>()
        {
          new RptKb(
            RptKBTitle : "RHC_RoboticLibarySupportInstalled_KBTitle_LT", 
            Object     : ReporterName, 
            TestId     : 0,
            RptKbPurpose     : "RHC_RoboticLibarySupportInstalled_KBPurpose_LT", 
            DocumentId : "TECH24414")
        };
      }
    }

    public override SdCmdTbl.Status Run() 
    {
      // The first thing we have to do is make sure we're running on Windows. If not, there's nothing to do.
      if (DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir).OsType >= SdOs.OsType.OsX)
      {
        Status = SdRptTbl.StatusType.NotApplicable;
        return SdCmdTbl.Status.Error;
      }

      SdRptTbl.StatusType _status = SdRptTbl.StatusType.Ok;
      string rtpMsg = RptOK;

      // At this point we don't know. Get it and process it.
      RHC_SCSIChangerDriver scsiChanger = new RHC_SCSIChangerDriver();
      // This check reports only whether the library feature is installed. It reuses
      // LibrarySupportInstalled from the changer reporter, which opens its own database
      // connection, so the changer service itself is not examined here.
      if (scsiChanger.LibrarySupportInstalled() == false) 
      {
         _status = SdRptTbl.StatusType.Warn;
         rtpMsg = RptWarn;
      }

      AddTest (new RptTestSingleCol (RptGuid, _status, rtpMsg));
      return _status != SdRptTbl.StatusType.NoData ? SdCmdTbl.Status.Error : SdCmdTbl.Status.Warn;
    }
  }

  public class RHC_SCSIChangerDriver : Reporter
  {
    private string RptGuid = "RHC_SCSIChangerDriver";
    private string RptOK = "RHC_SCSIChangerDriver_OK_LT";
    private string RptStarting = "RHC_SCSIChangerDriver_Starting_LT";
    private string RptNotRunning = "RHC_SCSIChangerDriver_NotRunning_LT";
    private string RptInternalError = "RHC_SCSIChangerDriver_InternalError_LT";
    private string RptNotInstalled = "RHC_SCSIChangerDriver_NotInstalled_LT";
    private string _Title = "RHC_SCSIChangerDriver_Title_LT";
    protected override bool AddNameToSource { get { return true; } }
    public override string ShortName { get { return "BE_MS"; }}
    public override ProdScan.CategoryType Category { get { return ProdScan.CategoryType.ProductFunctionality; }}
    public override string Overview { get { return "RHC_SCSIChangerDriver_OV_LT"; } }
    public override string Problem  { get { return string.Empty; } }

    public override string Title { get { return _Title; }}

    // We need a knowledge base article for this.
    public override List<RptKb> RptKbList
    {
      get 
      {
        ObjectName ReporterName = new ObjectName (this, ShortName);
        return new List<RptKb>()
        {
          new RptKb(
            RptKBTitle : "RHC_SCSIChangerDriver_KBTitle_LT", 
            Object     : ReporterName, 
            TestId     : 0,
            RptKbPurpose     : "RHC_SCSIChangerDriver_KBPurpose_LT", 
            DocumentId : "TECH24414")
        };
      }
    }

    public override SdCmdTbl.Status Run() 
    {
      // Don't run when the library support is not installed.
      if (!LibrarySupportInstalled())
      {
        Status = SdRptTbl.StatusType.NotApplicable;
        return SdCmdTbl.Status.Error;
      }
  
      SdRptTbl.StatusType _status = SdRptTbl.StatusType.Ok;

      _status = CheckSCSIChangerDriver();

      return _status != SdRptTbl.StatusType.NoData ? SdCmdTbl.Status.Error : SdCmdTbl.Status.Warn;
    }

    internal SdRptTbl.StatusType CheckSCSIChangerDriver()
    {
      SdRptTbl.StatusType _status = SdRptTbl.StatusType.Ok;
      try
      {
        string rptMsg = string.Empty;
        // The service is looked up by the fixed name "SCSIChanger" in the collected service data.
        ServiceTbl.ServiceStatus _status1 = ServiceInfo.LookupServiceStatus(Db, "SCSIChanger");
        switch (_status1)
        {
          case ServiceTbl.ServiceStatus.NotInstalled:
            _status = SdRptTbl.StatusType.Error;
            rptMsg = RptNotInstalled;
            break;
          case ServiceTbl.ServiceStatus.Running:
            rptMsg = RptOK;
            break;
          // Any state other than NotInstalled or Running is an Error. StartPending gets its own
          // message; stopped, paused and every other state share the not-running message.
          default:
            _status = SdRptTbl.StatusType.Error;
            rptMsg = _status1 == ServiceTbl.ServiceStatus.StartPending ? RptStarting : RptNotRunning;
            break;
        }

        AddTest (new RptTestSingleCol (RptGuid, _status, rptMsg));
      }
      catch (Exception ex)
      {
        // A failed lookup yields NoData rather than Error. The full exception text goes to the log
        // and a single internal-error row is reported.
        _status = SdRptTbl.StatusType.NoData;
        Log (new CmdLogEntry (new ObjectName (this), SdCmdLogTbl.EntryType.Exception, ex.ToString()));
        AddTest (new RptTestSingleCol (RptGuid, _status, RptInternalError));
      }

      return _status;
    }

    public bool LibrarySupportInstalled()
    {
      bool libSuppInstalled = false;
      using (Db Logs = App.Current.Sdb.OpenDb())
      {
        SqlWhere Where = new SqlWhere();
        // Two name patterns are ORed: a name ending in the base product name, or one containing it
        // followed by "for". The LIKE patterns decide which installed product rows qualify.
        Where.And (MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Like, "%backup exec");
        Where.Or (MsiProductTbl.ProductName_LTH, SqlWhere.Operator.Like, "%backup exec for%");
        MsiProductInfo productInfo = MsiProductInfo.LookupProduct (Logs, Where, false, true);
        // Only the features of the product returned by the lookup are scanned. The first matching
        // feature ends the loop.
        foreach (MsiProductFeature prodFeature in productInfo.features)
        {
          // The feature name is compared case-insensitively. Only the Installed state counts, so
          // any other install state leaves the result false.
          if (prodFeature.m_feature_name.ToLower() == "AutoLoader".ToLower() && 
            prodFeature.m_install_state == MsiFeatureInstallState.Installed)
          {
            libSuppInstalled = true;
            break;
          }
        }
      }

      return libSuppInstalled;
    }
  }

  public class RHC_SYVENORDrivers : GenericReporter
  {
    // This is the handle for the RemoteDiag.xml file we'll be using. Generally should be the same 
    // as the class name.
    private string RptGuid = "RHC_SYVENORDrivers";

    // RemoteDiag.xml messages used in this module. Each is a name in RemoteDiag.xml.
    private string RptOK        = "RHC_SYVENORDrivers_OK_LT";   
    private string RptError     = "RHC_SYVENORDrivers_Error_LT";
    private string RptWarn      = "RHC_SYVENORDrivers_Warn_LT";
    private string RptInfo      = "RHC_SYVENORDrivers_Info_LT";
    /// <summary>
    /// These two messages are formatted once, when the reporter is created, with the help product
    /// name substituted as the first argument.
    /// </summary>
    private string RptNoData    = LtString.Format ("RHC_SYVENORDrivers_NoData_LT", new object[] { "Alvovio Help" });
    private string RptNoInfo    = LtString.Format ("RHC_SYVENORDrivers_No_Info_LT", new object[] { "Alvovio Help" });
    private string RptInternalError = "RHC_SYVENORDrivers_InternalError_LT";
    private string RptFmtErr    = "RHC_SYVENORDrivers_FMT_ERR_LT";
    private string RptFmtOK     = "RHC_SYVENORDrivers_FMT_OK_LT";

    // This is a base class for a catalog reporter. The names will match what is already presented
    // in the report.
    public RHC_SYVENORDrivers() 
    {
      // This logic currently in Report Center.
      RptTitleList.AddRange (new RptTitle[] 
      {
        new RptTitle (SdRptTbl.StatusType.Ok,     RptOK),
        new RptTitle (SdRptTbl.StatusType.Warn,   RptWarn),
        new RptTitle (SdRptTbl.StatusType.Error,  RptError),
        new RptTitle (SdRptTbl.StatusType.FYI,  RptInfo),
        new RptTitle (SdRptTbl.StatusType.NoData, RptNoData),
        new RptTitle (SdRptTbl.StatusType.Unused, RptOK)
      });
    }

    // This is the category of the diagnostic. Category determines where in the report this will
    // be put. You can change it if it needs to go somewhere else.
    public override ProdScan.CategoryType Category { get { return ProdScan.CategoryType.ProductFunctionality; }}

    // These are names of messages in RemoteDiag.xml that make sense to someone at this level.
    // This is base code that is currently used by Report Center.
    public override string Problem  { get { return String.Empty; } }
    public override string Overview { get { return "RHC_SYVENORDrivers_OV_LT"; } }

    // This is a special one. The parent class will replace anything with a name of <Subject> with
    // what you provide here. This is used by the generic reporter class to create the output
    // which is then processed and written to the report. Useful in this case because the message
    // customization for ReportCenter has no logic in it. Just says <Subject>.
    protected override string ReportName { get { return "RHC_SYVENORDrivers"; }}

    // We need a knowledge base article for this.
    public override List<RptKb> RptKbList
    {
      get 
      {
        ObjectName ReporterName = new ObjectName (this, ShortName);
        return new List<RptKb>()
        {
          new RptKb(
            RptKBTitle : "RHC_SYVENORDrivers_KBTitle_LT", 
            Object     : ReporterName, 
            TestId     : 0,
            RptKbPurpose     : "RHC_SYVENORDrivers_KBPurpose_LT", 
            DocumentId : "TECH24414")
        };
      }
    }

    public override SdCmdTbl.Status Run() 
    {
      // The first thing we have to do is make sure we're running on Windows. If not, there's nothing to do.
      if (DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir).OsType >= SdOs.OsType.OsX)
      {
        Status = SdRptTbl.StatusType.NotApplicable;
        return SdCmdTbl.Status.Error;
      }

      SdRptTbl.StatusType _status = SdRptTbl.StatusType.Ok;
      TestsMultipleCol report = new TestsMultipleCol(true);
      string _rptStatusMsg = string.Empty;

      // This is the test code. Need to get the results and the appropriate Status built.
      try
      {
        report = GenerateReport (out _status);
        // GenerateReport only produces Ok, Warn or NoData. Any other status would leave the
        // summary message empty.
        if (_status == SdRptTbl.StatusType.Warn) _rptStatusMsg =  RptWarn;
        if (_status == SdRptTbl.StatusType.Ok)   _rptStatusMsg = RptOK;
        if (_status == SdRptTbl.StatusType.NoData) _rptStatusMsg = RptNoInfo;
      }
      catch (Exception ex)
      {
        // GenerateReport threw here, so the report still holds the freshly created instance.
        // Clearing it ensures the internal-error row is the only row.
        report.Rows.Clear();
        // Unlike the other handlers, only the stack trace is logged here, not the exception
        // message.
        Log (new CmdLogEntry (new ObjectName (this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace));
        _status = SdRptTbl.StatusType.NoData;

        Row _report = new Row();
        _report.Cells.Add (new StatusCell (_status));
        _report.Cells.Add (new TextCell (RptInternalError));
        report.Rows.Add(_report);
      }

      AddTest (new TestResult (RptGuid, _status, _rptStatusMsg, report));
      return _status != SdRptTbl.StatusType.NoData ? SdCmdTbl.Status.Error : SdCmdTbl.Status.Warn;
    }

    internal TestsMultipleCol GenerateReport(out SdRptTbl.StatusType Status)
    {
      TestsMultipleCol Report = new TestsMultipleCol();
      Report.ShowHeaders = false;
      Report.ShowGridLines = false;
      // Headers are hidden by ShowHeaders = false, so these header keys are never displayed.
      Report.Headers = new List<Header>(
        new Header[] 
           {
             new Header ("RBP_RAMSizeForDeDup_Status_Header_LT"),
             new Header ("RBP_RAMSizeForDeDup_Result_Header_LT") 
           }
      );
      SdRptTbl.StatusType _rptRptStatus =  SdRptTbl.StatusType.Ok;

      try
      {
        // GetTapeDrives swallows its own lookup errors and returns an empty list. A failed lookup
        // therefore lands in the NoData branch, the same as having no drives.
        List<Win_Hardware> drivelist = GetTapeDrives();
        if (drivelist.Count > 0)
        {
          bool foundNonAlvovioDriver = false;
          // Every drive gets a row. The overall status becomes Warn if at least one driver is not
          // from the vendor. Example: three drives, one with a third-party driver, give three
          // rows, one of them Warn, and an overall Warn.
          Report.Rows.AddRange (TestDrivers (drivelist, out foundNonAlvovioDriver));
          // The list is not used after its rows are built, so clearing it only releases the
          // entries.
          drivelist.Clear();
          if (foundNonAlvovioDriver)
          {
            _rptRptStatus = SdRptTbl.StatusType.Warn;
          }
        }
        else
        {
          // No tape drives at all is reported as NoData with the no-info message, not as Ok.
          _rptRptStatus =  SdRptTbl.StatusType.NoData;
          Row RptLine = new Row();
          RptLine.Cells.Add (new StatusCell (_rptRptStatus));
          RptLine.Cells.Add (new TextCell (RptNoInfo));
          Report.Rows.Add(RptLine);
        }
      }
      catch (Exception ex)
      {
        // Add the one indicating no data.
        Report.Rows.Clear();

        Log (new CmdLogEntry (new ObjectName (this), SdCmdLogTbl.EntryType.Exception, ex.ToString()));
        _rptRptStatus =  SdRptTbl.StatusType.NoData;

        Row RptLine = new Row();
        RptLine.Cells.Add (new StatusCell (_rptRptStatus));
        RptLine.Cells.Add (new TextCell (RptInternalError));
        Report.Rows.Add(RptLine);
      }

      // Return the gathered status along with the output.
      Status = _rptRptStatus;
      return Report;
    }

    public List<Win_Hardware> GetTapeDrives()
    {
      // Not in Alvovio Help table, but a system driver DB table.
      List<Win_Hardware> hwList = new List<Win_Hardware>();

      using (Db PsDb = App.Current.Sdb.OpenDb())
      {
        List<Win_Hardware> drives = null;
        try
        {
          SqlWhere Where = new SqlWhere();
          SqlWhere inWhere = new SqlWhere();
          inWhere.And (Win_HWClassTbl.HW_Class_Name, SqlWhere.Operator.Like, "%tape drives%".ToLower());
          Win_HWClass drvClassID = Win_HWClass.Lookup (PsDb, inWhere);
          // The class GUID holds no wildcards, so this LIKE acts as an exact match on the tape
          // drive class found above.
          Where.And (Win_HardwareTbl.HW_ClassGUID, SqlWhere.Operator.Like, drvClassID.ClassGUID);
          drives = new List<Win_Hardware> (Win_Hardware.LookupList (PsDb, Where));
        }
        catch
        {
          // Any failure while finding the class or its devices is turned into an empty list rather
          // than being rethrown.
          drives = new List<Win_Hardware>();
        }

        hwList = drives;
      }

     return hwList;
    }

    internal List<Row> TestDrivers (List<Win_Hardware> DriveList, out bool FoundOne)
    {
      List<Row> _report = new List<Row>();
      bool _found = false;

      foreach (Win_Hardware drive in DriveList)
      {
        SdRptTbl.StatusType _status = SdRptTbl.StatusType.Ok;
        string _rptMsg = RptFmtOK;
        Row RptLine = null;

        // Each drive is judged by the service that backs it. An Ok row uses the OK format and a
        // failing drive uses the error format, each filled with the drive's description.
        if (IsAlvovioDriver (drive.ServiceName) == false)
        {
          // Found the problem. Generate the error for reporting.
          _status = SdRptTbl.StatusType.Warn;
          _rptMsg = RptFmtErr;
          _found = true;
        }

        RptLine = new Row();
        RptLine.Cells.Add (new StatusCell (_status));
        RptLine.Cells.Add (new TextCell (LtString.Format (_rptMsg, new object[] { drive.Description })));
        _report.Add (RptLine);
      }

      FoundOne = _found;
      return _report;
    }

    internal bool IsAlvovioDriver (string ServiceName)
    {
      bool _found = false;
      Alvovio.Diag.Tables.Service serviceInfo = null;

      try
      {
        // A failed service lookup is ignored and leaves serviceInfo null. The drive is then
        // treated as not having a vendor driver.
        serviceInfo = Alvovio.Diag.Tables.Service.Lookup (Db, ServiceName);
      }
      catch 
      {
      }

      if (serviceInfo != null)
      {
        Alvovio.Diag.Os.FileInfo service = null;
        try
        {
          // The same applies to the service's file record. A missing file record counts as a
          // non-vendor driver.
          service = (Alvovio.Diag.Os.FileInfo)Alvovio.Diag.Os.FileInfo.Lookup (Db, serviceInfo.FileId);
        }
        catch
        {
        }

        if (service != null)
        {
          var version = service.Version;
          // This is a case-insensitive substring match on the company name in the driver file's
          // version information. Either of the two names is accepted.
          _found = version.CompanyName.ToLower().Contains ("alvovio".ToLower()) || version.CompanyName.ToLower().Contains ("gardetec".ToLower());
        }
      }

      return _found;
    }
  }
}
