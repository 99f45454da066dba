/*
 * Fills in translated text each time the window is activated. The window title and the content of
 * each ContentControl whose name ends in "_LT" are looked up by element name in the
 * dialog-contents translation database, in the current language. SetControlText walks the visual
 * tree recursively, starting from the window itself.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using System.Windows.Media;
using System;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Window that fills in translated texts for itself and its labelled controls when activated.
    /// </summary>
    public class Dialog : Window
    {
        public Dialog()
        {
            Activated += new EventHandler(Window_Activated);
        }

        private void SetControlText(DependencyObject visControl)
        {
            // The children are walked inside this using block, so each level of the recursion
            // opens and disposes its own translation database.
            using (DbLang db = App.Current.OpenDbLang(TranslationContext.DialogContents))
            {
                if (visControl is Window)
                {
                    Window win = visControl as Window;
                    win.Title = db.Text(win.Name, App.Current.Iso);

                }
                else
                {
                    try
                    {
                        System.Windows.Controls.ContentControl cc = visControl as System.Windows.Controls.ContentControl;

                        // Only ContentControls named with the _LT suffix are translated. Any
                        // exception from the lookup or the assignment is caught and ignored, so
                        // the walk still goes on to the children.
                        if (cc != null && cc.Name.EndsWith("_LT"))
                        {
                            cc.Content = db.Text(cc.Name, App.Current.Iso);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                var NumberVisualChildren = VisualTreeHelper.GetChildrenCount(visControl);

                for (int i = 0; i < NumberVisualChildren; i++)
                {
                    DependencyObject doChild = VisualTreeHelper.GetChild(visControl, i);
                    SetControlText(doChild);
                }
            } // using
        }

        /// <summary>
        /// This runs on every activation, not just the first, so the texts are set again each time
        /// the window becomes active.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            SetControlText(this);
        }
    }
}
