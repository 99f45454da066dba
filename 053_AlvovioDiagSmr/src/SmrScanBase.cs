/*
 * Runs an SMR scan or removal on a BackgroundWorker, turns SMR status callbacks into translated
 * progress updates and a saved message list, and maps the worker's outcome to a FinalResultType
 * plus a stop ping. A caller normally gets a scan guid with NewScanGuid and then calls StartScan.
 * The subclass's Scan then runs on the worker and can start the program search on a second
 * background thread, syncing with it through two reset events. SmrConfiguration routes every SMR
 * callback into OnSmrMessage. OnSmrMessage records the message and drives both the app-wide
 * progress and the per-run progress controllers. Static helpers check whether the reputation
 * service answers a file-hash query, and they remove duplicate rows from the SMR result tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Authentication;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Framework.WinApi;
using OsApi = Alvovio.Help.OsApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Pings;
using static Alvovio.Diag.Framework.WinApi.Network;

namespace Alvovio.Diag.Smr
{
  public abstract class SmrScanBase
  {
    /// <summary>
    /// Signature of SMR status callbacks; result is a Win32 error code that DoSmrMessage turns into
    /// text for failed item operations.
    /// </summary>
    public delegate void SmrMessageslEventHandler(SmrStatusCode status, string message, string param, int result);

    /// <summary>
    /// Completion callback; the exception is non-null only when the worker stored one as its
    /// result.
    /// </summary>
    public delegate void SmrScanCompleteHandler(FinalResultType type, Exception ex);

    public SmrScanBase()
    {
      // The flag is static, so constructing any instance resets the availability state shared by
      // all scans until UpdateIsRepDbAvailable2 or a RepServerNotAvailable message sets it again.
      IsRepDbAvailable = false;
    }

    ~SmrScanBase()
    {
      // The finalizer releases the Smr object if no caller did; DisposeSmr nulls the property, so
      // an earlier explicit call makes this a no-op.
      DisposeSmr();
    }

    #region Properties

    /// <summary>
    /// Name of the scan activity, used both as the UiActivityType parsed in DoScan and as the
    /// activity in stop pings.
    /// </summary>
    protected abstract string ScanType { get; }
    public abstract bool CreateSmr(string machineId);
    protected abstract void Scan();

    /// <summary>
    /// Engine instance used by scanning, cancel, removal and deserialization; callers must create
    /// it (for example via CreateSmr) before those run.
    /// </summary>
    public Alvovio.Diag.Framework.Win.SMR.Smr Smr { get; set; }
    /// <summary>
    /// Shared by all instances; cleared by any RepServerNotAvailable message and recomputed by
    /// UpdateIsRepDbAvailable2.
    /// </summary>
    public static bool IsRepDbAvailable { get; set; }
    /// <summary>
    /// Program list that SendSmrStatus counts and Remove passes to the engine; DeserializePrograms
    /// can reload it from an undo file.
    /// </summary>
    public SmrProgramList SmrProgramList;

    protected SmrConfiguration SmrConfiguration
    {
      get { return _SmrConfiguration; }
      set
      {
        _SmrConfiguration = value;
        // Hooking the callback here means every configuration assigned by a subclass feeds its
        // status messages into OnSmrMessage without further wiring.
        _SmrConfiguration.UserCallback = OnSmrMessage;
      }
    }

    /// <summary>
    /// Collected pairs of item parameter and Win32 error text for items that could not be removed,
    /// saved, repaired or restored; never cleared by this class.
    /// </summary>
    public List<KeyValuePair<string, string>> OperationErrors
    {
      get { return _OperationErrors; }
    }
    #endregion

    #region Fields

    private string _ScanGuid;
    /// <summary>
    /// Buffered SMR messages; SaveSmrMessageList writes and empties it, and a canceled scan
    /// discards it.
    /// </summary>
    protected List<SmrMessage> _SmrMessageList = new List<SmrMessage>();
    /// <summary>
    /// One worker is shared by both scan and removal, so only one of them can run at a time on an
    /// instance.
    /// </summary>
    protected BackgroundWorker _Bw = new BackgroundWorker();
    private List<KeyValuePair<string, string>> _OperationErrors = new List<KeyValuePair<string, string>>();
    /// <summary>
    /// Set by NewScanGuid; ScanDone subtracts it from the current time to report duration, so it is
    /// only meaningful after NewScanGuid was called.
    /// </summary>
    private DateTime _StartTime;

    /// <summary>
    /// Per-run progress controllers, non-null only while DoScan is running; the progress helpers
    /// skip them when null.
    /// </summary>
    protected ProgressController _OverallProgress;
    protected ProgressController _Progress;

    private SmrConfiguration _SmrConfiguration;

    #endregion

    #region events

    private SmrScanCompleteHandler mScanComplete;

    public event SmrScanCompleteHandler ScanComplete
    {
      add { mScanComplete += value; }
      remove { mScanComplete -= value; }
    }

    private ProgressChangedEventHandler mProgressChanged;

    public event ProgressChangedEventHandler ProgressChanged
    {
      add { mProgressChanged += value; }
      remove { mProgressChanged -= value; }
    }

    #endregion

    #region Methods

    public void DisposeSmr()
    {
      // Disposing and then nulling makes repeated calls, including the one from the finalizer,
      // harmless.
      if (Smr != null)
      {
        Smr.Dispose();
        Smr = null;
      }
    }

    public void DeserializePrograms(string undo_file)
    {
      // Requires Smr to be set, since the engine performs the parsing.
      SmrProgramList = Smr.DeserializePrograms(undo_file);
    }


    public static bool UpdateIsRepDbAvailable2(BackgroundWorker bw = null)
    {
      // Sanity check to make sure we are running on a SMR supported OS, otherwise can't check
      if (!IsSMRSupported()) return false;
      // With no network the cached shared value is returned unchanged, rather than being marked
      // unavailable.
      if (!new IsNetv4Connected().Status) return IsRepDbAvailable;

      var query = new SmrReputationQuery();
      // Opens the query with a client id, service host, display name and the proxy settings from
      // the current threat scan configuration.
      query.BeginQuery("REPUTATION_CLIENT_ID_PLACEHOLDER", "reputation-service.example", "Support Tool", ThreatScanSettings.Current.Proxy.GetProxyConfig());

      // Always check rep cloud by shasta file hash in v4
      SmrFileInfo shasta_info = GetBrileRoSmrFileInfo();
      // The only item queried is the hash of this tool's own executable, so the query tests
      // reachability rather than any scanned file.
      query.AddToQuery(shasta_info);

      query.SubmitQuery();

      //  Wait for no more than a minute if nothing else
      try
      {
        // Waiting and the result fetch are both wrapped so any exception leaves the flag false
        // instead of escaping to the caller.
        if (WaitForResults(query, bw))
        {
          try
          {
            //  Get result, make sure that query succeeds
            byte[] hash = SmrLpRep.HexStrToData(shasta_info.SHA256Hash);
            // Availability is decided by whether the lookup for the hex-decoded SHA256 hash
            // returns within 60 seconds without throwing.
            var item = query.GetResult(hash, 60000);
            IsRepDbAvailable = true;
          }
          catch (Exception)
          {
            IsRepDbAvailable = false;
          }
        }
        else
        {
          IsRepDbAvailable = false;
        }
      }
      catch (Exception)
      {
        IsRepDbAvailable = false;
      }

      return IsRepDbAvailable;
    }

    private static bool WaitForResults(SmrReputationQuery query, BackgroundWorker bw)
    {
      const int total_wait_milliseconds = 60000;
      const int single_wait_milliseconds = 250;

      // Polls in 250 ms slices up to a 60000 ms budget, so at most 240 attempts; between slices a
      // pending worker cancellation can stop the wait early.
      for (int timeout = 0; timeout < total_wait_milliseconds; timeout += single_wait_milliseconds)
      {
        try
        {
          query.WaitForResults(single_wait_milliseconds);
          return true;
        }
        catch (SmrException smr_err)
        {
          // Only this specific error code is treated as "not ready yet" and leads to another
          // slice; any other SmrException or exception ends the wait as a failure.
          if (smr_err.Code == -2147023436)
          {
            // Pass control back to calling thread
            if (bw != null && bw.CancellationPending)
              return false;
            continue;
          }
          return false;
        }
        catch (Exception)
        {
          return false;
        }
      }
      // Reached when all 240 slices produced the retry code, which counts as no results.
      return false;
    }

    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
    protected static SmrFileInfo GetBrileRoSmrFileInfo()
    {
      // Do NOT use App.Current.OpenDbLang(), because it gets called when opening a DbLang set, which hasn't been translated yet, leading to an infinite recursion.

      using (App.Current.Sdb.OpenDb())
      {
        // Checking SSL cert on hopak needs shasta SHA256 hash as the webserver is pinned to SHA256 certs. 
        // To make ssl_cm work in offline mode we must always send both shasta and huron hashes.
        // shasta must be sent first for hopak web server to accept it.

        string shasta_pathname = Path.Combine(App.Current.ExecutionDir, "SymDiag.exe");
        // Falls back to a second executable name in the same directory when the first is absent;
        // no existence check is made on the fallback before hashing.
        if (!File.Exists(shasta_pathname))
        {
          shasta_pathname = Path.Combine(App.Current.ExecutionDir, "SHViewer.exe");
        }

        SmrFileInfo shasta_info = null;
        using (App.Current.Sdb.OpenDb())
        {
          string md5 = "", sha256 = "";
          // Both MD5 and SHA256 are computed from the file contents and carried together in the
          // SmrFileInfo sent to the reputation query.
          FileInfoCollector.ComputeFileHashes(shasta_pathname, out md5, out sha256); 
          shasta_info = new SmrFileInfo(shasta_pathname, md5, sha256);
        }
        return shasta_info;
      }

    }

    public void StartScan()
    {
      try
      {
        // A second StartScan while the worker is busy is ignored rather than queued.
        if (!_Bw.IsBusy)
        {
          _Bw.WorkerReportsProgress = true;
          _Bw.WorkerSupportsCancellation = true;

          // lets always use background worker, a bug might cause a UI thread hang
          _Bw.DoWork += DoScan;
          _Bw.RunWorkerCompleted += ScanDone;
          _Bw.ProgressChanged += RelayProgressChanged;
          _Bw.RunWorkerAsync();
        }
      }
      catch (Exception)
      {
      }
    }

    private void RelayProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // Copying the delegate first avoids a null call if the last subscriber is removed between
      // the check and the invocation.
      var tmp = mProgressChanged;
      if (tmp != null)
      {
        tmp(sender, e);
      }
    }

    public void CancelScan()
    {
      try
      {
        // Requesting worker cancellation first lets CheckForCancel in Scan throw, while Abort
        // stops the engine's own work; any failure, including a missing engine, is swallowed.
        _Bw.CancelAsync();
        Smr.Abort();
        OnCancel();
      }
      catch (Exception)
      {
        // ignore any errors we might get
      }
    }

    /// <summary>
    /// Hook for subclasses to stop their own work when a cancel is requested.
    /// </summary>
    protected virtual void OnCancel()
    {
    }

    // this runs on the BackgroundWorker thread
    private void DoScan(object sender, DoWorkEventArgs e)
    {
      // Unsubscribing at entry means this handler runs once per StartScan, leaving the worker free
      // for SmrRemove later.
      _Bw.DoWork -= DoScan;

      // Do NOT use BackgroundWorker.ReportProgress(), because it hangs the support tool when the window is being closed.
      // Instead, implement BackgroundWorker progress using SdProgress.
      _OverallProgress = new ProgressController(_Bw, "Overall");
      // Two named controllers: one for overall steps and one for the current script's
      // sub-progress.
      _Progress = new ProgressController(_Bw, "Script");

      try
      {
        // Throws if ScanType does not match an enum member; the catch reports it and the scan
        // still runs.
        UiActivityType ui_activity = SdConvert.GetEnumItem<UiActivityType>(ScanType);
        // we use the discrete GhostbustEx.exe in virusremovaltool, shouldn't need to send this
        // virusremovaltool doesn't have interop , and it could invalidate legacy results from real shasta
        if (ui_activity != UiActivityType.SPE)
          new JsonPing<UiAction>(new UiAction() 
          {
            Activity = ui_activity,
            Mode = App.Current.IsSilentMode ? UiModeType.Silent : UiModeType.GUI
          }).Send();
      }
      catch (Exception er)
      {
        // Failures sending the UI activity ping never block the scan itself.
        er.ReportToAlvovio();
      }
        
      try
      {
        // perform the actual smr scan
        Scan();
      }
      catch (OperationCanceledException)
      {
        // user abort
        e.Cancel = true;
      }
      catch (Exception er)
      {
        // report some fatal exception
        e.Result = er;
      }
      finally
      {
        // Clearing in finally ensures progress helpers called after the run, or during Remove,
        // update only the app-wide progress.
        _OverallProgress = null;
        _Progress = null;
      }
    }

    /// <summary>
    /// Called from ScanDone before result mapping, with whether the run was canceled or had no
    /// completion args.
    /// </summary>
    protected virtual void OnScanDone(bool canceled)
    {
    }

    /// <summary>
    /// Subclasses call this inside Scan; the thrown exception is caught in DoScan and turned into a
    /// canceled result.
    /// </summary>
    protected void CheckForCancel()
    {
      if (_Bw.CancellationPending)
      {
        throw new OperationCanceledException();
      }
    }

    /// <summary>
    /// When set by a subclass it overrides cancel, failure and success in ScanDone.
    /// </summary>
    public bool RebootRequired { get; protected set; }

    // this runs on the UI thread
    private void ScanDone(object sender, RunWorkerCompletedEventArgs e)
    {
      // Self-unsubscribing so each run reports completion once even though Remove subscribes it
      // again.
      _Bw.RunWorkerCompleted -= ScanDone;

      // A null args object is treated as canceled, which also keeps the later e.Result access from
      // running on null.
      bool is_canceled = (e == null || e.Cancelled);
      OnScanDone(is_canceled);

      Exception ex = null;

      if (is_canceled)
      {
        _SmrMessageList.Clear();
      }
      else
      {
        // Result is read only when not canceled, because RunWorkerCompletedEventArgs.Result throws
        // when Cancelled is true.
        ex = e.Result as Exception;
        SaveSmrMessageList();
      }

      FinalResultType resultType = FinalResultType.None;
      TimeSpan ts = DateTime.Now.Subtract(_StartTime);

      // Priority is reboot, then cancel, then failure, then success; in the reboot case the stop
      // ping uses a fixed activity name instead of ScanType.
      if (RebootRequired)      
      {
        resultType = FinalResultType.ScanRebootRequired;
        new PingStop("RootkitScanPrep", _ScanGuid, PingStop.StatusType.None, ts.TotalSeconds);
      }
      else if (is_canceled)
      {
        resultType = FinalResultType.ScanCancel;
        new PingStop(ScanType, _ScanGuid, PingStop.StatusType.Cancelled, ts.TotalSeconds);
      }
      else if (e.Result != null) 
      {
        resultType = FinalResultType.ScanFailure;
        new PingStop(ScanType, _ScanGuid, PingStop.StatusType.Failed, ts.TotalSeconds);
      }
      else
      {
        // Subclasses choose the success result through OkResult; by default it is None.
        resultType = OkResult;
        new PingStop(ScanType, _ScanGuid, PingStop.StatusType.None, ts.TotalSeconds);
      }

      OnScanComplete(resultType, ex);
    }

    /// <summary>
    /// Override point for the result type reported on a successful, uncanceled run without a
    /// reboot.
    /// </summary>
    protected virtual FinalResultType OkResult
    {
      get { return FinalResultType.None; }
    }

    public static void ClearDuplicateSPEDataOnDisplay()
    {
      try
      {
        using (var db = App.Current.Sdb.OpenDb())
        {
          Sql.TransactionBegin(db);
          // Keeps the lowest RowId of each group with equal SmrType, Name, SmrTarget and
          // SmrDisposition; for example rows 3, 7 and 9 with the same key leave only 3.
          Sql.ExecuteNonScalar(db, "DELETE FROM SmrFileTbl WHERE RowId NOT IN (SELECT MIN(RowId) FROM SmrFileTbl GROUP BY SmrType,Name,SmrTarget,SmrDisposition)");
          // Removes side effects whose file foreign key no longer matches a remaining file row,
          // such as those attached to rows 7 and 9 above; this runs after the file delete so
          // orphans can be found.
          Sql.ExecuteNonScalar(db, @"Delete From SmrSideEffectTbl where SmrFileRowIdFK NOT IN (  
                                        Select SmrSideEffectTbl.SmrFileRowIdFK  From SmrFileTbl
                                        Inner Join SmrSideEffectTbl on SmrFileTbl.RowId = SmrSideEffectTbl.SmrFileRowIdFK 
                                        )");
          Sql.TransactionEnd(db);
        }
      }
      catch (Exception e)
      {
        // Errors are reported instead of thrown, so display code calling this continues either
        // way.
        e.ReportToAlvovio();
      }
    }

    #endregion

    #region Events

    private void OnScanComplete(FinalResultType type, Exception result)
    {
      // Invoked from ScanDone after OnScanDone, so overrides have already seen the cancel state
      // when subscribers are called.
      if (mScanComplete != null)
      {
        mScanComplete(type, result);        
      }
    }

    private void OnSmrMessage(SmrStatusCode status, string message, string param, int result)
    {
      // Messages are buffered before UI handling so they are saved even if display handling
      // throws.
      _SmrMessageList.Add(new SmrMessage(status, message, param, result));
      DoSmrMessage(status, message, param, result);
    }

    #endregion

    #region Utilities

    protected void SendSmrStatus()
    {
      SpeScanStatus status = new SpeScanStatus();

      if (SmrProgramList != null)
      {
        // Each program adds to at most one disposition counter; for example an UnwantedSmr program
        // found by reputation adds one to CanRepair and one to DetectionsRep.
        foreach (SmrProgram program in SmrProgramList)
        {
          switch (program.Disposition)
          {
            case ProgramDisposition.GoodSmr:
              status.NotSuspicious++;
              break;
            case ProgramDisposition.NotSuspiciousButCanRemove:
              status.NotSuspiciousCantRepair++;
              break;
            case ProgramDisposition.UnwantedSmr:
              status.CanRepair++;
              break;
            case ProgramDisposition.UnwantedSmrCannotRemove:
              status.CantRepair++;
              break;
          }
          // Any disposition other than GoodSmr, including ones not in the switch, counts as a
          // detection, split by whether the reason was reputation or the engine.
          if (program.Disposition != ProgramDisposition.GoodSmr)
          {
            if (program.Reason == SmrReason.AppRep)
              status.DetectionsRep++;
            else
              status.DetectionsEngine++;
          }
        }
      }
      // With no program list the ping is still sent with all counters at zero.
      status.SendPing();
    }

    public void SaveSmrMessageList()
    {
      if (_SmrMessageList != null)
      {
        using (var db = App.Current.Sdb.OpenDb())
        {
          // All buffered messages are written in one transaction, and the list is cleared
          // afterwards so a later call does not write them again.
          Sql.TransactionBegin(db);
          foreach (SmrMessage message in _SmrMessageList)
          {
            message.Write(db);
          }
          Sql.TransactionEnd(db);
          _SmrMessageList.Clear();
        }
      }
    }

    public string NewScanGuid()
    {
      // Sets both the guid used by stop pings and the start time used for their duration; call
      // this before starting so ScanDone reports the right run.
      _ScanGuid = SdGuid.Guid();
      _StartTime = DateTime.Now;
      return _ScanGuid;
    }

    #endregion

    public static bool IsSMRSupported()
    {
      // Returns the OS helper's check; UpdateIsRepDbAvailable2 uses it to refuse to query on
      // unsupported systems.
      return OsApi.IsNotXpRTM();
    }

    #region SMR Remove

    public void Remove()
    {
      // Removal drives only the app-wide sub-progress, since the per-run controllers exist only
      // inside DoScan.
      ResetProgress(ProgressModeType.Auto, (LtStringEx)"RemovingRisks_LT", 100);

      _Bw.DoWork += SmrRemove;
      // Reuses ScanDone so removal produces the same result mapping, message save and stop ping as
      // a scan.
      _Bw.RunWorkerCompleted += ScanDone;
      _Bw.RunWorkerAsync();
    }

    // this runs on the BackgroundWorker thread
    private void SmrRemove(object sender, DoWorkEventArgs e)
    {
      // Self-unsubscribing keeps a later StartScan from also running removal.
      _Bw.DoWork -= SmrRemove;

      try
      {
        // Removes the programs in the current SmrProgramList, which must have been found by a scan
        // or loaded by DeserializePrograms.
        Smr.RemovePrograms(SmrProgramList);
      }
      catch (Exception er)
      {
        // report some fatal exception
        e.Result = er;
      }
    }

    #endregion

    #region Progress Display Helper Function

    internal void IncrementOverallProgress()
    {
      // Every progress helper updates the app-wide progress first and then mirrors the change to
      // the per-run controller when a scan is running.
      App.Current.ProgressOverall.Increment();
      if (_OverallProgress != null)
      {
        _OverallProgress.Increment();
      }
    }

    internal void ResetOverallProgress(ProgressModeType mode, LtStringEx operation, long? total, int update_step = 1)
    {
      App.Current.ProgressOverall.Reset(mode, operation, total, update_step);
      if (_OverallProgress != null)
      {
        // A null total becomes zero for the controller, while the app-wide progress receives the
        // nullable value unchanged.
        _OverallProgress.Reset(mode, operation.Id, total.GetValueOrDefault(), update_step);
      }
    }

    internal void SetOverallProgressItemCountStr(string str)
    {
      App.Current.ProgressOverall.ItemCountStr = str;
      if (_OverallProgress != null)
      {
        // The controller receives the same string as its progress text id.
        _OverallProgress.ProgressLTID = str;
      }
    }

    internal void IncrementProgress()
    {
      App.Current.ProgressSubItem.Increment();
      if (_Progress != null)
      {
        _Progress.Increment();
      }
    }

    internal void IncrementProgress(string message, bool translate = true)
    {
      App.Current.ProgressSubItem.Increment(message, translate);
      if (_Progress != null)
      {
        // The translate flag is passed to both targets, so raw text stays untranslated in each.
        _Progress.Increment(message, translate);
      }
    }

    internal void ResetProgress(ProgressModeType mode, long? total)
    {
      App.Current.ProgressSubItem.Reset(mode, total);
      if (_Progress != null)
      {
        // This overload passes no operation id and a fixed update step of 1.
        _Progress.Reset(mode, null, total.GetValueOrDefault(), 1);
      }
    }

    internal void ResetProgress(ProgressModeType mode, LtStringEx operation, long? total, int update_step = 1)
    {
      App.Current.ProgressSubItem.Reset(mode, operation, total, update_step);
      if (_Progress != null)
      {
        _Progress.Reset(mode, operation.Id, total.GetValueOrDefault(), update_step);
      }
    }

    internal void UpdateProgress(string message, bool translate = true)
    {
      App.Current.ProgressSubItem.Update(message, translate);
      if (_Progress != null)
      {
        // Translatable messages go to the id property and raw text to the plain message property.
        if (translate)
          _Progress.MessageLTID = message;
        else
          _Progress.Message = message;
      }
    }

    internal void SetProgressItemCountStr(string str)
    {
      App.Current.ProgressSubItem.ItemCountStr = str;
      if (_Progress != null)
      {
        _Progress.ProgressLTID = str;
      }
    }
    #endregion

    #region Show SMR IPC messages

    // Report any messages not yet translated
    private static Set<string> reported_messages = new Set<string>();
    /// <summary>
    /// The static set is shared by all instances, so each distinct message text is reported at most
    /// once per process.
    /// </summary>
    private static void ReportUntranslatedMessage(SmrStatusCode status, string msg)
    {
      // Report each message only once
      if (!reported_messages.Contains(msg))
      {
        reported_messages.Add(msg);
        new UntranslatedSmrMessage(status, msg);
      }
    }

    // Get database strings in a balanced catch function
    private string TranslateSmrMessage(SmrStatusCode status, string msg, string expected, string ltid)
    {
      // Null text is treated as empty so the comparison and return value are never null.
      msg = msg ?? "";

      // return English string as found
      if (msg != expected)
      {
        ReportUntranslatedMessage(status, msg);
        return msg;
      }

      try
      {
        using (DbLang DbLang = App.Current.OpenDbLang(TranslationContext.DatabaseKeys))
        {
          return LtStringEx.Translate(ltid, DbLang);
        }
      }
      catch { }
      // If the language database cannot be opened or the lookup throws, the English text is shown
      // instead.
      return msg;
    }
    // Get database strings in balanced catch functions
    private string TranslateSmrMessage(SmrStatusCode status, string message)
    {
      // Maps each known status to the English text SMR is expected to send and the translation id
      // to use; unknown statuses are reported and shown as received.
      switch (status)
      {
        case SmrStatusCode.Aborting: return TranslateSmrMessage(status, message, "Aborting", "SmrStatusAborting_LT");
        case SmrStatusCode.CannotRemoveItem: return TranslateSmrMessage(status, message, "Item can't be removed", "SmrStatusCannotRemoveItem_LT");
        case SmrStatusCode.CannotSaveItem: return TranslateSmrMessage(status, message, "Item can't be saved", "SmrStatusCannotSaveItem_LT");
        case SmrStatusCode.EvaluatingFile: return TranslateSmrMessage(status, message, "Evaluating file", "SmrStatusEvaluatingFile_LT");
        case SmrStatusCode.EvaluatingInfectedFile: return TranslateSmrMessage(status, message, "Evaluating infected file", "SmrStatusEvaluatingInfectedFile_LT");
        case SmrStatusCode.ExaminingLoadPoint: return TranslateSmrMessage(status, message, "Examining load point", "SmrStatusExaminingLoadPoint_LT");
        case SmrStatusCode.GatheringLoadPoints: return TranslateSmrMessage(status, message, "Gathering load points", "SmrStatusGatheringLoadPoints_LT");
        case SmrStatusCode.ProcessingData: return TranslateSmrMessage(status, message, "Processing data", "SmrStatusProcessingData_LT");
        case SmrStatusCode.SubmittingData: return TranslateSmrMessage(status, message, "Submitting data", "SmrStatusSubmittingData_LT");
        case SmrStatusCode.FinishedSubmittingData: return TranslateSmrMessage(status, message, "Finished submitting data", "SmrStatusFinishedSubmittingData_LT");
        case SmrStatusCode.FinishedRemovingItem: return TranslateSmrMessage(status, message, "Finished removing item", "SmrStatusFinishedRemovingItem_LT");
        case SmrStatusCode.RemovingItem: return TranslateSmrMessage(status, message, "Removing item", "SmrStatusRemovingItem_LT");
        case SmrStatusCode.FinishedSubmittingItem: return TranslateSmrMessage(status, message, "Finished submitting item", "SmrStatusFinishedSubmittingItem_LT");
        case SmrStatusCode.SubmittingItem: return TranslateSmrMessage(status, message, "Submitting item", "SmrStatusSubmittingItem_LT");
        case SmrStatusCode.FinishedPreparingRootkitScan: return TranslateSmrMessage(status, message, "Finished preparing for rootkit scan", "SmrStatusFinishedPreparingRootkitScan_LT");
        case SmrStatusCode.PreparingRootkitScan: return TranslateSmrMessage(status, message, "Preparing settings for rootkit scan", "SmrStatusPreparingRootkitScan_LT");
        case SmrStatusCode.RepInfoNotAvailable: return TranslateSmrMessage(status, message, "Reputation info not available for file", "SmrStatusRepInfoNotAvailable_LT");
        case SmrStatusCode.RepServerNotAvailable: return TranslateSmrMessage(status, message, "Reputation server not available", "SmrStatusRepServerNotAvailable_LT");
        case SmrStatusCode.LoadPointError: return TranslateSmrMessage(status, message, "Load point error", "SmrStatusLoadPointError_LT");
        case SmrStatusCode.RestoreItemComplete: return TranslateSmrMessage(status, message, "Finished restoring item", "SmrStatusRestoreItemComplete_LT");
        case SmrStatusCode.RestoreItemStart: return TranslateSmrMessage(status, message, "Restoring item", "SmrStatusRestoreItemStart_LT");
        default: ReportUntranslatedMessage(status, message); return message;
      }
    }
    protected void DoSmrMessage(SmrStatusCode status, string message, string param, int result)
    {
      // translate message for GUI display
      message = TranslateSmrMessage(status, message);

      // update the UI
      string str;
      switch (status)
      {
        case SmrStatusCode.ProcessingData:
          // The count is read from param with the " items" suffix removed, so "42 items" resets
          // sub-progress to a numeric count of 42; the param must reduce to an integer for
          // Convert.ToInt32.
          if (!string.IsNullOrEmpty(param))
          {
            IncrementOverallProgress();
            str = param.Replace(" items", string.Empty);
            ResetProgress(ProgressModeType.NumericalCount, Convert.ToInt32(str));
            UpdateProgress(message, false);
          }
          else
          {
            // Here param is null or empty, so only the message remains meaningful.
            UpdateProgress(message + Environment.NewLine + param, false);
          }
          break;
        case SmrStatusCode.GatheringLoadPoints:
        case SmrStatusCode.ExaminingLoadPoint:
        case SmrStatusCode.EvaluatingFile:
          IncrementProgress(message + Environment.NewLine + param, false);
          break;
        case SmrStatusCode.SubmittingData:
        case SmrStatusCode.FinishedSubmittingData:
          // Reaching the submission stage switches the display to a marquee and releases work
          // waiting in RunParallelWithSmr.
          OnCompilingData();
          break;
        case SmrStatusCode.RepServerNotAvailable:
          // A single server-unavailable message marks the shared flag false for all instances.
          IsRepDbAvailable = false;
          break;
        case SmrStatusCode.RepInfoNotAvailable:
          break;
        case SmrStatusCode.CannotRemoveItem:
        case SmrStatusCode.CannotSaveItem:
        case SmrStatusCode.CantRepairVirusOrSpyware:
        case SmrStatusCode.CannotRestoreItem:
          // The result code is turned into its Win32 error text and stored with the item name
          // before the progress line is shown.
          OperationErrors.Add(new KeyValuePair<string, string>(param, new Win32Exception(result).Message));
          IncrementProgress(message + Environment.NewLine + param, false);
          break;
        default:
          IncrementProgress(message + Environment.NewLine + param, false);
          break;
      }
    }

    protected virtual void OnCompilingData()
    {
      // Virtual so subclasses can change what happens at the compiling-data stage; the default
      // also signals the compiling-data event.
      ShowCompilingDataProgress();
    }

    private void ShowCompilingDataProgress()
    {
      ResetProgress(ProgressModeType.Marquee, null);
      // A non-breaking space is set instead of an empty string, as the existing comment notes.
      SetProgressItemCountStr("\u00A0");//Don't set it to empty in case of possible issues
      UpdateProgress(LtStringEx.Translate("CompilingData_LT", null, null), false);
      // Signaling here lets RunParallelWithSmr callers proceed once SMR has moved on to compiling
      // data.
      SmrFspCompilingData.Set();
    }
    #endregion

    #region Calling SMR on a background thread

    /// <summary>
    /// True while a background program search started by FindSuspiciousProgramsInBackground is
    /// running; the background action clears it when done.
    /// </summary>
    bool SmrStarted;
    /// <summary>
    /// Set when SMR reaches the compiling-data stage or finishes, and released waiters in
    /// RunParallelWithSmr.
    /// </summary>
    ManualResetEvent SmrFspCompilingData = new ManualResetEvent(false);
    /// <summary>
    /// Set only when the background search ends, whether it succeeded or threw.
    /// </summary>
    ManualResetEvent SmrFspComplete = new ManualResetEvent(false);
    /// <summary>
    /// Result and captured exception of the last background search; at most one of them is non-null
    /// after it ends.
    /// </summary>
    SmrProgramList SmrFspPrograms;
    Exception SmrFspException;

    protected void FindSuspiciousProgramsInBackground()
    {
      SdAction action = null;

      // A call while a search is already running does nothing, so it cannot start a second search
      // on the same engine.
      if (!SmrStarted)
      {
        SmrStarted = true;
        SmrFspPrograms = null;
        SmrFspException = null;
        // Both events and the results are reset before the search starts so waiters do not see the
        // previous run's state.
        SmrFspCompilingData.Reset();
        SmrFspComplete.Reset();

        if (action == null)    // if anonymous action in unused...
          action = () =>
          {
            try
            {
              SmrFspPrograms = Smr.FindSuspiciousPrograms();
            }
            catch (Exception e)
            {
              SmrFspPrograms = null;
              SmrFspException = e;
            }
            finally
            {
              // The finally block sets both events and clears the flag even on failure, so
              // WaitForSmr and RunParallelWithSmr never stay blocked after the search ends.
              SmrFspCompilingData.Set();
              SmrFspComplete.Set();
              SmrStarted = false;
            }

          };

        // The search runs on a separate background thread while the caller, usually Scan on the
        // worker, can keep doing other work.
        SdBackgroundWorker.Do(action, null);
      }
    }

    protected SmrProgramList WaitForSmr()
    {
      if (SmrStarted)
      {
        // While the search is still running, the display switches to compiling-data progress
        // before the caller blocks until completion.
        ShowCompilingDataProgress();
        SmrFspComplete.WaitOne();
      }
      if (SmrFspException != null)
      {
        // The exception captured on the background thread is rethrown here so Scan's failure path
        // in DoScan reports it.
        throw SmrFspException;
      }
      // If no search was ever started this returns whatever the last run left, which may be null.
      return SmrFspPrograms;
    }

    protected void RunParallelWithSmr(SdAction action)
    {
      if (SmrStarted)
      {
        // Blocks until SMR reaches compiling data or finishes, then runs the action on the calling
        // thread; with no search running it runs at once.
        SmrFspCompilingData.WaitOne();
      }
      action();
    }

    #endregion

  }
}
