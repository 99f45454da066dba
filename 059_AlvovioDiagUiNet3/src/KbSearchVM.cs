/*
 * Backs the knowledge-base search window. The user's search terms are translated into English and
 * passed to HtmlKbSearch together with the menu item's BrileRoLink, and results are shown a page
 * at a time. Each batch arrives through the KbsUpdated event and is appended to a page cache.
 * Previous, and Next for pages already fetched, are served from that cache; a Next past its end
 * asks HtmlKbSearch for another batch. The KbsTranslating and KbTranslated events drive a progress
 * bar, and the product title is built and translated on a BackgroundWorker started when the window
 * loads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net3;
using System.Windows.Threading;
using System.Diagnostics;
using System.ComponentModel;
using Alvovio.Help;
using WinApi = Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class KbSearchVM : WindowViewModel<KbSearch>
    {
        public LtString TitleStr { get; set; }
        public ObservableCollection<Kb> Kbs { get; set; }
        public string SearchTerms { get; set; }
        public string StatusStr { get; set; }
        public LtString PreviousStr { get; set; }
        public LtString NextStr { get; set; }
        public LtString StatusStrSearching { get; set; }
        public LtString StatusStringTranslatingKbs { get; set; }
        public string CountStr { get; set; }
        public string ProductStr { get; set; }
        public LtString SearchEnglishKbStr { get; set; }

        /// <summary>
        /// Started from the Loaded handler to build ProductStr while DoWork runs off the UI thread;
        /// its completion handler raises the change notifications.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// A batch with fewer entries than this is taken as the last page; a full batch of 15 or
        /// more leaves the end unknown.
        /// </summary>
        private const int MaxKbPerPage = 15;
        /// <summary>
        /// Zero-based index of the page shown, which is also that page's index in _KbCache.
        /// </summary>
        private int _KbPage;
        /// <summary>
        /// One list per fetched page, appended in fetch order; SearchClicked empties it, so pages
        /// from an earlier search never mix into a new one.
        /// </summary>
        private List<List<Kb>> _KbCache = new List<List<Kb>>();
        /// <summary>
        /// Index of the last page once it is known; 0 means either that no end has been found yet
        /// or that the end is the first page, and in both cases Next stays visible.
        /// </summary>
        private int _MaxKbPages = 0;
        /// <summary>
        /// Count of KbTranslated events since the last KbsTranslating event.
        /// </summary>
        private int _CntKbsTranslated = 0;
        private bool _IsSearching = true;
        public bool IsSearching
        {
            get
            {
                return _IsSearching;
            }

            set
            {
                _IsSearching = value;
                OnPropertyChanged("IsSearching");
            }
        }

        public bool IsPrevDisplayed { get; set; }
        public bool IsNextDisplayed { get; set; }
        /// <summary>
        /// Read-only view of the translated count; KbSearch_KbTranslated raises its change
        /// notification, because there is no setter to do it.
        /// </summary>
        public double ProgressBarValue 
        {
            get
            {
                return _CntKbsTranslated;
            }
        }
        public double ProgressBarMax { get; set; }
        /// <summary>
        /// Localized prompt shown in the search box while it is empty; the focus handlers compare
        /// SearchTerms with it to tell the prompt apart from real input.
        /// </summary>
        private LtString _SearchTermsWhenEmpty;

        private bool _IsProgressBarVisible;
        public bool IsProgressBarVisible
        {
            get
            {
                return _IsProgressBarVisible;
            }

            set
            {
                _IsProgressBarVisible = value;
                OnPropertyChanged("IsProgressBarVisible");
            }
        }

        private MenuItem _MenuItem;
        private HtmlKbSearch HtmlKbSearch;

        /// <summary>
        /// Subscribes to the HtmlKbSearch events, fills the localized labels, puts the prompt into
        /// SearchTerms and sends a ping with the menu item's Tag as a BrileRoLink; menuItem must
        /// not be null.
        /// </summary>
        public KbSearchVM(MenuItem menuItem)
        {
            _MenuItem = menuItem;

            HtmlKbSearch = new HtmlKbSearch();
            HtmlKbSearch.KbsUpdated += KbSearch_KbsUpdated;
            HtmlKbSearch.KbsTranslating += KbSearch_KbsTranslating;
            HtmlKbSearch.KbTranslated += KbSearch_KbTranslated;
            Kbs = new ObservableCollection<Kb>();
            StatusStr = string.Empty;
            ProductStr = Alvovio.Help.LtStringEx.Translate("KBSearch_LT", null, null);
            TitleStr = (LtString)"KbSearchTitle_LT";
            SearchEnglishKbStr = (LtString)"SearchUsingEnglishKB_LT";
            StatusStrSearching = (LtString)"SearchingDots_LT";
            StatusStringTranslatingKbs = (LtString)"TranslatingKbs_LT";
            PreviousStr = (LtString)"Previous_LT";
            NextStr = (LtString)"Next_LT";
            _SearchTermsWhenEmpty = (LtString)Alvovio.Help.LtStringEx.Translate("EnterKeywordsOrPhrase_LT", null, null);
            SearchTerms = _SearchTermsWhenEmpty.ToString();
            Loaded += KbSearchVM_Loaded;

            ClickKbSearch ping = new ClickKbSearch();
            ping.SendPing(menuItem.Tag as BrileRoLink);
        }

        /// <summary>
        /// Passes the menu header text and the converted UI language code to AutoTranslate as a
        /// two-item list; the order matters because AutoTranslate reads the items by index.
        /// </summary>
        void KbSearchVM_Loaded(object sender, object eventArgs)
        {
            bw.DoWork += AutoTranslate;
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;

            List<string> list = new List<string>
            {
                    _MenuItem.Header.ToString(),
                    ConvertIso(App.Current.Iso),
            };

            bw.RunWorkerAsync(list);
        }

        /// <summary>
        /// Runs after AutoTranslate finishes and raises ProductStr, which AutoTranslate set without
        /// a notification, along with the two paging labels.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnPropertyChanged("ProductStr");
            OnPropertyChanged("NextStr");
            OnPropertyChanged("PreviousStr");
        }

        /// <summary>
        /// Builds an English phrase from the header and the English text LtStringEx gives for the
        /// language code, then translates it into the UI language. With header Backup the phrase
        /// reads Backup KB search using, followed by that text; if no translation comes back,
        /// GetText returns the phrase unchanged.
        /// </summary>
        private void AutoTranslate(object sender, DoWorkEventArgs e)
        {
            var list = e.Argument as List<string>;

            string auto = string.Format("{0} KB search using {1}",
                list[0],
                Alvovio.Help.LtStringEx.Translate(string.Format("{0}", list[1]), "en", null));
            var translations = new Translations();
            ProductStr = translations.GetText(auto, ConvertIso(App.Current.Iso));
        }

        /// <summary>
        /// Resets paging and the cache before calling Search, so KbsUpdated stores the first batch
        /// at index 0. The terms are translated from the UI language into English first; if no
        /// translation comes back, they are sent as typed.
        /// </summary>
        public void SearchClicked()
        {
            _KbPage = 0;
            _MaxKbPages = 0;
            DisplaySearching();
            _KbCache.Clear();

            var translations = new Translations();
            var text = translations.GetText(SearchTerms, ConvertIso(App.Current.Iso), "en");

            HtmlKbSearch.Search(_MenuItem.Tag as BrileRoLink, text, ConvertIso(App.Current.Iso));
        }

        private void DisplaySearching()
        {
            StatusStr = StatusStrSearching.ToString();
            OnPropertyChanged("StatusStr");
            IsSearching = true;
        }

        /// <summary>
        /// Clears the box only while it still holds the prompt, so text the user typed survives a
        /// focus change.
        /// </summary>
        internal void SearchTermsGotFocus()
        {
            if (SearchTerms.Equals(_SearchTermsWhenEmpty.ToString()))
            {
                SearchTerms = string.Empty;
                OnPropertyChanged("SearchTerms");
            }
        }

        /// <summary>
        /// Restores the prompt only when the box is null or empty; a box holding only spaces keeps
        /// them.
        /// </summary>
        internal void SearchTermsLostFocus()
        {
            if (string.IsNullOrEmpty(SearchTerms))
            {
                SearchTerms = _SearchTermsWhenEmpty.ToString();
                OnPropertyChanged("SearchTerms");
            }
        }

        /// <summary>
        /// Launches the menu item's DataContext string as a non-elevated process in the 64-bit
        /// view.
        /// </summary>
        internal void SearchEnglishKbClick()
        {
            WinApi.Process.LaunchNonElevated(
                _MenuItem.DataContext as string, null, SystemView.This64BitView);
        }

        internal void KbClicked(Kb kb)
        {
            kb.Display(ConvertIso(App.Current.Iso));
        }

        /// <summary>
        /// Moves forward one page. A cached page is shown at once; otherwise HtmlKbSearch fetches
        /// the next batch and KbsUpdated shows it. Example: with pages 0 and 1 cached and page 1
        /// shown, Next sets _KbPage to 2, the cache misses and a fetch starts. The buttons are set
        /// here and set again in KbsUpdated.
        /// </summary>
        internal void NextKbsClicked()
        {
            _KbPage++;
            if (!DisplayKbsFromCache())
            {
                DisplaySearching();
                HtmlKbSearch.NextKbs();
            }
            SetPrevNextButtonStatus();
        }

        /// <summary>
        /// Never steps below page 0, so Previous on the first page just redisplays it.
        /// </summary>
        internal void PrevKbsClicked()
        {
            if (_KbPage != 0)
            {
                _KbPage--;
            }
            DisplayKbsFromCache();
            SetPrevNextButtonStatus();
        }

        /// <summary>
        /// Returns false when page _KbPage has not been fetched yet, which tells NextKbsClicked to
        /// fetch it.
        /// </summary>
        private bool DisplayKbsFromCache()
        {
            if (_KbCache.Count > _KbPage)
            {
                DisplayKbs(_KbCache[_KbPage]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Previous shows on every page except the first. Next hides only when the last page is
        /// known and is the one shown: with _MaxKbPages 2, Next shows on pages 0 and 1 and hides on
        /// page 2.
        /// </summary>
        private void SetPrevNextButtonStatus()
        {
            IsPrevDisplayed = (_KbPage == 0 ? false : true);
            OnPropertyChanged("IsPrevDisplayed");

            if (_MaxKbPages == 0)
            {
                IsNextDisplayed = true;
            }
            else
            {
                IsNextDisplayed = !(_MaxKbPages == _KbPage);
            }
            OnPropertyChanged("IsNextDisplayed");
        }

        /// <summary>
        /// Replaces the collection rather than editing it, so the Kbs change notification makes the
        /// view rebind to the new list.
        /// </summary>
        private void DisplayKbs(List<Kb> list)
        {
            Kbs = new ObservableCollection<Kb>(list);
            OnPropertyChanged("Kbs");
        }

        /// <summary>
        /// An empty batch means the requested page does not exist, so the index steps back (never
        /// below 0), that page becomes the last one, and the cached page is shown again. A batch
        /// with fewer than 15 entries marks the current page as the last. Example: on page 1, Next
        /// asks for page 2 and 0 results return, so _KbPage goes back to 1, _MaxKbPages becomes 1,
        /// page 1 is redisplayed and Next hides.
        /// </summary>
        private void KbSearch_KbsUpdated(object sender, EventArgs e)
        {
            IsSearching = false;
            IsProgressBarVisible = false;
            StatusStr = string.Empty;

            if (HtmlKbSearch.Kbs.Count == 0)
            {
                if (_KbPage != 0)
                {
                    _KbPage--;
                }
                _MaxKbPages = _KbPage;
            }
            else if (HtmlKbSearch.Kbs.Count < MaxKbPerPage)
            {
                _MaxKbPages = _KbPage;
            }

            if (HtmlKbSearch.Kbs.Count != 0)
            {
                // Appending keeps cache indexes equal to page numbers, because a fetch only
                // happens one page past the end of the cache.
                DisplayKbs(HtmlKbSearch.Kbs);
                _KbCache.Add(HtmlKbSearch.Kbs);
            }
            else
            {
                DisplayKbsFromCache();
            }

            SetPrevNextButtonStatus();
        }

        /// <summary>
        /// Advances the progress bar by one step for each translated entry.
        /// </summary>
        private void KbSearch_KbTranslated(object sender, EventArgs e)
        {
            _CntKbsTranslated++;
            OnPropertyChanged("ProgressBarValue");
        }

        /// <summary>
        /// Resets the count and sets the bar's maximum to the number of entries about to be
        /// translated, then shows the bar with the translating status; KbsUpdated hides it again.
        /// </summary>
        private void KbSearch_KbsTranslating(object sender, KbCountArgs e)
        {
            _CntKbsTranslated = 0;
            ProgressBarMax = e.Count;
            OnPropertyChanged("ProgressBarMax");
            IsProgressBarVisible = true;
            StatusStr = StatusStringTranslatingKbs.ToString();
            OnPropertyChanged("StatusStr");
        }

        /// <summary>
        /// Detaches all three handlers, so later HtmlKbSearch events no longer reach this view
        /// model.
        /// </summary>
        internal void ClosingKbSearch()
        {
            HtmlKbSearch.KbsUpdated -= KbSearch_KbsUpdated;
            HtmlKbSearch.KbsTranslating -= KbSearch_KbsTranslating;
            HtmlKbSearch.KbTranslated -= KbSearch_KbTranslated;
        }

        /// <summary>
        /// Maps zh to zh-chs and returns every other code unchanged, so de stays de; iso must not
        /// be null, because Equals is called on it.
        /// </summary>
        internal static string ConvertIso(string iso)
        {
            if (iso.Equals("zh"))
            {
                return "zh-chs";
            }
            return iso;
        }
    }
}
