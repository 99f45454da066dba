/*
 * Diagnoses update failures of an installed security product by checking its engine directories,
 * its running processes and its driver services, then offering a background autofix. Run first
 * resolves the product settings, then each of the three Chk methods builds a TestResult.
 * AddKbTitles, SetStatus and AddTests then consume those results in that order, and the overall
 * Status decides whether the autofix is offered. The nested Autofix class confirms with the user
 * and has RemovalTool download a removal program. It then records completion in a user database
 * flag and launches the program.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Help.Factory;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products.Report.Selsarex;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;

using AutofixResult = Alvovio.Diag.Reporting.AutofixResult;
namespace Alvovio.Diag.Products
{
   public class RHC_UpdateFailure : ReporterWithAutofix
   {
      private const    string          _AutofixId = "RHC_UpdateFailure";
      /// <summary>
      /// Filled only by Run through the factory's out parameter. ShortName, ChkProcess and the
      /// driver checks read it, so they depend on Run having found the product installed.
      /// </summary>
      private          AlvovioSecurityProductSettings _IProductSettings;
      /// <summary>
      /// The same object seen through IServiceSettings, which supplies the process name and the
      /// service list that the checks use.
      /// </summary>
      private IServiceSettings _IServiceSettings { get { return _IProductSettings; } }

      public override string   ShortName { get{ return _IProductSettings.Prod_ShortName; } }

      public override CategoryType           Category{ get{ return CategoryType.Updates; } }
      public override string Overview { get { return String.Empty; } }
      public override string Problem { get { return String.Empty; } }


      /// <summary>
      /// Built anew on each read, holding a single knowledge-base entry whose object name is
      /// derived from ShortName.
      /// </summary>
      public override List<RptKb> RptKbList{
         get
         {
            ObjectName objectName = new ObjectName( this, ShortName );

            return new List<RptKb>
            {
               new RptKb( "RHC_UpdateFailure_KBTitle_LT", objectName, 0,
                  "",
                  "https://support.vendor.example/solutions/v62545568" ),
            };
         }
      }

      #region ReporterBase Overrides
      /// <summary>
      /// The autofix is offered only when SetStatus left the overall result at Error; warnings do
      /// not qualify.
      /// </summary>
      protected override bool CanFixNow
      {
         get { return Status == SdRptTbl.StatusType.Error; }
      }

      public override string AutofixId
      {
         // Joins the product short name and the fixed id with a pipe, so a short name of AB gives
         // AB|RHC_UpdateFailure.
         get { return String.Format( "{0}|{1}", ShortName, _AutofixId ); }
      }

      public override SdCmdTbl.Status Run()
      {
         // When the product is not installed the method stops here with False, leaving no titles,
         // status or tests for this run.
         if( !new ProductSettingsFactory().Installed(out _IProductSettings) )
            return SdCmdTbl.Status.False;

         TestResult engineDirs = ChkEngineDirs();
         TestResult processes  = ChkProcess();
         TestResult drivers    = ChkDrivers();

         // The titles need only the process and driver results, while the status needs all three,
         // so every check must run before these calls.
         AddKbTitles( processes, drivers );
         SetStatus( engineDirs, processes, drivers );
         AddTests( engineDirs, processes, drivers );

         return SdCmdTbl.Status.True;
      }
      #endregion

      private void AddKbTitles(
         TestResult processes,
         TestResult drivers)
      {
         // Adds one title for each of Information, Error and Warning. The services error title is
         // used when the process or driver check is an Error. Otherwise the generic error title is
         // used, which, given SetStatus, leaves the engine directory check as the cause.
         RptTitleList.AddRange( new[]
         {
            new RptTitle( SdRptTbl.StatusType.Information, "RHC_UpdateFailure_Title_Ok_LT" ),

            processes.Status == SdRptTbl.StatusType.Error || 
            drivers.Status == SdRptTbl.StatusType.Error ? 
               new RptTitle( SdRptTbl.StatusType.Error, "RHC_UpdateFailure_Title_ServicesError_LT" ):
               new RptTitle( SdRptTbl.StatusType.Error, "RHC_UpdateFailure_Title_Error_LT" ),

            new RptTitle( SdRptTbl.StatusType.Warning, "RHC_UpdateFailure_Title_Warning_LT" ),

         } );
      }

      //********************************************************************************
      private TestResult ChkEngineDirs()
      {
         TestsSingleCol tests = new TestsSingleCol( TestsSingleCol.OptionTypes.AddTestDescription );

         TestResult testResult =
            new TestResult( "ChkEngineDirUpdateFailure" )
            {
               Tests = tests
            };

         // Counts subdirectories under the directory mapped for the 32-bit engine key. On 64-bit
         // systems the 64-bit engine key is checked as well, and both counts decide the verdict.
         int count = ChkEngineDir(tests, "ENGINE_BYSH");

         if( BrileRoProperties.Current.Architecture == SdOs.OsArchitecture.x64 )
         {
            int count64 = ChkEngineDir( tests, "ENGINE64_BYSH" );

            // The branches are ordered so zero counts win over multiples. A count of 2 with
            // count64 0 lands in No64 as a Warning. A count of 1 with count64 2 passes every
            // earlier test and ends in Multiple64 as an Error.
            if( count == 1 && count64 == 1 )
            {
               testResult.Result = "UpdateFailure_ChkEngineDir_Single64_LT";
               testResult.Status = SdRptTbl.StatusType.Information;
            }
            else if( count == 0 && count64 == 0 )
            {
               testResult.Result = "UpdateFailure_ChkEngineDir_NoBoth64_LT";
               testResult.Status = SdRptTbl.StatusType.Warning;
            }
            else if( count == 0 || count64 == 0 )
            {
               testResult.Result = "UpdateFailure_ChkEngineDir_No64_LT";
               testResult.Status = SdRptTbl.StatusType.Warning;
            }
            else if( count > 1 && count64 > 1 )
            {
               testResult.Result = "UpdateFailure_ChkEngineDir_MultipleBoth64_LT";
               testResult.Status = SdRptTbl.StatusType.Error;
            }
            else
            {
               testResult.Result = "UpdateFailure_ChkEngineDir_Multiple64_LT";
               testResult.Status = SdRptTbl.StatusType.Error;
            }
         }
         else 
         {
            // On 32-bit systems only one location exists: none is a Warning, exactly one is
            // normal, and two or more is an Error.
            switch( count )
            {
               case 0:
                  testResult.Result = "UpdateFailure_ChkEngineDir_No32_LT";
                  testResult.Status = SdRptTbl.StatusType.Warning;
                  break;

               case 1:
                  testResult.Result = "UpdateFailure_ChkEngineDir_Single32_LT";
                  testResult.Status = SdRptTbl.StatusType.Information;
                  break;

               default:
                  testResult.Result = "UpdateFailure_ChkEngineDir_Multiple32_LT";
                  testResult.Status = SdRptTbl.StatusType.Error;
                  break;
            }
         }

         return testResult;
      }

      //********************************************************************************
      private int ChkEngineDir(
         TestsSingleCol tests,
         string engine)
      {
         // Resolves the engine key name to a directory id through FsRegMap, then lists that
         // directory's subdirectories in the 32-bit view.
         FsRegMap          fsRegMap          = FsRegMap.Lookup( Db, SelsarexPaths.MakeKeyName( engine ) );
         IDirectoryInfo    dirInfo           = Alvovio.Diag.Os.DirectoryInfo.Lookup( Db, fsRegMap.DirId );
        ICollection<IDirectoryInfo>  revToKeys = dirInfo.GetSubdirs( SystemView.Host32 );
         
         SdRptTbl.StatusType           status;

         // Every listed subdirectory gets the same row status, chosen from the count: one is
         // Information, two is Error, and zero or three or more is Warning. ChkEngineDirs judges
         // the raw count separately.
         switch( revToKeys.Count )
         {
            case 1:
               status = SdRptTbl.StatusType.Information;
               break;

            case 2:
               status = SdRptTbl.StatusType.Error;
               break;

            default:
               status = SdRptTbl.StatusType.Warning;
               break;
         }

         foreach( IDirectoryInfo dir in revToKeys )
            tests.AddTest( status, dir.NativePath, TextCell.WrapType.None );

         // An empty directory still gets a Warning row, so the test table is never blank for this
         // location.
         if( revToKeys.Count == 0 )
            tests.AddTest( SdRptTbl.StatusType.Warning, "UpdateFailure_ChkEngineDir_No_LT", TextCell.WrapType.None );

            // Returning the count lets ChkEngineDirs combine the 32-bit and 64-bit locations.
            return revToKeys.Count;
      }

      //********************************************************************************
      private TestResult ChkProcess()
      {
         TestResult   result = new TestResult( "ChkProcessFailure" );
         SqlWhere     where  = new SqlWhere();

         where.And( ProcessTbl.ProcessName_LTH, SqlWhere.Operator.Like, _IServiceSettings.ProcessName );

         ICollection<Tables.Process> processes = TableRow<Tables.Process, ProcessTbl>.LookupList( Db, where);

         // Exactly two matching processes is the healthy case. One is treated as an Error, while
         // none or more than two are only Warnings.
         switch( processes.Count )
         {
            case 0:
               result.Status  = SdRptTbl.StatusType.Warning;
               result.Result  = LtString.Format( "ChkProcess_NoRunning_LT", _IServiceSettings.ProcessName );
               break;

            case 1:
               result.Status  = SdRptTbl.StatusType.Error;
               result.Result  = LtString.Format( "ChkProcess_OneRunning_LT", _IServiceSettings.ProcessName );
               break;

            case 2:
               result.Status  = SdRptTbl.StatusType.Information;
               result.Result  = LtString.Format( "ChkProcess_TwoRunning_LT", _IServiceSettings.ProcessName );
               break;

            default:
               result.Status  = SdRptTbl.StatusType.Warning;
               result.Result  = LtString.Format( "ChkProcess_MoreThanTwoRunning_LT", _IServiceSettings.ProcessName );
               break;
         }

         return result;
      }

      private TestResult ChkDrivers()
      {
            TestsSingleCol tests = new TestsSingleCol( TestsSingleCol.OptionTypes.AddTestDescription );

            TestResult result =
               new TestResult( "ChkDriverFailure" )
               {
                  Tests = tests
               };

            // Fills the test rows and the counters in one pass over the configured services before
            // the counters are judged.
            DriverStats stats = GetDriverStats( tests );

            // Conditions are checked in priority order. Three drivers all stopped with exit code
            // 1077 give the dedicated Error, and three with two stopped give SomeStopped. Missing
            // drivers are reported only when none is stopped. No drivers at all leaves every
            // counter at zero and falls through to AllRunning.
            if( stats.Total > 0 && stats.NotPresent == 0 && stats.Total == stats.Stopped && stats.Total == stats.ExitCodeIs1077)
            {
               result.Result = "UpdateFailure_ChkDrivers_AllStoppedAndExit1077_LT";
               result.Status = SdRptTbl.StatusType.Error;
            }
            else if( stats.Stopped > 0 )
            {
               result.Result = "EPMP_ChkDrivers_SomeStopped_LT";
               result.Status = SdRptTbl.StatusType.Error;
            }
            else if( stats.NotPresent > 0 )
            {
               result.Result = "UpdateFailure_ChkDrivers_SomeNotPresent_LT";
               result.Status = SdRptTbl.StatusType.Error;
            }
            else
            {
               result.Result = "ChkDrivers_AllRunning_LT";
               result.Status = SdRptTbl.StatusType.Information;
            }

            return result;
         }

      private DriverStats GetDriverStats(
         TestsSingleCol tests)
      {
         DriverStats stats = new DriverStats();

         // Each service goes to ChkDriver, which skips non-drivers and updates the shared stats
         // object in place.
         foreach( Alvovio.Diag.Os.ScService scService in _IServiceSettings.Services )
            ChkDriver( tests, stats, scService );

            return stats;
         }

      //********************************************************************************
      private void ChkDriver(
         TestsSingleCol   tests,
         DriverStats    stats,
         ScService      scService)
      {
         // Non-driver services are ignored entirely and touch no counter or row.
         if( !scService.IsADriver )
            return;
         try
         {
            Tables.Service tableService = Tables.Service.Lookup( Db, scService.ServiceName );

            // Incremented after the lookup, so a lookup that throws counts the driver in
            // NotPresent instead of Total.
            stats.Total += 1;

            if( tableService.ServiceStatus == ServiceTbl.ServiceStatus.ServiceRunning )
            {
               stats.Running += 1;
               tests.AddTest( SdRptTbl.StatusType.Information, LtString.Format( "UpdateFailure_ChkDrivers_DriverIsRunning_LT", tableService.ServiceName ), TextCell.WrapType.None );
            }
            else
            {
               stats.Stopped += 1;

               // Only stopped drivers with exit code 1077 raise ExitCodeIs1077, which ChkDrivers
               // compares against Total. Any other exit code is shown, with the code, as a Warning
               // row.
               if( tableService.ExitCode == 1077 )
               {
                  stats.ExitCodeIs1077 += 1;
                  tests.AddTest( SdRptTbl.StatusType.Error,   LtString.Format( "ChkDriverIsStoppedWithNoStart_LT", tableService.ServiceName ), TextCell.WrapType.None );
               }
               else
                  tests.AddTest( SdRptTbl.StatusType.Warning, LtString.Format( "ChkDriverIsStoppedError_LT",       tableService.ServiceName, tableService.ExitCode ), TextCell.WrapType.None );
            }
         }
         catch
         {
            // Any exception raised in this block lands here and is recorded as the driver being
            // absent.
            stats.NotPresent += 1;
            tests.AddTest( SdRptTbl.StatusType.Warning, LtString.Format( "UpdateFailure_ChkDrivers_DriverNotPresent_LT", scService.ServiceName ), TextCell.WrapType.None );
         }
      }

      //********************************************************************************
      private void SetStatus(
         TestResult engineDirs,
         TestResult processes,
         TestResult drivers)
      {
         // Any Error among the three results makes the whole report an Error, which is what
         // enables CanFixNow.
         if( engineDirs.Status == SdRptTbl.StatusType.Error || 
             processes.Status  == SdRptTbl.StatusType.Error || 
             drivers.Status    == SdRptTbl.StatusType.Error )
         {
            Status = SdRptTbl.StatusType.Error;
            return;
         }

         // With no Error present, any result other than Information lowers the report to Warning.
         if( engineDirs.Status != SdRptTbl.StatusType.Information || 
             processes.Status  != SdRptTbl.StatusType.Information || 
             drivers.Status    != SdRptTbl.StatusType.Information )
         {
            Status   = SdRptTbl.StatusType.Warning;

            SetToWarning( engineDirs );

            return;
         }

         Status = SdRptTbl.StatusType.Information;
      }

      private void AddTests(
         TestResult engineDirs,
         TestResult processes,
         TestResult drivers)
      {
         // Added in the same order they were computed: engine directories, processes, drivers.
         AddTest( engineDirs );
         AddTest( processes );
         AddTest( drivers );
      }

      /// <summary>
      /// Lowers an Error result to Warning and caps its single-column test rows at Warning; any
      /// other status is left untouched.
      /// </summary>
      internal static void SetToWarning(
         TestResult testResult)
      {
         if( testResult.Status != SdRptTbl.StatusType.Error )
            return;

         testResult.Status = SdRptTbl.StatusType.Warning;

         if( testResult.Tests is TestsSingleCol)
            (testResult.Tests as TestsSingleCol).SetMaxStatus( SdRptTbl.StatusType.Warning );
      }

      #region AutofixRHC_UpdateFailure
      /// <summary>
      /// Fix asks the user, DoFix starts the download, and DownloadCompleted sets AutofixResult.
      /// Completed is raised after AutofixResult has been set.
      /// </summary>
      public class Autofix : IAutofixHandlerBackground
      {
         public AutofixResult     AutofixResult { get; set; }
         public string            ErrorMesg { get; set; }
         public EventHandler      Completed { get; set; }
         private string           _File;
         private RemovalTool      _RemovalTool;


         /// <summary>
         /// Reads the flag that DownloadCompleted stores after a finished download; any database
         /// failure reads as not completed.
         /// </summary>
         public bool IsCompleted
         {
            get
            {
               try
               {
                  using( Db db = UserSdb.Current.OpenDb() )
                     return DbVar.Get<bool>( db, "Autofix_" + _AutofixId );
               }
               catch
               {
                  return false;
               }
            }
         }

         public void Fix()
         {
            // Two confirmations are needed. The warning-styled second prompt appears only if the
            // first chose the removal tool, and DoFix runs only when both did.
            string result = LtMessageBox.Show( "AutofixUpdateFailurePrompt_LT", null, "AutofixRunSelsarexRemoval_LT", "Cancel_LT" );

            if( result == "AutofixRunSelsarexRemoval_LT" )
               result = LtMessageBox.Show( SdRptTbl.StatusType.Warning, "AutofixUpdateWarningStatusPrompt_LT", "AutofixUpdateWarningPrompt_LT", "AutofixRunSelsarexRemoval_LT", "Cancel_LT" );

            switch( result )
            {
               case "AutofixRunSelsarexRemoval_LT":
                  DoFix();
                  break;

               default:
                  // Any other answer, including Cancel on either prompt, reports a cancellation.
                  AutofixResult = new AutofixResult().Canceled();
                  OnCompleted();
                  break;
            }
         }

         private void DoFix()
         {
            // The tool is saved under the private temp directory, and RemovalTool deletes any
            // existing copy before downloading.
            _File        = Path.Combine(BrileRoProperties.Current.PrivateTempDir.Path, "Selsarex_Removal_Tool.exe");
            _RemovalTool = new RemovalTool( _File );

            // Subscribed before Download, since Download raises the event at once when the old
            // file cannot be deleted.
            _RemovalTool.DownloadCompleted += DownloadCompleted;

            _RemovalTool.Download();
         }

         private void DownloadCompleted(
            object      sender,
            EventArgs   eventArgs )
         {
            // Unsubscribing first means this handler runs at most once for this tool.
            _RemovalTool.DownloadCompleted -= DownloadCompleted;

            // The progress box exists only once the download has started, so it is closed only in
            // that case.
            if( _RemovalTool.IsProgressedDisplayed )
               _RemovalTool.Close();

            if( _RemovalTool.Status != WebDownload.Status.Completed )
            {
               // A Canceled download maps to a canceled autofix, while Failed or any other
               // incomplete status maps to an error.
               AutofixResult = _RemovalTool.Status == WebDownload.Status.Canceled ? new AutofixResult().Canceled(): new AutofixResult().Error();
               OnCompleted();
               return;
            }

            try
            {
               // The completion flag is stored before the tool is launched; a failure to store it
               // is ignored and does not stop the launch.
               using( Db db = UserSdb.Current.OpenDb() )
                  DbVar.Set( db, "Autofix_" + _AutofixId, true );
            }
            catch{}

            // Waits only until the launched program is idle for input, not until it exits, so
            // Succeeded means the tool was started.
            Framework.WinApi.Process.LaunchChildProcess( _File, null, Framework.WinApi.Process.LaunchFlags.WaitUntilInputIdle);
            AutofixResult = new AutofixResult().Succeeded();

            OnCompleted();
         }

         private void OnCompleted()
         {
            if( Completed != null )
               Completed( this, null );
         }
      }
      #endregion
   }
}
