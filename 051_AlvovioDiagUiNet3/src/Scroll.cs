/*
 * Attached properties for scrolling. Mode switches a VirtualizingStackPanel between item-based and
 * pixel-based scrolling. SyncHorizontal links a ScrollViewer's horizontal offset to a master
 * ScrollViewer in both directions. Both work only through their change callbacks, so setting the
 * attached property in XAML is all a caller does.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Alvovio.Diag.Ui.Net3
{
    public static class Scroll
    {
        public enum ScrollMode
        {
            Item,
            Pixel
        }

        /// <summary>
        /// The default is Item, so setting Item on an element that never had another value does not
        /// run ModeChanged.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
                DependencyProperty.RegisterAttached("Mode",
                    typeof(ScrollMode), typeof(Scroll),
                    new UIPropertyMetadata(ScrollMode.Item, ModeChanged));

        public static ScrollMode GetMode(DependencyObject d)
        {
            return (ScrollMode)d.GetValue(ModeProperty);
        }

        public static void SetMode(DependencyObject d, ScrollMode mode)
        {
            d.SetValue(ModeProperty, mode);
        }

        private static void ModeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            VirtualizingStackPanel stackPanel = d as VirtualizingStackPanel;
            if (stackPanel != null)
            {
                // IsPixelBased does not changed. Solution in .Net 3.5.  (Odd)Solved by using reflection.
                PropertyInfo property = typeof(VirtualizingStackPanel).GetProperty("IsPixelBased", BindingFlags.Instance | BindingFlags.NonPublic);

                // When reflection finds no such property, the mode change is ignored; elements
                // other than VirtualizingStackPanel are ignored as well.
                if (property != null)
                    property.SetValue(stackPanel, (ScrollMode)e.NewValue ==  ScrollMode.Pixel, null);
        
            }
        }

        public static ScrollViewer GetSyncHorizontal(DependencyObject d)
        {
            return (ScrollViewer)d.GetValue(SyncHorizontalProperty);
        }

        public static void SetSyncHorizontal(DependencyObject d, ScrollViewer master)
        {
            d.SetValue(SyncHorizontalProperty, master);
        }

        private static void SyncHorizontalChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer slave = d as ScrollViewer;
            ScrollViewer master = e.NewValue as ScrollViewer;
            // Handlers are only added here. Setting a new master or clearing the property leaves
            // the handlers hooked for an earlier master in place, and a null master hooks nothing.
            if (slave != null && master != null)
            {
                master.ScrollChanged +=
                    (s, se) =>
                    {
                        // Master to slave: only scrolls that actually moved horizontally are
                        // copied.
                        if (se.HorizontalChange != 0)
                            slave.ScrollToHorizontalOffset(se.HorizontalOffset);
                    };
                slave.ScrollChanged +=
                    (s, se) =>
                    {
                        // Slave to master: the offset check skips the case where the master
                        // already sits at that offset. For example, a slave scroll caused by the
                        // master handler stops here, so the two viewers do not keep echoing each
                        // other.
                        if (se.HorizontalChange != 0
                        && se.HorizontalOffset != master.HorizontalOffset)
                            master.ScrollToHorizontalOffset(se.HorizontalOffset);
                    };
            }
        }

        /// <summary>
        /// There is no default value, so it stays null and nothing is linked until a master is set.
        /// </summary>
        public static readonly DependencyProperty SyncHorizontalProperty =
                DependencyProperty.RegisterAttached("SyncHorizontal",
                    typeof(ScrollViewer), typeof(Scroll),
                    new UIPropertyMetadata(SyncHorizontalChanged));
    }
}
