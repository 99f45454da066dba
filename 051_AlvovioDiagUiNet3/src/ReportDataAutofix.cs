using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Factory;
using Alvovio.Help.Pings;
using System;
using AutofixResult = Alvovio.Diag.Reporting.AutofixResult;

namespace Alvovio.Diag.Ui.Net3 {
    /// <summary>
    /// Handles autofix-related functionality for ReportData.
    /// This class encapsulates:
    /// - IAutofixHandler management
    /// - FixNow - executing the fix
    /// - AutofixCompleted/AutofixDone - result handling
    /// </summary>
    internal class ReportDataAutofix {
        private readonly ReportData _ReportData;

        internal IAutofixHandler AutofixHandler { get; set; } //needed during product exit

        internal string AutofixId { get; private set; } //needed during product exit

        /// <summary>
        /// Fixing stays enabled when no handler is loaded or the loaded handler has not yet
        /// completed, so it turns off only after a completed run.
        /// </summary>
        internal bool IsFixEnabled => AutofixHandler==null || !AutofixHandler.IsCompleted;

        /// <summary>
        /// The button shows only when a handler was found and the current UI session is the same
        /// session, so a fix is not offered to a different session.
        /// </summary>
        internal bool IsFixButtonVisible => AutofixHandler != null && IsSameSession();

        internal ReportDataAutofix(ReportData reportData) {
            _ReportData = reportData;
        }

        /// <summary>
        /// An empty AutofixDll selects the plugin-based lookup keyed by AutofixId; otherwise the
        /// handler is loaded from that file. Returns this so the call can be chained after
        /// construction.
        /// </summary>
        internal ReportDataAutofix Load(RptInfo rptInfo) {
            if (string.IsNullOrEmpty(rptInfo.AutofixDll)) {
                LoadAutofix(rptInfo);
            } else {
                LoadAutofix2(rptInfo);
            }
            return this;
        }

        internal void FixNow(object o) {
            // The attempt is written to the log before the fix runs, so an attempt is recorded
            // even if the handler throws.
            if (AutofixHandler != null && IsFixButtonVisible && IsFixEnabled) {
                using (Db db = App.Current.Sdb.OpenDb()) {
                    new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.AutofixAttempt, AutofixId).Write(db);
                }
                string error = null;
                try {
                    if (AutofixHandler is IAutofixHandlerImmediate) {
                        // Immediate handlers finish inside this call and report through the out
                        // parameter; background handlers report later through Completed.
                        AutofixDone((AutofixHandler as IAutofixHandlerImmediate).Fix(out error), error, null);
                    } else if (AutofixHandler is IAutofixHandlerBackground) {
                        var handler = AutofixHandler as IAutofixHandlerBackground;
                        // Subscribe before calling Fix so a completion raised during Fix is not
                        // missed.
                        handler.Completed += AutofixCompleted;
                        handler.Fix();
                    }
                } catch (Exception exception) {
                    // error still holds whatever the immediate handler set before it threw, or
                    // null if it never got that far.
                    AutofixDone(new AutofixResult().Error(), error, exception);
                }
            }
        }

        /// <summary>
        /// This is the source v1 autofix implentation (it loads a product plugin that handles the fixing, it may have multiple ids in it.)
        /// The source v2 autofix are simple self contained IAutofixHandler- type fixers, one per package, but signed.
        /// </summary>
        private void LoadAutofix(RptInfo rptInfo) {
            // No id means no v1 fix for this report; AutofixHandler stays unset and the button
            // stays hidden.
            if (string.IsNullOrEmpty(rptInfo.AutofixId)) {
                return;
            }
            try {
                string id;
                // AutofixId has the form "productKey|id", for example "prod|fix7" gives product
                // key "prod" and fix id "fix7".
                string productKey = rptInfo.AutofixId.BisectAt('|', out id);
                IProductPlugin product;
                if (!App.Current.ProductPlugins.TryGetValue(productKey, out product)) {
                    return;
                }
                var autofixProduct = product as IAutofixProductPlugin;
                if (autofixProduct == null) {
                    return;
                }
                AutofixHandler = autofixProduct.LookupFix(id);
                // AutofixId is set only when a handler was found, so the two stay consistent.
                if (AutofixHandler != null) {
                    AutofixId = id;
                }
            } catch {
                //nop
            }
        }

