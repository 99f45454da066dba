/*
 * A WPF page and its view model save the diagnostic report, upload it to a support FTP, SFTP or
 * MFT server, and optionally create a support case or attach the upload to an existing one. Each
 * public entry point (CreateCase, UploadFtp, UploadMft, AttachToSfdc) sets the label and flags,
 * then hands a closure to StartBackgroundWorker. That closure chains SaveFile, UploadFile and, for
 * case flows, AttachEvidence. Progress flows back through UpdateProgress into bound properties.
 * OnCompleted reads the shared fields (SavedPath, UploadedPath, uploader, IsCaseCreated,
 * IsCaseUpdated) to pick the confirmation text and ping, or it reruns the same worker after a
 * login failure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Sfdc;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Pings;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for SfdcUploadPage.xaml
    /// </summary>
    public partial class SfdcUploadPage : UserControl
    {
        /// <summary>
        /// Returns null if LayoutRoot's DataContext is ever replaced by something other than an
        /// SfdcUploadPageVM.
        /// </summary>
        internal SfdcUploadPageVM ViewModel { get { return this.LayoutRoot.DataContext as SfdcUploadPageVM; } }

        public SfdcUploadPage()
        {
            this.InitializeComponent();
            // The view model reaches back into named elements such as CaseDetails and Progress, so
            // InitializeComponent must run before it is created.
            this.LayoutRoot.DataContext = new SfdcUploadPageVM(this);
        }
    }

    [Alvovio.Diag.Framework.Language.Localize]
    public class SfdcUploadPageVM : SfdcSessionViewModel<SfdcUploadPage>
    {
        /// <summary>
        /// OnCompleted moves the parent from this page to SfdcUploadVM.Page.ConfirmUpload when it
        /// finishes.
        /// </summary>
        public override SfdcUploadVM.Page PageId { get { return SfdcUploadVM.Page.Upload; } }

        /// <summary>
        /// Takes the segment after the last '/' of UploadedPath. For example,
        /// "incoming/123/report.sdbz" gives "report.sdbz", a value with no '/' is returned whole,
        /// and null stays null.
        /// </summary>
        private string UploadedFilename
        {
            get
            {
                if (this.UploadedPath == null) return null;
                int index = this.UploadedPath.LastIndexOf('/');
                if (index < 0)
                    return this.UploadedPath;
                return this.UploadedPath.Substring(index + 1);
            }
        }
        public LtString Label { get; set; }

        private string _KbProgressText;
        public string KbProgressText { get { return _KbProgressText; } set { _KbProgressText = value; this.OnPropertyChanged("KbProgressText"); } }
        private string _TimeRemaining;
        public string TimeRemaining { get { return _TimeRemaining; } set { _TimeRemaining = value; this.OnPropertyChanged("TimeRemaining"); } }

        private int _Progress;
        public int Progress { get { return _Progress; } set { _Progress = value; this.OnPropertyChanged("Progress"); } }

        private string _Operation;
        public string Operation { get { return _Operation; } set { _Operation = value; this.OnPropertyChanged("Operation"); } }

        /// <summary>
        /// There is no change notification here; the setter rebinds the CaseDetails panel directly.
        /// Because it touches the view, it must run on the UI thread, which is why CreateCase
        /// assigns it through InvokeUiThread.
        /// </summary>
        private SfdcCasesPageVM.CaseInfo _Case;
        public SfdcCasesPageVM.CaseInfo Case
        {
            get { return _Case; }
            set
            {
                _Case = value;
                View.CaseDetails.DataContext = value;
            }
        }

        private bool _IsSev1;
        public bool IsSev1
        {
            get { return _IsSev1; }
            set { _IsSev1 = value; this.OnPropertyChanged("IsSev1"); }
        }

        public SfdcUploadPageVM(SfdcUploadPage view) : base(view) { }

        /// <summary>
        /// These fields survive a rerun of the same worker after a login failure. A set SavedPath
        /// makes SaveFile skip saving, and UploadedPath stays null until an upload succeeds.
        /// </summary>
        private string SavedPath;
        private string UploadedPath;
        /// <summary>
        /// IsCaseCreated makes a rerun skip case creation. IsCaseUpdated becomes true when
        /// AddEvidence succeeds or an MFT upload succeeds, and OnCompleted uses it to choose
        /// between the success and attach-failed messages.
        /// </summary>
        private bool IsCaseUpdated = false;
        private bool IsCaseCreated = false;
        private bool IsCreateCase = false;

        /// <summary>
        /// _UploadStartTime is set by the first fractional progress report and is the base for the
        /// time-remaining estimate. _LastTextUpdate throttles text refreshes, and _LastUpdateValue
        /// keeps the last known fraction for heartbeat refreshes.
        /// </summary>
        private DateTime? _UploadStartTime = null;
        private DateTime _LastTextUpdate = DateTime.MinValue;
        private double? _LastUpdateValue = null;
        /// <summary>
        /// Size of the saved file in whole KB, from integer division by 1024. It stays at its
        /// previous value (initially zero) if the file size can't be read.
        /// </summary>
        private ulong _TotalSizeKb;
        /// <summary>
        /// Hex strings without dashes, built from the uploader's hashes. They stay null when the
        /// uploader provides none.
        /// </summary>
        private string md5 = null;
        private string sha256 = null;
        private bool _IsSfdcCase;
        public bool IsSfdcCase { get { return _IsSfdcCase; } set { _IsSfdcCase = value; this.OnPropertyChanged("IsSfdcCase"); } }

        /// <summary>
        /// Wraps fn in a worker bound to the current session and wires OnCompleted and
        /// UpdateProgress as callbacks. The worker is kept in _Worker so OnCompleted can call
        /// RunWorkerAsync on it again for a retry.
        /// </summary>
        private void StartBackgroundWorker(SdBackgroundWorker.WorkFn<SfdcBackgroundWorker, bool> fn)
        {
            // The case details panel appears only for case flows, so every caller sets IsSfdcCase
            // before calling this.
            this.View.CaseDetails.Visibility = this.IsSfdcCase ? Visibility.Visible : Visibility.Collapsed;

            // OnCompleted treats a null uploader as "upload never started", so an uploader left
            // over from an earlier run must not leak into this one.
            this.uploader = null;
            //http://www.drdobbs.com/parallel/documenting-background-events-with-event/224201338
            this._Worker = new SfdcBackgroundWorker(this.Parent.SfdcSession).Do((SfdcBackgroundWorker bw) =>
            {
                try
                {
                    return fn(bw);
                }
                catch (OperationCanceledException)
                {
                    // A cancel is pinged and then rethrown, so the worker's completion still sees
                    // the cancellation.
                    JsonPing.Send(new UiAction() { Activity = UiActivityType.LogFileUpload, Mode = UiModeType.LogFileUploadCancelled });
                    throw;
                }
            }, this.OnCompleted, this.UpdateProgress);
        }

        /// <summary>
        /// UserState comes in three forms: null is the once-a-second heartbeat from UploadFile's
        /// responsiveness checker, a string is a localized step id, and a double? is the upload
        /// fraction from 0 to 1.
        /// </summary>
        private void UpdateProgress(ProgressChangedEventArgs e)
        {
            this.Progress = e.ProgressPercentage;

            // A heartbeat refreshes only the text, reusing the last fraction, so the time
            // remaining keeps moving while the uploader is silent. It does nothing until the
            // upload has started.
            if (e.UserState == null && _UploadStartTime.HasValue)
            {
                // Progress updates are unreliable when they don't come from the ProgressChangedEvent, because they're
                // being webscraped to display information that would normally be reported via ProgressChangedEvent.
                this.UpdateProgressText(null);
            }

            if (e.UserState is string)
            {
                // The uploader also reports its Location as a string; that value is not a step
                // label, so it must not replace Operation.
                if (this.uploader != null && e.UserState.ToString() == this.uploader.Location)
                    return;
                this.Operation = e.UserState.ToString();
                // Clears the figures from the previous step so they don't show under the new
                // label.
                this.KbProgressText = this.TimeRemaining = "";
            }
            // New: If we're asked to display a progress string, calculate it here. This way it'll be using localized text,
            // and it will look the same as the ESF version.
            if (e.UserState is double?)
            {
                if (!_UploadStartTime.HasValue)
                    _UploadStartTime = DateTime.Now;
                // Maps the fraction onto the last 880 of a 1000 scale. For example, 0 gives 120,
                // 0.5 gives 560 and 1 gives 1000; the first 120 (12%) belongs to the save step
                // scaled in SaveFile.
                var pct = (double?)e.UserState * 880 + 120;
                BulletMessageBoxVM.UpdateProgressBar((UInt64)pct.Value, 1000, View.Progress);
                this.UpdateProgressText((double?)e.UserState);
            }
        }

        /// <summary>
        /// Builds the "uploaded of total KB" text and a time-remaining estimate, at most once every
        /// 100 ms, then assigns both to the bound properties on the UI thread.
        /// </summary>
        private void UpdateProgressText(double? d_update)
        {
            try
            {
                // Only update this at 10hz, so it doesn't look jerky
                double d_progress = d_update ?? (_LastUpdateValue ?? 0); // if this update doesn't have a progress, use the most recent one
                // The fraction is stored before the throttle check, so a dropped refresh still
                // updates the value the next heartbeat uses.
                if (d_update != null)
                    _LastUpdateValue = d_update;

                TimeSpan ts = DateTime.Now - _LastTextUpdate;
                // Calls within 100 ms of the last accepted refresh change no text.
                if (ts.TotalMilliseconds > 100)
                {
                    _LastTextUpdate = DateTime.Now;

                    string KbProgressText = null, TimeRemaining = null;

                    if (d_progress == 0)
                    {
                        TimeRemaining = "";
                        KbProgressText = LtString.Format("SfdcUploadProgress_LT", 0, _TotalSizeKb);
                    }
                    else
                    {
                        // For example, 0.25 of 2048 KB gives 512 KB. Math.Min caps the figure at
                        // the total if the fraction ever exceeds 1.
                        ulong KbUploaded = Math.Min(_TotalSizeKb, (ulong)(d_progress * _TotalSizeKb));
                        KbProgressText = LtString.Format("SfdcUploadProgress_LT", KbUploaded, _TotalSizeKb);

                        double TimeElapsedMs = (DateTime.Now - _UploadStartTime.Value).TotalMilliseconds;
                        // This is linear extrapolation: remaining equals elapsed divided by
                        // fraction, minus elapsed. For example, 30 s elapsed at 0.25 gives 120 −
                        // 30 = 90 s. The 0.0001 floor prevents division by zero, and Math.Max
                        // clamps negative results to 0.
                        double TimeRemainingMs = Math.Max((TimeElapsedMs * (1d / Math.Max(d_progress, 0.0001) /* to avoid div_by0 */)) - TimeElapsedMs, 0);

                        TimeSpan time_remaining = TimeSpan.FromMilliseconds(TimeRemainingMs);
                        // The largest unit with at least one whole count is used. For example, 90
                        // s falls into the minutes branch, where FormatTime truncates 1.5 to 1 and
                        // picks the singular text.
                        if (time_remaining.TotalDays >= 1)
                            TimeRemaining = FormatTime(time_remaining.TotalDays, "NDaysRemainingLC_LT", "OneDayRemainingLC_LT");
                        else if (time_remaining.TotalHours >= 1)
                            TimeRemaining = FormatTime(time_remaining.TotalHours, "NHoursRemaining_LT", "OneHourRemaining_LT");
                        else if (time_remaining.TotalMinutes >= 1)
                            TimeRemaining = FormatTime(time_remaining.TotalMinutes, "NMinutesRemaining_LT", "OneMinuteRemaining_LT");
                        else if (time_remaining.TotalSeconds > 0)
                            TimeRemaining = FormatTime(time_remaining.TotalSeconds, "NSecondsRemaining_LT", "OneSecondRemaining_LT");
                        else
                            TimeRemaining = "";
                    }

                    UiProperties.Current.InvokeUiThread(() =>
                    {
                        if (KbProgressText != null)
                            this.KbProgressText = KbProgressText;
                        if (TimeRemaining != null)
                            this.TimeRemaining = TimeRemaining;
                    }, false);
                }
            }
            catch { } // Not a huge deal. Just stops updating the fancy time remaining text
        }

        /// <summary>
        /// Truncates toward zero and uses the singular id only for exactly 1. Negative values, or
        /// any formatting exception, give an empty string.
        /// </summary>
        private string FormatTime(double value, string ltid_plural, string ltid_singular)
        {
            try
            {
                // Despite its name, this variable holds a count in whatever unit the caller
                // passed.
                Int64 days = (Int64)value;
                if (days >= 0)
                {
                    if (days == 1)
                        return LtString.Format(ltid_singular, days);
                    else
                        return LtString.Format(ltid_plural, days);
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Cancel and error end the session and close the window. Otherwise the confirm page starts
        /// at an unexpected-error status, and the branches below refine it from the shared flags;
        /// only a full success sets Success status.
        /// </summary>
        private void OnCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                if (this.IsCaseCreated)
                    this.SendPing(SfdcResultType.CaseCreatedFtpCancelled);

                this.Parent.LogoutCloseWindow();
                return;
            }

            if (e.Error != null)
            {
                LtMessageBox.Show(LtString.Format("SaveException_LT", e.Error.Message));
                this.Parent.LogoutCloseWindow();
                return;
            }

            // May attempt retry depending on failure, leaving false if needed
            SfdcConfirmUploadPageVM confirmPage = this.Parent.View.ConfirmUploadPage.ViewModel;
            // The local saved path is passed on here; MoveSdbzToDesktop updates it again if the
            // file is moved.
            this.Parent.View.FtpFailedGuidance.ViewModel.Location = this.SavedPath;
            confirmPage.Status = SdRptTbl.StatusType.Unexpected;
            confirmPage.Label = "UnspecifiedError_LT";
            confirmPage.Case = this.IsSfdcCase ? this.Case : null;
            // A null SavedPath means the save never finished, so the default error text stays.
            if (this.SavedPath != null)
            {
                // A null uploader means the save finished but no upload began. The only specific
                // case is a failed case creation, which blanks the displayed case number.
                if (this.uploader == null)
                {
                    if (this.IsCreateCase && !this.IsCaseCreated)
                    {
                        confirmPage.Label = LtString.Format("SfdcCreateFailed_LT", UiNames.ThisApp);
                        confirmPage.Case = this.Case;
                        this.Case.CaseNumberInfo.CaseNumber = "";
                    }
                }
                else
                {
                    // On a login failure, the user is asked for credentials and the same closure
                    // is rerun. Because SavedPath and IsCaseCreated persist, the rerun skips
                    // saving and case creation and goes straight to the upload. Dismissing the
                    // dialog reports a partial failure if a case exists, and closes the window
                    // otherwise.
                    if (this.uploader.IsLoginFailed)
                    {
                        if (GetCredentials())
                        {
                            this._Worker.RunWorkerAsync();
                            return;
                        }
                        else
                        {
                            if (this.IsCaseCreated)
                            {
                                confirmPage.Label = LtString.Format("SfdcUploadFailedCreateSucceeded_LT", UiNames.ThisApp);
                                confirmPage.IsFtpFailed = true;
                                this.SendPing(SfdcResultType.CaseCreatedFtpFailed);
                            }
                            else
                                this.Parent.LogoutCloseWindow();
                        }
                    }
                    else
                    {
                        // A non-empty uploader message is the upload failure text and is shown as
                        // the second label.
                        if (!String.IsNullOrEmpty(this.uploader.Message))
                        {
                            confirmPage.Label2 = this.uploader.Message;
                            confirmPage.IsFtpFailed = true;
                            if (this.IsCaseCreated)
                            {
                                confirmPage.Label = LtString.Format("SfdcUploadFailedCreateSucceeded_LT", UiNames.ThisApp);
                                this.SendPing(SfdcResultType.CaseCreatedFtpFailed);
                            }
                            else
                                confirmPage.Label = LtString.Format("SfdcUploadFailed_LT", UiNames.ThisApp);
                        }
                        else if (string.IsNullOrEmpty(this.UploadedPath))
                        {
                            // With no message and no uploaded path, only the created-case
                            // situation gets its own label and ping; otherwise the default error
                            // text remains.
                            if (this.IsCaseCreated)
                            {
                                confirmPage.Label = LtString.Format("SfdcUploadFailedCreateSucceeded_LT", UiNames.ThisApp);
                                confirmPage.IsFtpFailed = true;
                                this.SendPing(SfdcResultType.CaseCreatedFtpFailed);
                            }
                        }
                        else
                        {
                            // This branch only sends a ping and leaves the labels at the
                            // unspecified error.
                            if (this.IsSfdcCase && this.IsCreateCase && !this.IsCaseCreated)
                            {
                                SendPing(SfdcResultType.CaseCreationFailed);
                            }
                            else
                            {
                                confirmPage.Location = this.UploadedPath;
                                confirmPage.HashMD5 = this.md5;
                                confirmPage.HashSHA256 = this.sha256;
                                // The file reached the server but was not recorded on the case, so
                                // the FTP path is shown for the user to pass on manually.
                                if (this.IsSfdcCase && !this.IsCaseUpdated)
                                {
                                    if (this.IsCreateCase)
                                    {
                                        confirmPage.Label = LtString.Format("SfdcAttachFailedCreateUploadSucceeded_LT", UiNames.ThisApp);
                                        this.SendPing(SfdcResultType.CaseCreatedFtpFailed);
                                    }
                                    else
                                    {
                                        confirmPage.Label = LtString.Format("SfdcAttachFailedUploadSucceeded_LT", UiNames.ThisApp);
                                        this.SendPing(SfdcResultType.AttachFailedButUpoloadSucceeded);
                                    }
                                    confirmPage.Label2 = "SfdcAttachFailedUploadSucceeded2_LT";
                                    confirmPage.ShowFtpPath = true;
                                }
                                else
                                {
                                    // Display first label, or failed, this.IsCaseUpdated is the decision
                                    confirmPage.Status = SdRptTbl.StatusType.Success;

                                    if (this.IsCreateCase)
                                    {
                                        confirmPage.Label = LtString.Format("SfdcCreateUploadSucceeded_LT", 40);
                                        confirmPage.Label2 = "";
                                        this.SendPing(SfdcResultType.CaseCreatedFtpOkAttachOk);
                                    }
                                    else
                                    {
                                        // A plain FTP upload shows the report location and path
                                        // and sends no ping.
                                        confirmPage.Label = this.IsSfdcCase ? "SfdcUploadSucceeded_LT" : "FileUploaded_LT";
                                        confirmPage.Label2 = this.IsSfdcCase ? "" : "ReportFileLoc_LT";
                                        if (this.IsSfdcCase)
                                            this.SendPing(SfdcResultType.FtpOkAttachOk);
                                        //^^no else; not causing sfdc-score anomalies at splunk.
                                    }
                                    confirmPage.ShowFtpPath = !this.IsSfdcCase;
                                    // When the parent asks for it, the saved .sdbz file is deleted
                                    // after a success. Once deleted, the File.Exists check in
                                    // MoveSdbzToDesktop below skips the move.
                                    if (this.Parent.DeleteSdbzOnSuccess && this.SavedPath.EndsWith(".sdbz"))
                                    {
                                        try { File.Delete(this.SavedPath); }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Any saved file that still exists, whether after a failure or because it is not an
            // .sdbz, is moved to the desktop.
            if (this.Parent.DeleteSdbzOnSuccess)
                MoveSdbzToDesktop();

            // Uppercases the protocol enum name; for example, Sftp becomes "SFTP".
            if (this.uploader != null)
                this.Parent.View.ConfirmUploadPage.ViewModel.Protocol = this.uploader.Protocol.ToString().ToUpperInvariant();

            // UpdateUi runs before the page switch so the confirm page shows the values set above.
            this.Parent.View.ConfirmUploadPage.ViewModel.UpdateUi();
            this.Parent.CurrentPage = SfdcUploadVM.Page.ConfirmUpload;
        }

        /// <summary>
        /// Resolves any name collision in the desktop folder before the move. SavedPath and the
        /// guidance location then follow the file.
        /// </summary>
        private void MoveSdbzToDesktop()
        {
            if (!string.IsNullOrEmpty(SavedPath))
            {
                if (File.Exists(SavedPath))
                {
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    string newPath = Path.GetFileName(this.SavedPath);
                    newPath = SdPath.ResolveCollision(folder, newPath);

                    File.Move(this.SavedPath, newPath);
                    this.SavedPath = newPath;
                    this.Parent.View.FtpFailedGuidance.ViewModel.Location = this.SavedPath;
                }
            }
        }

        /// <summary>
        /// Reads the product and version from Case, so it must only be called where Case has been
        /// set.
        /// </summary>
        private void SendPing(SfdcResultType result)
        {
            JsonPing.Send(new SfdcResult() { Result = result, SfdcProduct = this.Case.Product, SfdcProductVer = this.Case.ProductVer });
        }
        /// <summary>
        /// The case is marked Sev1 only when Severity__c equals "Severity 1" exactly. The closure
        /// creates the case at most once across reruns, then saves, uploads and attaches.
        /// </summary>
        internal void CreateCase(CaseCreate case_to_create, string company, string product, string version)
        {
            this.Label = "SfdcCreatingCaseWithEvidence_LT";
            this.IsCreateCase = true;
            this.IsSfdcCase = true;
            this.IsSev1 = case_to_create.Severity__c == "Severity 1";
            this.Parent.View.ConfirmUploadPage.ViewModel.IsCreate = true; // This gets set when logged in for other paths, but not here.
            this.UpdateIsoText();
            
            StartBackgroundWorker((SfdcBackgroundWorker bw) =>
            {
                // On a rerun after a login failure, IsCaseCreated short-circuits, so a second case
                // is not created.
                if (this.IsCaseCreated || this.CreateCase(case_to_create, bw, company, product, version))
                {
                    this.IsCaseCreated = true;
                    this.SaveUploadAttach(bw);
                }
                // The closure always returns true; OnCompleted judges the outcome from the flags,
                // not from this value.
                return true;
            });
        }

        /// <summary>
        /// First shows a provisional CaseInfo built from the request, then calls the session. A
        /// null result means failure. On success, Case is replaced by the server's result plus the
        /// request fields it lacks: the description, and the platform as "name version".
        /// </summary>
        private bool CreateCase(CaseCreate case_to_create, BackgroundWorker bw, string company, string product, string version)
        {
            bw.ReportProgress(0, "CreatingCase_LT");
            // The Case setter touches the view, so both assignments go through the UI thread.
            UiProperties.Current.InvokeUiThread(() =>
            { // Show what we know - convert from the CaseCreate
                this.Case = new SfdcCasesPageVM.CaseInfo(case_to_create) { CompanyName = company, Product = product, ProductVer = version };
            }, true);
            var ret = this.Parent.SfdcSession.CreateCase(case_to_create);
            if (ret == null)
                return false;
            UiProperties.Current.InvokeUiThread(() =>
            {
                this.Case = new SfdcCasesPageVM.CaseInfo(ret) { CompanyName = company, Product = product, ProductVer = version, Description = case_to_create.Description__c, PlatformName = case_to_create.Platform__c + " " + case_to_create.Platform_Version__c };
            }, true);
            return true;
        }

        /// <summary>
        /// The case number overrides info.Case only when it is non-blank. Company and issue keep
        /// their existing values unless blank; issue falls back to the case description, then the
        /// subject.
        /// </summary>
        private void UpdateCustomerInfo(CustomerInfo info)
        {
            var c = this.Case.CaseNumberInfo.CaseNumber;
            if (c.Trim() != "")
                info.Case = c;
            info.Company = this.SelectFirstFilled(info.Company, this.Case.CompanyName);
            info.Issue = this.SelectFirstFilled(info.Issue, this.Case.Description, this.Case.Subject);
        }

        /// <summary>
        /// Returns the first value that is non-blank after trimming. For example, ("  ", " Acme ")
        /// gives "Acme"; all null or blank gives "".
        /// </summary>
        private string SelectFirstFilled(params string[] strs)
        {
            foreach (var s in strs)
            {
                var t = (s ?? "").Trim();
                if (t != "")
                    return t;
            }
            return "";
        }

        /// <summary>
        /// There are three paths. If the parent already saved, its path is adopted. If an earlier
        /// run saved, nothing is done. Otherwise the temp database is saved to the parent's
        /// SavePath with customer info. Failures surface as exceptions; every return is true.
        /// </summary>
        private bool SaveFile(BackgroundWorker bw)
        {
            if (this.Parent.AlreadySaved)
            {
                this.SavedPath = this.Parent.SavePath;
                try { _TotalSizeKb = (UInt64)new FileInfo(SavedPath).Length / 1024; }
                catch { }
                return true;
            }

            if (this.SavedPath != null)
                return true;

            this.SavedPath = null;
            string sdb = App.Current.Sdb.FileNameInTemp;
            string file = this.Parent.SavePath;
            CustomerInfo info = this.Parent.CustomerInfo;
            UpdateCustomerInfo(info);
            // Checking for cancellation before and after the save stops the flow between steps
            // when a cancel has been requested.
            SdBackgroundWorker.CheckForCancel(bw);
            bw.ReportProgress(0, "SavingFile_LT");
            // The callback scales pos by 3/25, so for example 1000 of 1000 becomes 120, matching
            // where upload progress starts in UpdateProgress. MaxValue (indeterminate) is passed
            // through unscaled. The callback returns false once cancellation is pending.
            AppUi.Current.Save(sdb, file, info, delegate(UInt64 pos, UInt64 range)
            {
                // Allocate approximately 12% progress to this operation.
                if (pos != UInt64.MaxValue) // Unknown, indeterminate
                    pos = pos * 3 / 25;
                BulletMessageBoxVM.UpdateProgressBar(pos, range, this.View.Progress); // sets the Value & IsIndeterminate, not progress
                return !bw.CancellationPending;
            });

            // The size is read from the newly written file for the KB text.
            try { _TotalSizeKb = (UInt64)new FileInfo(file).Length / 1024; }
            catch { }

            SdBackgroundWorker.CheckForCancel(bw);
            this.SavedPath = file;
            // The database is marked clean only after the save completed and no cancel was
            // requested.
            App.Current.Sdb.IsDirty = false;
            return true;
        }

        /// <summary>
        /// A plain upload with no case; the closure returns false, and OnCompleted ignores that
        /// value.
        /// </summary>
        internal void UploadFtp()
        {
            this.Label = "SfdcUploadFileFtp_LT";
            IsSfdcCase = false;
            this.UpdateIsoText();
            StartBackgroundWorker((SfdcBackgroundWorker bw) =>
            {
                if (this.SaveFile(bw))
                    this.UploadFile(bw);
                return false;
            });
        }

        /// <summary>
        /// ftp_cred stays null until GetCredentials fills it and is passed to every later upload
        /// attempt. uploader is read by OnCompleted for the login-failure flag, message and
        /// protocol.
        /// </summary>
        private NetworkCredential ftp_cred;
        private SupportFtpUploader uploader;
        /// <summary>
        /// The dialog text names the server and protocol. Before any uploader exists, the defaults
        /// are used. Returns false when the dialog yields no credential.
        /// </summary>
        private bool GetCredentials()
        {
            var prot = "FTP";
            var ftpSite = "ftp.uploads.example";
            if (this.uploader != null)
            {
                if (this.uploader.Protocol == SupportFtpUploader.UploadProtocol.Sftp)
                    prot = "SFTP";
                ftpSite = this.uploader.ServerDomainName;
            }
            this.ftp_cred = PasswordRequestViewModel<NetworkCredential>.ShowDialog(LtStringEx.Translate(LtString.Format("FtpServer_LT", ftpSite, prot)), LtString.Format("FtpCredentials_LT", prot), ValidateCredentials, "");
            return this.ftp_cred != null;
        }

        /// <summary>
        /// Wraps the entered pair into a NetworkCredential and accepts it without further checks.
        /// </summary>
        private bool ValidateCredentials(string username, string password, out NetworkCredential cred)
        {
            cred = new NetworkCredential(username, password);
            return true;
        }

        /// <summary>
        /// A second worker reports progress every second until cancelled, and each tick forwards a
        /// null UserState into bw. UpdateProgress then refreshes the time text while
        /// UploadFileToSupport blocks. The finally block stops that worker on every exit path.
        /// </summary>
        private bool UploadFile(BackgroundWorker bw, bool mft=false)
        {
            this.UploadedPath = null;
            string file = this.Parent.SavePath;
            // 12 percent is where the save step's share of the progress ends.
            bw.ReportProgress(12, "UploadingFile_LT");

            // IDENT_TSPE_2 fails occasionally and we never heard back.  Looks like DC has a few blocking loops.  If no data for (i think) 30 list each cycle.
            BackgroundWorker ResponsivenessChecker = SdBackgroundWorker.Do(
                delegate(BackgroundWorker w)
                {
                    try { while (!w.CancellationPending) { w.ReportProgress(0); System.Threading.Thread.Sleep(1000); } }
                    catch { } ;
                },
                () => { },
                (ProgressChangedEventArgs e) => { try { bw.ReportProgress(0, null); } catch { } ; }
            );
            try
            {
                string p = file;
                // The uploader is stored in the field before the upload, so OnCompleted can
                // inspect IsLoginFailed and Message even after a failure.
                this.uploader = new SupportFtpUploader(bw) { IsEvidenceUpload = this.IsSfdcCase, UploadForConsumer = !UiProperties.Current.IsUiProductDisplayed(ProductBrand.Extended) };

                // An MFT upload authenticates with the login page's username and password and
                // targets the current case number.
                if (mft)
                {
                    uploader.IsMftUpload = true;
                    uploader.MftUsername = Parent.View.LoginPage.ViewModel.Username;
                    uploader.MftPassword = new SdSecureString(Parent.View.LoginPage.ViewModel.Password);
                    uploader.MftCaseNumber = Case.CaseNumberInfo.CaseNumber;
                }

                // The last argument is true only when the product display mode is Cloud.
                if (this.uploader.UploadFileToSupport(p, this.ftp_cred, this.Case.CaseNumberInfo.CaseNumber,
                            UiProperties.Current.UiProductDisplayMode == ProductBrand.Cloud) != UploadStatus.Success)
                {
                    // On any non-success status, a pending cancel throws here. Otherwise false is
                    // returned and UploadedPath stays null.
                    SdBackgroundWorker.CheckForCancel(bw);
                    return false;
                }
            }
            finally { ResponsivenessChecker.CancelAsync(); }

            // A login failure leaves UploadedPath null so OnCompleted can offer the credential
            // retry.
            if (this.uploader.IsLoginFailed)
                return false;

            this.UploadedPath = this.uploader.Location;
            // BitConverter yields dashed pairs, for example "AB-01", and removing the dashes gives
            // "AB01".
            if (this.uploader.HashMD5 != null)
                this.md5 = BitConverter.ToString(this.uploader.HashMD5).Replace("-", "");
            if (this.uploader.HashSHA256 != null)
                this.sha256 = BitConverter.ToString(this.uploader.HashSHA256).Replace("-", "");

            SdBackgroundWorker.CheckForCancel(bw);
            return true;
        }

        /// <summary>
        /// MFT calls no AddEvidence; a successful upload alone sets IsCaseUpdated.
        /// </summary>
        internal void UploadMft()
        {
            this.Label = "SfdcUploadAttaching_LT";
            IsSfdcCase = true;
            this.UpdateIsoText();
            StartBackgroundWorker((SfdcBackgroundWorker bw) =>
            {
                this.SaveUploadMft(bw);
                return true; // Never retry for now
            });
        }

        private void SaveUploadMft(BackgroundWorker bw)
        {
            if (SaveFile(bw))
            {
                if(UploadFile(bw, true))
                    this.IsCaseUpdated = true;
            }
        }

        internal void AttachToSfdc()
        {
            this.Label = "SfdcUploadAttaching_LT";
            IsSfdcCase = true;
            this.UpdateIsoText();
            StartBackgroundWorker((SfdcBackgroundWorker bw) =>
            {
                this.SaveUploadAttach(bw);
                return true; // Never retry for now
            });
        }

        /// <summary>
        /// On an exception, notes are posted to the case from another worker, and the exception is
        /// rethrown so OnCompleted sees the cancel or error. On a false result, a failure note
        /// includes the uploader's message if it has one. On success, AttachEvidence runs.
        /// </summary>
        private void SaveUploadAttach(BackgroundWorker bw)
        {
            bool uploadSucceeded = false;
            try
            {
                uploadSucceeded = this.SaveFile(bw) && this.UploadFile(bw);
            }
            catch (Exception e)
            {
                // The note is posted on a separate worker so the rethrow is not delayed. A cancel
                // uses the title alone; other errors append the message translated to English.
                SdBackgroundWorker.Do(()=>
                {
                    string title = e is OperationCanceledException ? "DalreLin evidence upload canceled by user" : "DalreLin evidence upload failed: ";
                    string comment = e is OperationCanceledException ? String.Empty : LtStringEx.Translate(e.Message, "en", null);
                    this.AttachNoteForUploadFailure(title, e is OperationCanceledException ? title : title + comment);
                }, null);
                throw;
            }

            if (uploadSucceeded)
                this.AttachEvidence(bw);
            else if (this.uploader != null && this.uploader.Message != null)
            {
                string comment = LtStringEx.Translate(uploader.Message, "en", null);
                this.AttachNoteForUploadFailure("DalreLin evidence upload failed: ", "DalreLin evidence upload failed: " + comment);
            }
            else
            {
                this.AttachNoteForUploadFailure("DalreLin evidence upload failed", "DalreLin evidence upload failed");
            }
        }

        /// <summary>
        /// Throws if no upload path exists. The result is stored in IsCaseUpdated, which
        /// OnCompleted reads to choose between success and the attach-failed message.
        /// </summary>
        private bool AttachEvidence(BackgroundWorker bw)
        {
            bw.ReportProgress(100, "AddingNoteToCase_LT");
            if (String.IsNullOrEmpty(this.UploadedPath))
                throw new InvalidOperationException("Internal error: Uploaded path is null or empty");

            this.IsCaseUpdated = this.Parent.SfdcSession.AddEvidence(this.Case.Id, "Alvovio Diagnostic Tool evidence uploaded.", this.UploadedPath, this.UploadedFilename, this.GenerateEvidenceDescription(), this.Case.Comment, this.md5, this.sha256);

            return this.IsCaseUpdated;
        }

        [Obsolete("Use AttachNote")]
        private void AttachComment(string comment)
        {
            try { this.Parent.SfdcSession.AddComment(this.Case.Id, comment); } // This gets called from error handlers, always ignore any error from this.
            catch { }
        }

        /// <summary>
        /// Any user comment is posted first as its own note, ahead of the failure note.
        /// </summary>
        private void AttachNoteForUploadFailure(string title, string comment)
        {
            if (!this.Case.Comment.IsNullOrEmpty())
                AttachNote("User comment", this.Case.Comment);

            AttachNote(title, comment);
        }

        private void AttachNote(string title, string comment)
        {
            try { this.Parent.SfdcSession.AddNote(this.Case.Id, title, comment); } // This gets called from error handlers, always ignore any error from this.
            catch { }
        }

        private string GenerateEvidenceDescription()
        {
            // The expiry is the date six days after today's local date, in yyyy-MM-dd format.
            return "DalreLin evidence; expires " + DateTime.Now.AddDays(6).Date.ToString("yyyy-MM-dd") + " - Move to evidence server as soon as possible";
        }
    }
}
