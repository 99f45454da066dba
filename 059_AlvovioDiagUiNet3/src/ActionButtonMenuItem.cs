/*
 * A menu item that shows a translated title as its header and passes each click to the subclass's
 * Clicked method. The title is translated at construction and again on each SetTranslation call.
 */
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public abstract class ActionButtonMenuItem : System.Windows.Controls.MenuItem
    {
        public abstract void Clicked();
        public LtString Title { get; set; }

        public ProductBrand Brand { get; set; }

        public ActionButtonMenuItem(DbLang dblang, string title)
        {
            // Title must be assigned before SetTranslation runs, because SetTranslation reads it.
            Title = title;
            SetTranslation(dblang);
            Click += new System.Windows.RoutedEventHandler(ActionButtonMenuItem_Click);
        }

        public void SetTranslation(DbLang dblang)
        {
            Title.SetTranslation(App.Current.Iso, dblang);
            Header = Title;
        }

        void ActionButtonMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Clicked();
        }
    }
}