        private void LoadAutofix2(RptInfo rptInfo) {
            // The dll path is resolved relative to the execution directory, and AutofixId is
            // passed to the factory as the type to create.
            AutofixHandler = ObjectFactory.CreateFromFile<IAutofixHandler>(Globals.BrileRoProperties.CombineWithExecutionDir(rptInfo.AutofixDll), rptInfo.AutofixId);
            if (AutofixHandler == null) {
                return;
            }
            AutofixId = rptInfo.AutofixId;
        }

        private bool IsSameSession() {
            return AppUi.Current != null && AppUi.Current.IsSameSession();
        }

        private void AutofixCompleted(object sender, EventArgs eventArgs) {
            var handler = AutofixHandler as IAutofixHandlerBackground;
            if (handler == null) {
                return;
            }
            // The handler is unsubscribed so a repeated Completed event does not log and ping the
            // same result twice.
            if (handler.Completed != null) {
                handler.Completed -= AutofixCompleted;
            }
            AutofixDone(handler.AutofixResult, handler.ErrorMesg, null);
        }

        private void AutofixDone(AutofixResult result, string error, Exception exception) {
            CmdLogEntry entry;
            // The exception gets its own log entry and report first; the result entry below is
            // written in addition, not in place of it.
            if (exception != null) {
                entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.AutofixException, exception.ToString());
                Alvovio.ExtensionMethods.ReportToAlvovio(exception, "Error while performing fix:", "Autofix " + AutofixId);
                using (Db db = Globals.UserSdb.Current.OpenDb()) {
                    entry.Write(db);
                }
            }
            if (result == null) {
                // A handler that returns no result is treated as canceled rather than failing on
                // the switch below.
                result = new AutofixResult().Canceled();
            }
            switch (result.Result) {
                case AutofixResult.Type.Canceled:
                    entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.AutofixPerformed, "Canceled - " + AutofixId);
                    break;
                case AutofixResult.Type.Error:
                    entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.AutofixError, error ?? "");
                    break;
                default:
                    entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.AutofixPerformed, AutofixId);
                    break;
            }
            // IsFixEnabled is raised so the button reflects the handler's new IsCompleted state.
            _ReportData.OnPropertyChanged("IsFixEnabled");
            PingAutofix(result, error, exception);
            using (Db db = Globals.UserSdb.Current.OpenDb()) {
                entry.Write(db);
            }
            if (!result.IsRebootRequired) {
                _ReportData.ReloadAfterAutofix();
            } else {
                // Only this result type reruns automatically in the next session; every other
                // reboot result asks the user.
                var rebootMode = result.Result == AutofixResult.Type.SafeMode ? AppUi.RebootType.ReportBasedTakeaction : AppUi.RebootType.AskUser;
                // Shutdown comes after EnableReboot so the reboot mode and rerun flag are set
                // before the app exits; a user who answers No stays in the report.
                if (AppUi.Current.EnableReboot(rebootMode, result.IsReRun))
                    AppUi.Current.Shutdown();
            }
        }



        private void PingAutofix(AutofixResult result, string error, Exception ex) {
            var ping = new JsonPing<Alvovio.Diag.Reporting.Autofix2>(new Alvovio.Diag.Reporting.Autofix2() {
                ShortName = _ReportData.ShortName, 
                SessionId = Globals.UserSdb.Current.Sdb.Settings.SessionId, 
                Exception = ex == null ? string.Empty : ex.ToString(), 
                // if autofix finished successfully, 'error' is null so it will not add any text
                // otherwise it will contain some predefined message
                // AutofixResult only stores the message if the step was reported as an error
                // or if the step left the computer in an unstable state
                // so we add it too if present
                Message = error + result.ErrorMessage,
                Rpt_Guid = this.AutofixId,
                Result = result,
                ScanId = ScriptEngine.Current.ScanGuid
            });
            // The ping error field is "Exception" when an exception occurred, otherwise the
            // result's text.
            ping.Error = ex == null ? result.ToString() : "Exception";
            ping.Send();
        }
    }
}
