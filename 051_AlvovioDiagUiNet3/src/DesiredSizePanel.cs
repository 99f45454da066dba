using System;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    //
    // A Panel which sets its size to the largest of its children's sizes.
    //
    public class DesiredSizePanel : Panel
    {
        public static readonly DependencyProperty MaxDesiredWidthProperty =
            DependencyProperty.Register("MaxDesiredWidth", typeof(double), typeof(DesiredSizePanel),
            new UIPropertyMetadata(double.PositiveInfinity, MaxDesiredSizeChanged));

        public static readonly DependencyProperty MaxDesiredHeightProperty =
            DependencyProperty.Register("MaxDesiredHeight", typeof(double), typeof(DesiredSizePanel),
            new UIPropertyMetadata(double.PositiveInfinity, MaxDesiredSizeChanged));

        private Size _LastArrangeSize;

        protected override Size MeasureOverride(Size availableSize)
        {
            // An unbounded axis is capped at MaxDesiredWidth or MaxDesiredHeight; if those are
            // left at their default of infinity, it stays unbounded.
            if (double.IsInfinity(availableSize.Width))
            {
                availableSize.Width = MaxDesiredWidth;
            }
            if (double.IsInfinity(availableSize.Height))
            {
                availableSize.Height = MaxDesiredHeight;
            }
            return DoMeasure(availableSize);
        }

        private Size DoMeasure(Size availableSize)
        {
            Size size = new Size();
            
            foreach (UIElement element in this.InternalChildren)
            {
                element.Measure(availableSize);

                var desiredSize = element.DesiredSize;
                // A desired width over 32000 with trimming set is taken as runaway text measure.
                // Trimming is turned off for good on that TextBlock, and the block is measured
                // again.
                if (desiredSize.Width > 32000)
                {
                    TextBlock text = element as TextBlock;
                    if (text!=null && text.TextTrimming != TextTrimming.None) 
                    {
                        text.TextTrimming = TextTrimming.None;
                        text.Measure(availableSize);
                    }
                }

                desiredSize = element.DesiredSize;
                // The extra 1 in each dimension leaves a pixel of slack, so rounding does not clip
                // the child.
                size.Width = Math.Max(desiredSize.Width+1, size.Width);
                // The width comes from the available size, but the height is measured again at the
                // last arranged width. The panel therefore reports the height its children need at
                // the width they actually receive.
                if (availableSize != _LastArrangeSize && _LastArrangeSize.Width > 0)
                {
                    element.Measure(new Size(_LastArrangeSize.Width, availableSize.Height));
                }

                size.Height = Math.Max(element.DesiredSize.Height + 1, size.Height);
            }
            
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Measure is run again only when the arranged size changes, so children see the final
            // width before they are arranged.
            if (_LastArrangeSize != finalSize)
            {
                _LastArrangeSize = finalSize;
                DoMeasure(finalSize);
            }
            foreach (UIElement child in this.InternalChildren)
            {
                // Every child is laid out over the whole area, one on top of another.
                child.Arrange(new Rect(finalSize));
            }

            return finalSize;
        }

        private static void MaxDesiredSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var elem = d as UIElement;
            if (elem != null) elem.InvalidateMeasure();
        }

        /// <summary>
        /// The maximum desired width of the children. Children will be truncated to this size.
        /// </summary>
        public double MaxDesiredWidth
        {
            get { return (double)GetValue(MaxDesiredWidthProperty); }
            set { SetValue(MaxDesiredWidthProperty, value); }
        }

        /// <summary>
        /// The maximum desired height of the children. Children will be truncated to this size.
        /// </summary>
        public double MaxDesiredHeight
        {
            get { return (double)GetValue(MaxDesiredHeightProperty); }
            set { SetValue(MaxDesiredHeightProperty, value); }
        }
    }
}
