using System;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Provides a property that will monotonically grow 
    /// (but never shrink) the width or height of an element.
    /// </summary>
    public class GrowOnly
    {
        /// <summary>
        /// Flags, so Width and Height can be combined.
        /// </summary>
        [Flags]
        public enum DimensionType
        {
            None = 0,
            Width = 1,
            Height = 2,
            WidthAndHeight = Width | Height
        }

        #region DependencyProperties

        /// <summary>
        /// Determines whether or not the element should monotonically grow
        /// in the specified dimension(s).
        /// </summary>
        public static readonly DependencyProperty DimensionsProperty =
            DependencyProperty.RegisterAttached(
                "Dimensions",
                typeof(DimensionType),
                typeof(GrowOnly),
                new UIPropertyMetadata(DimensionType.None, DimensionsChanged));

        #endregion

        #region Property Accessors

        public static DimensionType GetDimensions(FrameworkElement element)
        {
            return (DimensionType)element.GetValue(DimensionsProperty);
        }

        public static void SetDimensions(FrameworkElement element, DimensionType value)
        {
            element.SetValue(DimensionsProperty, value);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Called whenever the value of the DimensionsProperty changes. When the
        /// value is set to something other than DimenionsType.None, subscribe to the
        /// element's SizeChanged event so that we know when to grow the element.
        /// </summary>
        private static void DimensionsChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e
            )
        {
            // Unbox parameters

            FrameworkElement element = d as FrameworkElement;
            DimensionType oldValue = (DimensionType)(e.OldValue ?? DimensionType.None);
            DimensionType newValue = (DimensionType)(e.NewValue ?? DimensionType.None);

            if (element != null)
            {
                // Subscribes only on the step from None to some dimension, and unsubscribes only
                // on the step back. Switching between Width and Height therefore keeps exactly one
                // handler, which reads the current value each time.
                if (oldValue == DimensionType.None && newValue != DimensionType.None)
                {
                    element.SizeChanged += element_SizeChanged;
                }
                else if (oldValue != DimensionType.None && newValue == DimensionType.None)
                {
                    element.SizeChanged -= element_SizeChanged;
                }
            }
        }

        /// <summary>
        /// Called whenever the element's SizeChanged event fires. When this 
        /// method is called, grow the height and/or width of the element 
        /// to match its new size.
        /// </summary>
        private static void element_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Raises MinWidth and MinHeight to the new size, so the element can grow but layout
            // can never shrink it below its largest size so far. Example: widths 100, 180, 120
            // give MinWidth 100, 180, 180. Setting None later stops the growth but leaves the last
            // minimum in place.
            FrameworkElement element = sender as FrameworkElement;

            if (element != null)
            {
                DimensionType dimensions = (DimensionType)(element.GetValue(DimensionsProperty) ?? DimensionType.None);

                if ((dimensions & DimensionType.Width) == DimensionType.Width)
                {
                    element.MinWidth = Math.Max(element.MinWidth, e.NewSize.Width);
                }

                if ((dimensions & DimensionType.Height) == DimensionType.Height)
                {
                    element.MinHeight = Math.Max(element.MinHeight, e.NewSize.Height);
                }
            }
        }

        #endregion
    }
}
