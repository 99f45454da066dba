using System.Windows.Forms;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// One result of the knowledge-base search page (HtmlKbSearch scrapes a result cell into it):
    /// the article's title and address, from the cell's first link. The title is translated from
    /// English into the search's language while the results are built (KbTranslated counts them).
    /// </summary>
    public class Kb
    {
        internal string Title { get; private set; }
        internal string Url { get; private set; }

        internal Kb(HtmlElement kbElement, string targetLanguage)
        {
            foreach (HtmlElement link in kbElement.GetElementsByTagName("A"))
            {
                Title = link.InnerText;
                Url = link.GetAttribute("href");
                break;
            }
            if (string.IsNullOrEmpty(Title))
                Title = kbElement.InnerText;
            if (!string.IsNullOrEmpty(targetLanguage) && targetLanguage != "en")
                Title = new Translations().GetText(Title, targetLanguage) ?? Title;
        }

        /// <summary>Opens the article (the search page's own address for it).</summary>
        internal void Display(string iso)
        {
            if (!string.IsNullOrEmpty(Url))
                Process.LaunchFileOrURL(Url);
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
