using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
   using Alvovio.Diag.Framework;
   using Alvovio.Diag.Framework.Grid;
   using Alvovio.Diag.Os;
   using Alvovio.Diag.Tables;

   /// <summary>
   /// The report of one service for RptServices: whether it is installed, how it last exited, whether
   /// it runs and how it starts, each judged by its ScService item, from the service table the
   /// services collector wrote. Linux services have no exit code or start mode to judge.
   /// </summary>
   public class RptService
   {
      private readonly ScService _Item;
      private readonly Service _Service;
      private readonly bool _IsLinux;

      private RptService(ScService item, Service service, bool isLinux)
      {
         _Item = item;
         _Service = service;
         _IsLinux = isLinux;
      }

      /// <summary>
      /// The report of item; a service the table does not hold counts as not installed.
      /// </summary>
      public static RptService Create(Db db, ScService item, bool isLinux)
      {
         Service service = null;
         try
         {
            service = Service.Lookup(db, item.ServiceName);
         }
         catch (Exception)
         {
         }
         return new RptService(item, service, isLinux);
      }

      private bool IsInstalled { get { return _Service != null; } }

      private bool IsRunning { get { return IsInstalled && _Service.ServiceStatus == ServiceTbl.ServiceStatus.Running; } }

      /// <summary>
      /// A missing service shows unless its item skips or hides it; a stopped one shows when its
      /// item asks for it or judges a stop worse than Ok.
      /// </summary>
      public bool IsDisplayed
      {
         get
         {
            if (!IsInstalled)
            {
               var status = _Item.InterpretInstallStatus(false);
               return status != SdRptTbl.StatusType.SKIP && status != SdRptTbl.StatusType.DoNotDisplay;
            }
            return IsRunning || _Item.IsDisplayedIfStopped || _Item.InterpretRunningStatus(_Service.ServiceStatus) < SdRptTbl.StatusType.Ok;
         }
      }

      /// <summary>
      /// One result for the service, named ltPrefix_service, with a row per check; its status is
      /// the worst of the rows.
      /// </summary>
      public TestResult Create(string ltPrefix)
      {
         var tests = new TestsMultipleCol();
         tests.ShowGridLines = false;
         tests.ShowHeaders = false;
         tests.Headers = new List<Header>() { new Header("RptServices_Service_Status_LT"), new Header("RptServices_Service_Result_LT") };

         var status = SdRptTbl.StatusType.None;
         var installStatus = _Item.InterpretInstallStatus(IsInstalled);
         status = AddRow(tests, status, installStatus, IsInstalled ? "RptServices_Installed__OK_LT" : "RptServices_Installed__ERR_LT");
         if (IsInstalled)
         {
            if (!_IsLinux)
            {
               status = AddRow(tests, status, _Item.InterpretExitCode(_Service.ExitCode), LtString.Format("RptServices_ExitCode_OK_LT", _Service.ExitCode));
            }
            var runningStatus = _Item.InterpretRunningStatus(_Service.ServiceStatus);
            status = AddRow(tests, status, runningStatus, IsRunning ? "RptServices_Running_OK_LT"
               : runningStatus < SdRptTbl.StatusType.Ok ? "RptServices_Stopped_ERR_LT" : "RptServices_Stopped_OK_LT");
            if (!_IsLinux)
            {
               var startStatus = _Item.InterpretStartMode(_Service.ServiceStartMode);
               status = AddRow(tests, status, startStatus, startStatus < SdRptTbl.StatusType.Ok
                  ? LtString.Format("RptServices_StartMode_ERR_LT", _Service.ServiceStartMode.ToString(), _Item.AcceptableStartModes.ToString())
                  : LtString.Format("RptServices_StartMode_OK_LT", _Service.ServiceStartMode.ToString()));
            }
         }

         string name = !string.IsNullOrEmpty(_Item.ServiceNameLt) ? _Item.ServiceNameLt : IsInstalled ? _Service.DisplayName : _Item.ServiceName;
         string result;
         if (!IsInstalled && installStatus >= SdRptTbl.StatusType.Ok)
            result = LtString.Format("RptServices_StatusOptional_LT", name);
         else if (status >= SdRptTbl.StatusType.Ok)
            result = LtString.Format("RptServices_StatusGood_LT", name);
         else
            result = LtString.Format("RptServices_StatusBad_LT", name);
         return new TestResult(ltPrefix + "_" + _Item.ServiceName, status, result, tests);
      }

      private static SdRptTbl.StatusType AddRow(TestsMultipleCol tests, SdRptTbl.StatusType status, SdRptTbl.StatusType rowStatus, string text)
      {
         var row = new Row();
         row.Cells.Add(new StatusCell(rowStatus));
         row.Cells.Add(new TextCell(text));
         tests.Rows.Add(row);
         return SdRptTbl.UpdateStatus(status, rowStatus);
      }
   }
}
