/*
 * Shows one KB page in a browser control and replaces its content with a translated version. When
 * the browser finishes loading, the window hands the element with id "content" to KbPageVM.
 * KbPageVM translates that element's markup on a BackgroundWorker. On completion it hides the
 * status text, shows the page and writes the translation into the document body. Only the
 * constructor that takes a URL navigates, so that one must be used for anything to load.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows;
    using System.Windows.Controls;

    using Alvovio.Help;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using Alvovio.Diag.Tables;
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class KbPage : Window
    {
        private KbPageVM ViewModel { get { return this.DataContext as KbPageVM; } }

        public KbPage()
        {
            InitializeComponent();

            //set databinding
            this.DataContext = new KbPageVM(this);

            KbBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(KbBrowser_DocumentCompleted);
        }

        private void KbBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Null when the page has no element with id "content"; the page is then shown
            // untranslated.
            HtmlElement element = KbBrowser.Document.GetElementById("content");
            this.ViewModel.TranslateKb(element);
        }

        internal KbPage(string url, string targetLanguage) : this()
        {
            // TargetLanguage is set before Navigate so that the translation started by
            // DocumentCompleted sees it.
            this.ViewModel.TargetLanguage = targetLanguage;
            KbBrowser.Navigate(url);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.ViewModel.ClosingKbPage();
        }
    }

    [Localize()]
    public class KbPageVM : WindowViewModel<KbPage>
    {
        #region Public Members
        public LtString CancelStr { get; set; }
        public LtString TitleStr { get; set; }
        /// <summary>
        /// These properties raise no change notice themselves; each change below is followed by an
        /// explicit OnPropertyChanged.
        /// </summary>
        public string StatusStr { get; set; }
        public Visibility StatusVisiblity { get; set; }
        public Visibility WebPageVisibility { get; set; }
        public string TargetLanguage { get; set; }
        #endregion

        #region Private Members
        private HtmlElement _TranslateElement;
        private string _TranslatedKb;
        private BackgroundWorker bw = new BackgroundWorker();
        #endregion

        #region ctor
        public KbPageVM(KbPage view) : base(view)
        {
            CancelStr = "Cancel_LT";
            TitleStr = "DisplayingKb_LT";

            StatusStr = LtStringEx.Translate("RequestingKb_LT", null, null);
            StatusVisiblity = Visibility.Visible;
            WebPageVisibility = Visibility.Collapsed;

            bw.WorkerSupportsCancellation = false;
            bw.DoWork += new DoWorkEventHandler(TranslateKb);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TranslateKbDone);
        }
        #endregion

        #region Internal Methods
        internal void TranslateKb(HtmlElement element)
        {
            StatusStr = LtStringEx.Translate("TranslatingKb_LT", null, null);
            OnPropertyChanged("StatusStr");

            // The status text is updated even when the call returns early. A stored translation is
            // never cleared, so each view model translates once, and a call that arrives while the
            // worker runs is dropped.
            if (bw.IsBusy || _TranslatedKb != null)
                return;

            _TranslateElement = element;
            // Only the markup string crosses to the worker; a null element sends null to the
            // translator.
            bw.RunWorkerAsync(element != null ? element.InnerHtml : null);
        }
        #endregion

        #region Private Methods
        private void TranslateKb(object sender, DoWorkEventArgs e)
        {
            Translations translations = new Translations();
            // Runs on a worker thread; the markup was read from the HtmlElement on the UI
            // thread.
            _TranslatedKb = translations.GetText((string)e.Argument, TargetLanguage);
        }

        private void TranslateKbDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // These lines run even when translation failed, so in that case the page is shown
            // untranslated.
            StatusVisiblity = Visibility.Collapsed;
            OnPropertyChanged("StatusVisiblity");

            WebPageVisibility = Visibility.Visible;
            OnPropertyChanged("WebPageVisibility");

            // Replacing the body is itself a document change, which may raise DocumentCompleted
            // again; that is ignored once a translation exists.
            if (e.Error == null && _TranslatedKb != null)
                View.KbBrowser.Document.Body.InnerHtml = _TranslatedKb;
        }
        #endregion

        internal void ClosingKbPage()
        {
            // With both handlers removed, a worker still running at close finishes without calling
            // TranslateKbDone, so the closed window's browser is not written to.
            bw.DoWork -= TranslateKb;
            bw.RunWorkerCompleted -= TranslateKbDone;
        }
    }
}
