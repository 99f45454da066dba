using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// This is the normal gray color.
    /// </summary>
    public class GrayVectorIcon : VectorIcon
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GrayVectorIcon()
        {
            // The standard gray color, light gray when disabled
            var style = new Style(typeof(GrayVectorIcon));
            // The foreground is set through a style setter, not assigned directly, because a local
            // value would outrank the style trigger and the icon would stay dark gray when
            // disabled.
            style.Setters.Add(new Setter(ForegroundProperty, Color.FromRgb(0x6C, 0x6C, 0x6C)));

            Trigger trigger = new Trigger();
            trigger.Property = IsEnabledProperty;
            trigger.Value = false;
            // Applies only while IsEnabled is false; when the control is enabled again the trigger
            // stops applying and the gray setter takes effect again.
            trigger.Setters.Add(new Setter(ForegroundProperty, Colors.LightGray));
            style.Triggers.Add(trigger);

            this.Style = style;
        }
    }

    /// <summary>
    /// Refresh icon
    /// </summary>
    public class IconRefresh : ImageEx
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public IconRefresh()
        {
            // Pack-style relative URI, so the image must be compiled into the SharedUi3 assembly
            // as a resource at Images/Refresh.png.
            this.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/SharedUi3;component/Images/Refresh.png", System.UriKind.Relative));
            this.ImageWidth = 16;
            this.ImageHeight = 16;
        }
    }

    /// <summary>
    /// This is the normal yellow color.
    /// </summary>
    public class YellowVectorIcon : VectorIcon
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public YellowVectorIcon()
        {
            // The standard yellow color
            this.Foreground = Color.FromRgb(0xfe, 0xc0, 0x0d);
        }
    }

    /// <summary>
    /// BrileRo icon
    /// </summary>
    public class IconBrileRo : ImageEx
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public IconBrileRo()
        {
            this.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/SharedUi3;component/Images/BrileRo.png", System.UriKind.Relative));
            // The help icon is drawn at 32 by 32, twice the refresh icon's 16.
            this.ImageWidth = 32;
            this.ImageHeight = 32;
        }
    }
}
