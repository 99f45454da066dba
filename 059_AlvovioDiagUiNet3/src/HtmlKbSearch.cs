/*
 * Runs a knowledge-base search in a WinForms WebBrowser and turns the result page into Kb objects.
 * Search, NextKbs and PrevKbs only start a navigation, using a URI from KbUri. The work happens
 * when DocumentCompleted fires: it builds a fresh Kbs list, reads the search id and the answer
 * elements from the page, and raises KbsTranslating, then KbTranslated once per element, then
 * KbsUpdated. Listeners should read Kbs only after KbsUpdated, because each completed page
 * replaces the list.
 */
using System;
using Alvovio.Help;
using Alvovio.Diag.Tables;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Carries the number of answer elements found on the page; it is sent before any of them is
    /// converted.
    /// </summary>
    class KbCountArgs : EventArgs
    {
        internal int Count { get; set;}

        internal KbCountArgs(int count)
        {
            Count = count;
        }
    }

    class HtmlKbSearch
    {
        internal WebBrowser SearchWebBrowser { get; private set;}
        internal List<Kb> Kbs { get; private set;}

        private BackgroundWorker bw = new BackgroundWorker();
        private HtmlDocument _HtmlDoc;
        private string _TargetLanguage;
        private KbUri _KbUri;

        internal event EventHandler KbsUpdated;
        internal event EventHandler<KbCountArgs> KbsTranslating;
        internal event EventHandler KbTranslated;

        internal HtmlKbSearch()
        {
            _KbUri = new KbUri();

            SearchWebBrowser = new WebBrowser();
            SearchWebBrowser.Navigating += new WebBrowserNavigatingEventHandler(_WebBrowser_Navigating);
            SearchWebBrowser.Navigated += new WebBrowserNavigatedEventHandler(_WebBrowser_Navigated);
            SearchWebBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_WebBrowser_DocumentCompleted);

            bw.DoWork += new DoWorkEventHandler(TranslateKbs);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TranslateKbsDone);
        }

        private void _WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // A new list is made for each page, so results from the previous page are dropped
            // rather than appended to.
            Kbs = new List<Kb>();

            _HtmlDoc = SearchWebBrowser.Document;
            // The browser document may only be read on the thread that owns the browser, so the
            // scrape runs here; each DocumentCompleted finishes before the next one starts.
            TranslateKbs(bw, new DoWorkEventArgs(null));
            TranslateKbsDone(bw, new RunWorkerCompletedEventArgs(null, null, false));
        }

        private void _WebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {

        }

        private void _WebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {

        }

        private void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {

        }

        internal void Search(BrileRoLink brileRoLink, string searchTerms, string targetLanguage)
        {
            // Stored for the Kb conversions that run once the page finishes loading.
            _TargetLanguage = targetLanguage;
            SearchWebBrowser.Navigate(_KbUri.Search(brileRoLink, searchTerms));
        }

        private void OnKbsUpdated()
        {
            var handler = this.KbsUpdated;
            if (handler != null)
            {
                // Listeners get null event data here and in OnKbTranslated.
                handler(this, null);
            }
        }

        private void OnKbsTranslating(int kbCount)
        {
            var handler = this.KbsTranslating;
            if (handler != null)
            {
                handler(this, new KbCountArgs(kbCount));
            }
        }

        private void OnKbTranslated()
        {
            var handler = this.KbTranslated;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        internal void NextKbs() 
        {
            SearchWebBrowser.Navigate(_KbUri.Forward());
        }

        internal void PrevKbs()
        {
            // Setting Url starts a navigation just as Navigate does, so both directions end in
            // DocumentCompleted.
            SearchWebBrowser.Url = _KbUri.Backward();
        }

        private void TranslateKbs(object sender, DoWorkEventArgs e)
        {
            SetSearchId();
            List<HtmlElement> kbElements = GetListOfKbElements();

            OnKbsTranslating(kbElements.Count);
            foreach(HtmlElement kbElement in kbElements)
            {
                // Raised once per element, before that element's Kb is built, so the number of
                // these events matches the count sent with KbsTranslating.
                OnKbTranslated();
                Kbs.Add(new Kb(kbElement, _TargetLanguage));
            }
        }

        private void SetSearchId()
        {
            HtmlElementCollection htmlElements = _HtmlDoc.GetElementsByTagName("input");
            foreach (HtmlElement element in htmlElements)
            {
                if (element.Name.Equals("searchid"))
                {
                    // Only the first input named searchid counts. When the page has none, the id
                    // from an earlier page stays on _KbUri.
                    _KbUri.SearchId = element.GetAttribute("value");
                    return;
                }
            }
        }

        /// <summary>
        /// There is a &lt;DIV IM-answers-heading&gt; tag which contains a IM-answers tag which contain the KBs info...
        /// </summary>
        private List<HtmlElement> GetListOfKbElements()
        {
            List<HtmlElement> kbList = new List<HtmlElement>();
            foreach (HtmlElement divElement in _HtmlDoc.GetElementsByTagName("DIV"))
            {
                // The match is a literal, case-sensitive prefix test on the serialized markup, so
                // the tag and class must appear exactly as written.
                if (divElement.InnerHtml != null && divElement.InnerHtml.StartsWith("<DIV class=im-answers-heading>"))
                {
                    foreach (HtmlElement kbElement in divElement.All)
                    {
                        // Each descendant of a matching heading DIV, at any depth, becomes one KB
                        // entry if it has text and its markup starts with an im-answer cell.
                        if (kbElement.InnerText != null && kbElement.InnerHtml != null && kbElement.InnerHtml.StartsWith("<TD class=im-answer"))
                        {
                            kbList.Add(kbElement);
                        }
                    }
                }
            }
            return kbList;
        }

        private void TranslateKbsDone(object sender, RunWorkerCompletedEventArgs e)
        {
            OnKbsUpdated();
        }
    }
}
