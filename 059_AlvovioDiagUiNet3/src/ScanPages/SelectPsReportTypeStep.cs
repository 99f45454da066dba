/*
 * Defines a scan step with one page on which the user either chooses between the
 * IsProactive180Scan and IsProactiveFullScan options or enters an access code. Both option flags
 * read and write through ScanDialog instead of local fields. Next is enabled when the dialog's
 * IsProactive180Scan is set or the access code is valid. Access-code validity has three states:
 * null until the code has at least 7 characters, then an exact match against a fixed literal. The
 * status icon and tooltip are derived from that state.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Help;
namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    public class SelectPsReportTypeStep : ScanStep
    {
        public SelectPsReportTypeStep(ScanOverlayVM dialog) : base(dialog)
        {
            Title = "SelectPsReportType";
            // The page gets a back-reference to its step.
            AddPage(new SelectPsReportTypeVM()
            {
                Step = this
            });
        }
    }

    [Alvovio.Diag.Framework.Language.Localize]
    public class SelectPsReportTypeVM : ScanStepPageVM<SelectPsReportType>
    {
        #region IWizardPageAction Members

        public override bool IsVisible { get { return true; } }

        private string _AccessCode = "";

        public SelectPsReportTypeVM()
        {
        }

        public override void RunSilent()
        {
            // When the dialog's collection type is Proactive180, the flag is set, including in
            // silent runs; it is never cleared here.
            if (ScanDialog.DataCollectionType == ProductDataCollectionType.Proactive180)
                IsProactive180Scan = true;
        }

        protected override void OnLoaded()
        {
            if (ScanDialog.DataCollectionType == ProductDataCollectionType.Proactive180)
                IsProactive180Scan = true;
        }

        [DependsOn("IsAccessCodeValid", "IsProactive180Scan")]
        public override bool IsNextEnabled
        {
            // Compared with true because IsAccessCodeValid is nullable; an incomplete code (null)
            // keeps Next disabled.
            get { return ScanDialog.IsProactive180Scan || (IsAccessCodeValid == true); }
        }

        internal void OnReportTypeChanged()
        {
            OnPropertyChanged("IsNextEnabled");
        }
        #endregion

        /// <summary>
        /// Each option lists the other in DependsOn, so changing either one makes the view re-read
        /// both.
        /// </summary>
        [DependsOn("IsProactiveFullScan")]
        public bool IsProactive180Scan
        {
            get { return ScanDialog.IsProactive180Scan; }
            set
            {
                ScanDialog.IsProactive180Scan = value;
                OnPropertyChanged("IsProactive180Scan");
            }
        }

        [DependsOn("IsProactive180Scan")]
        public bool IsProactiveFullScan
        {
            get { return ScanDialog.IsProactiveFullScan; }
            set
            {
                ScanDialog.IsProactiveFullScan = value;
                OnPropertyChanged("IsProactiveFullScan");
            }
        }

        #region Access Code Support

        public string AccessCode
        {
            get
            {
                return _AccessCode;
            }
            set
            {
                _AccessCode = value;
                OnPropertyChanged("AccessCode");
            }
        }

        [DependsOn("AccessCode")]
        public bool? IsAccessCodeValid
        {
            get
            {
                // For example, "AB12" (4 characters) gives null, Unknown status and the incomplete
                // tooltip, while any 7-or-more-character code other than the literal gives false,
                // Fail status and the invalid tooltip.
                if (AccessCode.Length < 7)
                {
                    return null;
                }

                // Ordinal, case-sensitive string equality.
                return AccessCode == "ACCESS_CODE";
            }
        }

        [DependsOn("IsAccessCodeValid")]
        public Tables.SdRptTbl.StatusType AccessCodeStatus
        {
            get
            {
                if (IsAccessCodeValid == null)
                {
                    return Tables.SdRptTbl.StatusType.Unknown;
                }
                else if (IsAccessCodeValid == false)
                {
                    return Tables.SdRptTbl.StatusType.Fail;
                }
                else
                {
                    return Tables.SdRptTbl.StatusType.Ok;
                }
            }
        }

        [DependsOn("AccessCodeStatus")]
        public string AccessCodeStatusToolTip
        {
            get
            {
                // Ok status returns null, so a valid code shows no tooltip.
                switch (AccessCodeStatus)
                {
                    case Tables.SdRptTbl.StatusType.Fail:
                        return Help.LtStringEx.Translate("PsInvalidAccessCode_LT");
                    case Tables.SdRptTbl.StatusType.Unknown:
                        return Help.LtStringEx.Translate("PsIncompleteAccessCode_LT");
                    default:
                        return null;
                }
            }
        }
        #endregion
    }
}
