/*
 * Builds a license summary panel's data for one product and turns it into banner, color and text
 * values plus an iCalendar renewal reminder. The constructor reads the product row and, when a
 * licensed plugin is registered under the same short name, that plugin's production licenses.
 * These are grouped by serial number into maintenance contracts and summarized into meter tiles
 * and expiration fields. The banner, color and text properties are all computed on read from those
 * fields. Strings are set after the read because two of them embed the trial length and days left.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using RegKey = Alvovio.Diag.Framework.Win.RegKey;
using Alvovio.Diag.Framework.WinApi;
using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;
using License = Alvovio.Diag.Tables.License;
using Process = Alvovio.Diag.Framework.WinApi.Process;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    internal class LicenseDetailsPanelVM : UserControlViewModel<LicenseDetailsPanel>
    {
        /// <summary>
        /// Order matters: InitStrings formats TrialDays and DaysLeft, so the license read must come
        /// first or both would use default values.
        /// </summary>
        public LicenseDetailsPanelVM(string product_short_name)
        {
            ProductShortName = product_short_name;
            ReadLicenseInformation(product_short_name);
            InitStrings();
            UpdateIsoText();
        }

        /// <summary>
        /// Key used for the database lookup, the plugin lookup, action logging and the product and
        /// support link names.
        /// </summary>
        internal string ProductShortName { get; set; }
        public LtStringProd ProductDisplayName { get; set; }
        public LtString ProductDisplayNameWithColon => ProductDisplayName + ":";
        public string ServerName { get; set; }
        public string ProductVersion { get; set; }

        public StatusType SoftwareLicenseStatus { get; set; }
        
        [Localize]
        public ObservableCollection<LicenseSummaryItem> SoftwareLicenses => _SoftwareLicenses;
        /// <summary>
        /// The collection instance never changes; reads replace its contents with Clear and Add so
        /// bound views keep the same object.
        /// </summary>
        readonly ObservableCollection<LicenseSummaryItem> _SoftwareLicenses =
            new ObservableCollection<LicenseSummaryItem>();

        public bool ShowTempWarning { get; set; }
        public StatusType MaintenanceStatus { get; set; }
        public int MaintenanceCount { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue when no licensed plugin was read, which IsExpirationVisible and
        /// DaysLeft treat as having no expiration.
        /// </summary>
        public DateTime NextExpiration { get; set; }
        public DateTime NextProdExpiration { get; set; }
        public bool IsExpirationVisible => ExpiredCount > 0 || NextExpiration != DateTime.MinValue;
        public bool FeaturesExpired { get; set; }

        /// <summary>
        /// Whole days between today and NextExpiration. MinValue and MaxValue give Int32.MaxValue,
        /// and past dates give 0; for example, a date ten days ahead gives 10.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                if (NextExpiration == DateTime.MinValue ||
                    NextExpiration == DateTime.MaxValue)
                    return Int32.MaxValue; //"Never expires";

                // probably will never happen but just in case
                if (NextExpiration.Date < DateTime.Today)
                    return 0; //Content = "Expired";
                return (int)(NextExpiration.Date - DateTime.Today).TotalDays;
            }
            set
            {
                // Stores midnight of the day that is value days from today, so reading DaysLeft
                // back returns the same count.
                NextExpiration = DateTime.Today.AddDays(value).Date;
            }
        }

        /// <summary>
        /// Same rules as DaysLeft, applied to the production expiration that drives the banner
        /// properties.
        /// </summary>
        public int ProdDaysLeft
        {
            get
            {
                if (NextProdExpiration == DateTime.MinValue ||
                    NextProdExpiration == DateTime.MaxValue)
                    return Int32.MaxValue; //"Never expires";

                // probably will never happen but just in case
                if (NextProdExpiration.Date < DateTime.Today)
                    return 0; //Content = "Expired";
                return (int)(NextProdExpiration.Date - DateTime.Today).TotalDays;
            }
        }

        public bool IsTrial { get; set; }
        public int TrialDays { get; set; }
        public int ExpiredCount { get; set; }
        /// <summary>
        /// Shows the count when any contract has expired, the never-expires text for MaxValue, and
        /// otherwise a relative day count up to 90 days or a short date beyond that.
        /// </summary>
        public string NextExpirationText =>
            ExpiredCount > 0
            ? ExpiredCount.ToString()
            : NextExpiration == DateTime.MaxValue
              ? NeverExpiresStr.Text
              : FormatDate(NextExpiration, 90);

        /// <summary>
        /// Label that pairs with NextExpirationText: expired, empty for never, or the
        /// next-expiration caption.
        /// </summary>
        public string NextExpirationStatus =>
            ExpiredCount > 0
            ? ExpiredStr.Text
            : NextExpiration == DateTime.MaxValue
              ? ""
              : NextExpirationStr.Text;

        /// <summary>
        /// Red only when the maintenance status is Red; every other status, including Grey, uses
        /// the yellow brush.
        /// </summary>
        public Brush NextExpirationColor
        {
            get
            {
                if (MaintenanceStatus == StatusType.Red)
                    return _RedForeground;
                return _YellowForeground;
            }
        }
        public Brush NextExpirationStatusColor
        {
            get
            {
                if (MaintenanceStatus == StatusType.Red)
                    return _RedForeground;
                return _GrayForeground;
            }
        }

        [Localize]
        public ObservableCollection<SlfLicenseInfo> MaintenanceContracts => _MaintenanceContracts;
        readonly ObservableCollection<SlfLicenseInfo> _MaintenanceContracts =
            new ObservableCollection<SlfLicenseInfo>();

        /// <summary>
        /// ProdDaysLeft is Int32.MaxValue when there is no production expiration, so in that case
        /// only expired contracts show the banner.
        /// </summary>
        public bool RenewalBannerVisible => ProdDaysLeft <= 90 || ExpiredCount > 0;

        // Info <= 90
        // Warning <= 30
        // Red < 0
        Brush _BlueForeground = new SolidColorBrush(Color.FromRgb(6, 110, 161));
        /// <summary>
        /// Each instance creates its own brushes. The blue, yellow and red pairs give the
        /// foreground and background for the three banner levels, and gray is used for secondary
        /// text.
        /// </summary>
        Brush _YellowForeground = new SolidColorBrush(Color.FromRgb(227, 160, 6));
        Brush _RedForeground = new SolidColorBrush(Color.FromRgb(226, 31, 22));
        Brush _GrayForeground = new SolidColorBrush(Color.FromRgb(105, 105, 105));
        Brush _BlueBackground = new SolidColorBrush(Color.FromRgb(209, 236, 248));
        Brush _YellowBackground = new SolidColorBrush(Color.FromRgb(255, 245, 208));
        Brush _RedBackground = new SolidColorBrush(Color.FromRgb(255, 223, 227));

        /// <summary>
        /// The error level takes precedence over the warning levels, and blue is the fallback for
        /// the planning stage.
        /// </summary>
        public Brush RenewalBannerTitleColor
        {
            get
            {
                if (ErrorBannerVisible)
                    return _RedForeground;
                if (WarningBannerVisible || ExpiredWarningBannerVisible)
                    return _YellowForeground;
                return _BlueForeground;
            }
        }

        public Brush RenewalBannerBackground
        {
            get
            {
                if (ErrorBannerVisible)
                    return _RedBackground;
                if (WarningBannerVisible || ExpiredWarningBannerVisible)
                    return _YellowBackground;
                return _BlueBackground;
            }
        }

        /// <summary>
        /// An expired-contract warning shares the expired title but keeps the yellow colors and the
        /// renewal text, so only an error uses the expired description.
        /// </summary>
        public LtString RenewalBannerTitle
        {
            get
            {
                if (ErrorBannerVisible || ExpiredWarningBannerVisible)
                    return ContractExpiredStr;
                if (WarningBannerVisible)
                    return ContractExpiringSoonStr;
                return StartPlanningStr; //"Start planning for Renewal"
            }
        }
        public LtString RenewalBannerText
        {
            get
            {
                if (ErrorBannerVisible)
                    return ContractExpiredDescription; //"Your product may stop working if you don't respond to the renewal notice you received. " +
                //"Your Expired Maintenance Contract may also fall out of compliance.";
                if (WarningBannerVisible || ExpiredWarningBannerVisible)
                    return ContractExpiringSoonDescription; //"Your product may stop working if you don't respond to the renewal notice you received.";
                return StartPlanningDescription; //"Your software is licensed to alert you of upcoming renewals.\nThis way you can plan ahead and take steps to prevent any lapse in maintenance coverage.";
            }
        }

        /// <summary>
        /// Level bands follow the comment above the brushes: 31 to 90 days gives info and 0 to 30
        /// gives warning, with bounds as checked by MiscExtensions.IsInRange.
        /// </summary>
        public bool InfoBannerVisible => MiscExtensions.IsInRange(ProdDaysLeft, 31, 90);
        public bool WarningBannerVisible => MiscExtensions.IsInRange(ProdDaysLeft, 0, 30);
        public bool ExpiredWarningBannerVisible => ExpiredCount > 0 && MaintenanceStatus == StatusType.Yellow;
        /// <summary>
        /// ExpiredCount with a Red maintenance status raises the error level even when ProdDaysLeft
        /// is still in a warning band.
        /// </summary>
        public bool ErrorBannerVisible => ProdDaysLeft < 0 || ExpiredCount > 0 && MaintenanceStatus == StatusType.Red;


        [Localize]
        public ObservableCollection<HomePageLicense> SubscriptionLicenses => _SubscriptionLicenses;
        readonly ObservableCollection<HomePageLicense> _SubscriptionLicenses =
            new ObservableCollection<HomePageLicense>();


        #region Commands

        /// <summary>
        /// Each read of a command property builds a new RelayCommand. Every link command logs its
        /// action before opening the link resolved by CED.UrlForCed for its key.
        /// </summary>
        public ICommand BuyNowCmd =>
            new RelayCommand(o =>
            {
                Singleton<LicensingPing>.Current.LogAction(ProductShortName, LicensingPing.ActionType.ClickedBuy);
                new CedUrlClicked(
                    CED.UrlForCed("kbclick", "licensing.buynow"),
                    KbClickType.Licensing, ProductShortName).Display();
            });

        public ICommand FaqCmd =>
            new RelayCommand(o =>
            {
                Singleton<LicensingPing>.Current.LogAction(ProductShortName, LicensingPing.ActionType.ClickedFaq);
                new CedUrlClicked(
                    CED.UrlForCed("kbclick", "licensing.faq"),
                    KbClickType.Licensing, ProductShortName).Display();
            });

        public ICommand ProductPageCmd =>
            new RelayCommand(o =>
            {
                Singleton<LicensingPing>.Current.LogAction(ProductShortName, LicensingPing.ActionType.ClickedLanding);
                // The key ends with the lowercased short name, so each product resolves its own
                // landing page.
                new CedUrlClicked(
                    CED.UrlForCed("kbclick", "licensing.product." + ProductShortName.ToLowerInvariant()),
                    KbClickType.Licensing, ProductShortName).Display();
            });

        public ICommand SupportCmd =>
            new RelayCommand(o =>
            {
                Singleton<LicensingPing>.Current.LogAction(ProductShortName, LicensingPing.ActionType.ClickedContact);
                new CedUrlClicked(
                    CED.UrlForCed("kbclick", "licensing.support." + ProductShortName.ToLowerInvariant()),
                    KbClickType.Licensing, ProductShortName).Display();
            });

        /// <summary>
        /// Opens a modal feedback dialog scoped to licensing that requires a response but can still
        /// be cancelled.
        /// </summary>
        public ICommand FeedbackCmd =>
            new RelayCommand(o => new HowHelpfulVM
            {
                IsCancelAllowed = true,
                IsResponseRequired = true,
                ExitStr = "Ok_LT",
                Question1Str = "WasLicensingInfoHelpful_LT",
                ForComponent = HowHelpfulVM.Component.Licensing,
            }.ShowDialog());

        /// <summary>
        /// Keeps reopening the save dialog after a failed write, whose error SaveCalendarReminders
        /// has already shown. It returns on cancel or after a successful write, and logs the
        /// reminder action on each confirmed attempt.
        /// </summary>
        internal void SaveCalendarRemindersAs()
        {
            while (true)
            {
                var filter = "LicCalFileType_LT".Translate(); //"iCalendar File";
                var dlg = new SaveFileDialog
                {
                    DefaultExt = ".ics",
                    FileName = "AlvovioLicenseRenewal.ics",
                    CheckPathExists = true,
                    RestoreDirectory = true,
                    Filter = filter + " (*.ics)|*.ics",
                };
                var result = dlg.ShowDialog();
                // ShowDialog returns a nullable bool, so a closed dialog (null) is handled the
                // same as cancel.
                if (result != true)
                    return;
                Singleton<LicensingPing>.Current.LogAction(ProductShortName, LicensingPing.ActionType.AddedReminder);

                if (SaveCalendarReminders(dlg.FileName))
                    return;
            }
        }

        public ICommand OpenInOutlookCmd => new RelayCommand(o =>
        {
            // Writes to a fresh temp file and hands it to the shell, so the default .ics handler
            // opens it; a null or missing file means the error was already shown.
            var filename = SaveCalendarRemindersInTemp();
            if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                Process.LaunchFileOrURL(filename);
        });

        public ICommand SaveRemindersCmd => new RelayCommand(o =>
        {
            SaveCalendarRemindersAs();
        });

        /// <summary>
        /// Cached result of the registry probe. It stays null when no value could be read, so the
        /// probe repeats on later reads until it finds an answer or throws.
        /// </summary>
        bool? _IsOutlookInstalled = null;
        public bool IsOutlookInstalled
        {
            get
            {
                if (!_IsOutlookInstalled.HasValue)
                {
                    try
                    {
                        RegValue reg;
                        // The default value of HKCR\.ics names the class that handles the
                        // extension; non-string values leave the result unknown.
                        if (RegKey.TryGetValue("HKCR\\.ics", null, out reg) && reg.Kind == RegValueKind.String)
                        {
                            var ext = reg.StringValue;
                            // A backslash would turn the class name into a subkey path, so such
                            // values are not followed.
                            if (!ext.Contains("\\")) // must be unique, not a path
                            {
                                //HKEY_LOCAL_MACHINE\SOFTWARE\Classes\OutlookCal.Calendar\DefaultIcon
                                //HKEY_LOCAL_MACHINE\SOFTWARE\Classes\OutlookCal.Calendar\shell\open\command

                                if (RegKey.TryGetValue($"HKCR\\{ext}\\shell\\open\\command", null, out reg))
                                {
                                    // True only when the handler's open command ends with the
                                    // expected executable and /ical argument pattern, compared
                                    // case-insensitively.
                                    _IsOutlookInstalled = reg.StringValue
                                                            .EndsWith("\\outlook.exe\" /ical \"%1\"",
                                                                      StringComparison
                                                                          .CurrentCultureIgnoreCase);
                                }
                            }
                        }
                    }
                    catch // unlikely
                    {
                        _IsOutlookInstalled = false;
                    }
                }
                // Unknown (null) reads as false without being cached.
                return _IsOutlookInstalled ?? false;
            }
        }

        /// <summary>
        /// Tries numbered names from 1 upward in the private temp folder and takes the first unused
        /// one; if numbers 1 and 2 already exist, it writes number 3. Returns the path on success
        /// and null otherwise.
        /// </summary>
        private string SaveCalendarRemindersInTemp()
        {
            try
            {
                var i = 0;
                string filename;
                do
                {
                    i++;
                    filename = Path.Combine(App.Current.PrivateTempDir, $"AlvovioLicenseRenewal{i}.ics");
                }
                while (File.Exists(filename)); // non-atomic, but good enough for now

                if (SaveCalendarReminders(filename))
                    return filename;
            }
            catch (Exception e)
            {
                // Covers failures before the write, such as resolving the temp folder; write
                // failures are reported inside SaveCalendarReminders and return false instead.
                LtMessageBox.Show("LicCalSaveError_LT".Format(e.Message));
            }

            return null;
        }

        /// <summary>
        /// Overwrites filename with the generated calendar text. Returns false after showing the
        /// error message, so callers don't report the failure again.
        /// </summary>
        private bool SaveCalendarReminders(string filename)
        {
            try
            {
                File.WriteAllText(filename, GenerateCalendarReminderText());
                return true;
            }
            catch (Exception e)
            {
                LtMessageBox.Show("LicCalSaveError_LT".Format(e.Message));
            }
            return false;
        }
        #endregion



# region Calendar Utilities

        private string GetLangCountryCode()
        {
            return "";
        }

        /// <summary>
        /// Builds an iCalendar document with one event for the earliest expiration date among
        /// maintenance contracts, covering every contract that shares that exact date. With no
        /// contracts carrying a date, it returns an empty VCALENDAR.
        /// </summary>
        private string GenerateCalendarReminderText()
        {
            // A random base from 0 to 99999998 that is incremented for each UID and alarm UID
            // written below.
            var uid = new Random().Next(99999999);
            var faq_link = "http://go.vendor.example/" + GetLangCountryCode() + "renewal-faq";

            var builder = new StringBuilder();
            builder.Append("BEGIN:VCALENDAR");
            builder.Append("\nVERSION:2.0");

            // The SortedDictionary keeps dates ascending, so the first entry is the earliest
            // expiration and contracts with equal dates share one event.
            var closest = new SortedDictionary<DateTime, List<SlfLicenseInfo>>();
            foreach (var lic in MaintenanceContracts)
            {
                if(!lic.ExpDate.HasValue)
                    continue;
                if (closest.ContainsKey(lic.ExpDate.Value))
                    closest[lic.ExpDate.Value].Add(lic);
                else
                    closest[lic.ExpDate.Value] = new List<SlfLicenseInfo> { lic };
            }

            foreach (var ordered in closest)
            {
                var contracts = new StringBuilder();
                foreach (var sn in ordered.Value)
                    contracts.AppendDelimited(sn.SerialNumber);

                // An expiration already in the past moves to tomorrow, so the event and its alarm
                // still lie ahead.
                var date = ordered.Key.Date;
                if (date < DateTime.Today)
                    date = DateTime.Today.AddDays(1);

                builder.Append("\nBEGIN:VEVENT");
                builder.Append("\nUID:" + uid++);
                builder.Append("\nSUMMARY:" + ("{1}: {2}".Format(ProductDisplayName.Id, "LicCalRenewToday_LT"))
                                                      .Translate());
                // The event runs from 9 to 10 on the chosen day; FormatIcsDate adds no time zone
                // suffix, so the times are written as local wall-clock times.
                builder.Append("\nDTSTART:" + FormatIcsDate(date.AddHours(9)));
                builder.Append("\nDTEND:" + FormatIcsDate(date.AddHours(10)));
                builder.Append("\nX-MICROSOFT-CDO-BUSYSTATUS:FREE"); // try to be attribute instead of tag
                // Passes the literal \n escape so the translated description can break lines in
                // the way iCalendar text values expect.
                builder.Append("\nDESCRIPTION:"
                               + ("LicCalEventDescription_LT".Format("\\n", GetLicenseNames(ordered.Value, ProductDisplayName.Id), contracts, ordered.Key.ToShortDateString(), "LicRenewDescription_LT", faq_link))
                               .Translate());
                builder.Append("\nBEGIN:VALARM");
                builder.Append("\nX-WR-ALARMUID:" + uid++);
                builder.Append("\nUID:" + uid++);
                builder.Append("\nDESCRIPTION:" + "Reminder_LT".Translate());
                // The trigger counts back from the 9:00 start; for example, "30DT0H" produces
                // -P30DT0H00M00S, thirty days before the event.
                builder.Append("\nTRIGGER;RELATED=START:-P" + GetReminderHours(date) + "00M00S");
                builder.Append("\nACTION:DISPLAY");
                builder.Append("\nEND:VALARM");
                builder.Append("\nEND:VEVENT");
                // Leaves the loop after the first, earliest group, so later expiration dates get
                // no event.
                break; // only one
            }
                
            builder.Append("\nEND:VCALENDAR");

            return builder.ToString();
        }

        /// <summary>
        /// Picks the alarm lead time from whole days until the event date. More than 90 days gives
        /// 90 days, more than 30 gives 30, more than 10 gives 10, and 2 to 10 days gives one day
        /// less than the count, for example 5 gives "4DT0H". Otherwise it gives hours left minus
        /// one.
        /// </summary>
        private static string GetReminderHours(DateTime date)
        {
            var days = (int)((date - DateTime.Today).TotalDays);
            // Hours from now until midnight of the event day, plus nine to reach the 9:00 start;
            // at 15:00 the day before, this gives 9 + 9 = 18.
            var hours = (int)((date - DateTime.Now).TotalHours) + 9; // DT9H for 0 days - noon on expiration date
            if (days > 90)
                return "90DT0H";
            if (days > 30)
                return "30DT0H";
            if (days > 10)
                return "10DT0H";
            if (days > 1) // This is midnight the day prior, which is as close as we can do so we can get 0 here
                return (days - 1) + "DT0H";
            // Continuing the example above, 18 - 1 gives "0DT17H", so the alarm fires 17 hours
            // before 9:00, at 16:00 today.
            return "0DT" + (hours - 1) + "H"; // This is starting on day of, can the hour - so, 9AM don't give me alert until
                                              // tomorrow (day of, 9AM - 1 = 8AM day of)
        }

        /// <summary>
        /// Year, month, day, "T", two-digit hour and then zeros, so minutes and seconds are always
        /// written as 00.
        /// </summary>
        private string FormatIcsDate(DateTime date)
        {
            return $"{date.Year:D4}{date.Month:D2}{date.Day:D2}T{date.Hour:D2}0000";
        }

        /// <summary>
        /// MinValue gives defaultstr. Dates within the threshold show a relative day text: 0 is
        /// today, 1 is one day, and 45 becomes the N-days text with 45. Later dates show the short
        /// date.
        /// </summary>
        private string FormatDate(DateTime date, int days_threshold, string defaultstr = "")
        {
            if (date == DateTime.MinValue)
                return defaultstr;

            var days = (int)((date.Date - DateTime.Today).TotalDays);
            if (days <= days_threshold)
            {
                if (days == 0)
                    return "Today_LT".Translate();
                if (days == 1)
                    return "OneDay_LT".Translate();
                return "NDays_LT".Format(days).Translate();
            }

            return date.Date.ToShortDateString();
        }

        #endregion




        #region Initialization

        public LtString NDayTrialLicenseStr { get; set; }
        public LtString NDaysRemainingStr { get; set; }

        public LtString StartPlanningStr { get; set; }
        public LtString StartPlanningDescription { get; set; }
        public LtString FaqStr { get; set; }
        public LtString ContractExpiredStr { get; set; }
        public LtString ContractExpiredDescription { get; set; }
        public LtString ContractExpiringSoonStr { get; set; }
        public LtString ContractExpiringSoonDescription { get; set; }
        public LtString ExpirationDateStr { get; set; }
        public LtString NextExpirationStr { get; set; }
        public LtString NaStr { get; set; }
        public LtString NeverExpiresStr { get; set; }
        public LtString ActiveStr { get; set; }
        public LtString ExpiredStr { get; set; }
        public LtString TempWarningStr { get; set; }

        /// <summary>
        /// Each value is a localization key; the two formatted ones depend on TrialDays and
        /// DaysLeft, which must already be read.
        /// </summary>
        public void InitStrings()
        {
            StartPlanningStr = "LicStartPlanning_LT";
            StartPlanningDescription = "LicRenewDescription_LT";
            FaqStr = "FreqAQ_LT";
            ContractExpiredStr = "LicContractExpired_LT";
            ContractExpiredDescription = "LicExpiredDescription_LT";
            ContractExpiringSoonStr = "LicExpiringSoon_LT";
            ContractExpiringSoonDescription = "LicRenewDescription_LT";
            NextExpirationStr = "NextExpiration_LT";
            NeverExpiresStr = "NeverExpires_LT";
            ActiveStr = "Active_LT";
            ExpiredStr = "Expired_LT";
            TempWarningStr = "SomeLicensesAreTemporary_LT";

            NDayTrialLicenseStr = "NDayTrialLicense_LT".Format(TrialDays);
            NDaysRemainingStr = "NDaysRemaining_LT".Format(DaysLeft);
            // Swaps in the singular wording when exactly one day is left.
            if (DaysLeft == 1)
                NDaysRemainingStr = "OneDayRemaining_LT";    
        }
        #endregion



        /// <summary>
        /// The database stays open through both reads and is disposed afterwards. If the plugin is
        /// missing or not an ILicensedProduct, only product data is filled and the license fields
        /// keep their defaults.
        /// </summary>
        private void ReadLicenseInformation(string product_short_name)
        {
            using (var db = App.Current.Sdb.OpenDb())
            {
                var prod = SdProd.Lookup(db, product_short_name);
                ReadProductInformation(prod);
                IProductPlugin product;
                if (Globals.PelnoFenucts.Current.Plugins.TryGetValue(product_short_name, out product))
                    ReadLicenseInformation(product as ILicensedProduct, db);
            }
        }

        private void ReadProductInformation(SdProd p)
        {
            ProductDisplayName = p.Name;
            ProductVersion = p.Version.ToString();
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            // Joins host and domain and lowercases the result; for example, host "Srv1" in domain
            // "corp.local" gives "srv1.corp.local".
            ServerName = (properties.HostName + "." + properties.DomainName).ToLower();
        }

        private void ReadLicenseInformation(ILicensedProduct p, Db db)
        {
            if (p == null)
                return;

            // Loads individual licenses for all products ("*"), then lets the plugin keep the
            // production licenses that apply to it.
            var licenses = License.LookupIndividualLicensesByProduct(db, "*");
            licenses = p.GetApplicableProductionLicenses(licenses);
            var grouped = License.GroupBySerialNumber(licenses);
            var contracts = new List<SlfLicenseInfo>();
            foreach (var entry in grouped)
            {
                // One contract per serial number, with the earliest expiry and start dates, the
                // first license's name and the plugin's meter counts for that group.
                var info = new SlfLicenseInfo
                {
                    ExpDate = GetEarliestExpirationDate(entry.Value),
                    LicenseName = GetLicenseName(entry.Value),
                    Quantities = p.GetMeterCounts(entry.Value).ConvertAll(meter => new LtString(meter.ToLTIDNoExpired())),
                    SerialNumber = entry.Key,
                    StartDate = GetEarliestStartDate(entry.Value)
                };
                contracts.Add(info);
            }

            // Sorts by expiration date ascending, with null dates first, before the bound
            // collection is refilled.
            contracts.Sort((a, b) => Compare(a.ExpDate, b.ExpDate));
            MaintenanceContracts.Clear();
            contracts.ForEach(contract => MaintenanceContracts.Add(contract));
            ReadSummaryInformation(p, grouped, licenses);
        }

        /// <summary>
        /// Copies the meter and expiration summaries into the panel fields. Only keys is passed on
        /// to the summary parsers.
        /// </summary>
        private void ReadSummaryInformation(ILicensedProduct p, Dictionary<string, List<License>> licenses, List<License> keys)
        {
            var meter_summary = LicenseMeterSummary.Parse(p, keys);
            var expiration_summary = LicenseExpirationSummary.Parse(p, keys);

            SoftwareLicenses.Clear();
            // A Nothing meter status shows as Grey.
            SoftwareLicenseStatus = meter_summary.Status == StatusType.Nothing ? StatusType.Grey : meter_summary.Status;
            foreach (var meter in meter_summary.MeterCounts)
                SoftwareLicenses.Add(new LicenseSummaryItem
                {
                    TopText = meter.ActiveCount,
                    BottomText = meter.MeterType,
                    TopBrush = SoftwareLicenseStatus == StatusType.Red ? _RedForeground : _YellowForeground,
                    BottomBrush = _GrayForeground,
                });

            MaintenanceStatus = expiration_summary.Status;
            // Invalid is shown as Grey.
            if (MaintenanceStatus == StatusType.Invalid)
                MaintenanceStatus = StatusType.Grey; // replacing Invalid with Gray as per TAC-2-SUP-1
            MaintenanceCount = expiration_summary.ActiveCount;
            NextExpiration = expiration_summary.NextExpirationDate;
            NextProdExpiration = expiration_summary.NextProdExpirationDate;
            ExpiredCount = expiration_summary.ExpiredCount;
            // Temporary and stated-expiration license types all count as trials.
            IsTrial = expiration_summary.LicenseType == LicenseType.Temporary
                || expiration_summary.LicenseType == LicenseType.AnyStatedExpiration
                || expiration_summary.LicenseType == LicenseType.UserCountThenAnyStatedExpiration;
            TrialDays = expiration_summary.TrialDays;
            // The temporary-license warning is shown only outside trials, which carry their own
            // trial wording instead.
            ShowTempWarning = expiration_summary.HasActiveTemp && !IsTrial;
        }

        /// <summary>
        /// Null and MinValue expiries mean "never" and become MaxValue. An empty list gives
        /// MaxValue; for example, expiries {null, a real date, MinValue} give that real date.
        /// </summary>
        private static DateTime GetEarliestExpirationDate(List<License> licenses)
        {
            var earliest = DateTime.MaxValue;
            foreach (var license in licenses)
            {
                var expiry = license.Expiry ?? DateTime.MaxValue;
                if (expiry == DateTime.MinValue)
                    expiry = DateTime.MaxValue;

                if (expiry < earliest)
                    earliest = expiry;
            }

            return earliest;
        }

        /// <summary>
        /// MinValue start dates are skipped; when all are MinValue, or the list is empty, the
        /// result is MaxValue.
        /// </summary>
        private static DateTime GetEarliestStartDate(List<License> licenses)
        {
            var earliest = DateTime.MaxValue;
            foreach (var license in licenses)
            {
                var start = license.StartDate;
                if (start == DateTime.MinValue)
                    start = DateTime.MaxValue;

                if (start < earliest)
                    earliest = start;
            }

            return earliest;
        }

        /// <summary>
        /// Orders nulls before any value. A null compared with null or with MinValue counts as
        /// equal; otherwise the dates are compared directly.
        /// </summary>
        private static int Compare(DateTime? a, DateTime? b)
        {
            if (a == null && (b == null || b == DateTime.MinValue)) return 0;
            if (a == null) return -1;
            if (b == null) return 1;
            return a.Value.CompareTo(b.Value);
        }

        /// <summary>
        /// Uses the first license's name as the group name, or default_value for an empty list.
        /// </summary>
        private static string GetLicenseName(List<License> licenses, string default_value = "")
        {
            return licenses.Count > 0 ? licenses[0].LicenseName : default_value;
        }

        private static string GetLicenseName(List<SlfLicenseInfo> licenses, string default_value = "")
        {
            return licenses.Count > 0 ? licenses[0].LicenseName : default_value;
        }

        /// <summary>
        /// For zero or one contract it returns the plain name. Otherwise it lists each distinct
        /// serial's name on its own escaped line; serials A, A and B give two entries.
        /// </summary>
        private static string GetLicenseNames(List<SlfLicenseInfo> licenses, string default_value = "")
        {
            if (licenses.Count <= 1)
                return GetLicenseName(licenses, default_value);
            
            var sb = new StringBuilder();
            var unique = new Set<string>();
            foreach (var lic in licenses)
            {
                if (!unique.Contains(lic.SerialNumber))
                    sb.Append("\\n\t" + lic.LicenseName);
                unique.Add(lic.SerialNumber);
            }
            return sb.ToString();
        }
    }
}
