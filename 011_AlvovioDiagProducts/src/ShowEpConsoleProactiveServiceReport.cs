/*
 * Builds the console's proactive-services page and adds it only when the page is not empty.
 */
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    public class ShowEpConsoleProactiveServiceReport :IAction

    {
        public void Run()
        {

            var page = new EpConsolePsPage();
            if (!page.IsEmpty)
            {
                AppUi3.Current.AddPage(page);
            }
        }
    }

    
}
