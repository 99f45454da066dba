/*
 * Builds the Help menu from one static list shared by every HelpMenu: a FAQ item that opens a
 * kbclick URL from CED.UrlForCed, and items that show the feedback and about dialogs modally.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3
{
    class HelpMenu : SdMenuItem
    {
        private static List<SdMenuItem> m_items = new List<SdMenuItem>
        {
            new SdMenuItem("ViewOnlineFAQ_LT", new SdAction(() =>
            {
                // The URL is built on each click, not when the menu is created.
                CedUrlClicked faq_url = new CedUrlClicked(CED.UrlForCed("kbclick", "help.about.faq"), Reporting.KbClickType.DynamicHelp, string.Empty);
                faq_url.Display();
            })),

            new SdMenuItem("Feedback_LT", new SdAction(() =>
            {
                FeedbackViewModel feedback_view = new FeedbackViewModel();
                feedback_view.ShowDialog();
            })),

            new SdMenuItem("About_LT", new SdAction(() =>
            {
                AboutViewModel about_view = new AboutViewModel();
                about_view.ShowDialog();
            })),
        };

        public HelpMenu()
            : base("Help_LT", m_items)
        { }
    }
}
