/*
 * Places a single UI element into SharedWindow's BrileRoView panel and exposes a background brush,
 * White by default. Setting Panel clears the panel's children, adds the new element and forces a
 * layout pass. The private getter returns null, so callers only write Panel.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net3
{
    public class SharedWindowViewModel : UserControlViewModel<SharedWindow>
    {
        internal UIElement Panel
        {
            private get { return null; }
            set
            {
                var panel = (this.Control as SharedWindow).BrileRoView;
                panel.Children.Clear();
                panel.Children.Add(value);
                panel.UpdateLayout();
            }
        }
        public Brush BackGroundPanel { get; set; }

        public SharedWindowViewModel()
        {
            this.Created += new ViewModelEventHandler(SharedWindowViewModel_Created);
            BackGroundPanel = Brushes.White;
        }

        void SharedWindowViewModel_Created(object sender, object eventArgs)
        {
        }
    }
}
