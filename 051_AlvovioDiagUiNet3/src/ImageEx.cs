/*
 * A Border that sizes itself around a centered Image. Setting ImageWidth or ImageHeight sizes the
 * inner Image through bindings and, through the change callbacks, sets the read-only BorderWidth
 * and BorderHeight, which the Border's own Width and Height follow by one-way bindings.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Diagnostics.CodeAnalysis;

    public class ImageEx : Border
    {
        public static readonly DependencyPropertyKey BorderWidthPropertyKey=
            DependencyProperty.RegisterReadOnly("BorderWidth", typeof(double), typeof(ImageEx), new PropertyMetadata());

        public static readonly DependencyPropertyKey BorderHeightPropertyKey =
            DependencyProperty.RegisterReadOnly("BorderHeight", typeof(double), typeof(ImageEx), new PropertyMetadata());

        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageEx), new PropertyMetadata(new PropertyChangedCallback(ImageWidthChanged)));

        public static readonly DependencyProperty ImageHeightProperty = 
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageEx), new PropertyMetadata(new PropertyChangedCallback(ImageHeightChanged)));

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(ImageEx), new PropertyMetadata());

        public ImageEx()
            : base()
        {
            // So that 'Pixels mode' images display correctly.
            this.SnapsToDevicePixels = true;
            // Width and Height are bound rather than set, so they track BorderWidth and
            // BorderHeight each time an image dimension changes.
            SetBinding(WidthProperty, new Binding("BorderWidth") { Source = this, Mode = BindingMode.OneWay});
            SetBinding(HeightProperty, new Binding("BorderHeight") { Source = this, Mode = BindingMode.OneWay});

            // Centered, so the extra border space is split evenly around the image.
            Image image = new Image
            {
               HorizontalAlignment=HorizontalAlignment.Center,
               VerticalAlignment=VerticalAlignment.Center,
            };

            image.SetBinding(Image.WidthProperty, new Binding("ImageWidth") { Source = this, Mode = BindingMode.OneWay });
            image.SetBinding(Image.HeightProperty, new Binding("ImageHeight") { Source = this, Mode = BindingMode.OneWay });
            image.SetBinding(Image.SourceProperty, new Binding("Source") { Source = this, Mode = BindingMode.OneWay });
           
            this.Child = image;
        }

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value);}
        }
        private static void ImageWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The border is 2 wider than the image: ImageWidth 32 gives BorderWidth 34.
            d.SetValue(BorderWidthPropertyKey, ((double)e.NewValue)+2);
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        private static void ImageHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { 
            // Height gets 3 extra instead: ImageHeight 32 gives BorderHeight 35.
            d.SetValue(BorderHeightPropertyKey,((double)e.NewValue)+3);
        }

        public ImageSource Source
        {
            get { return GetValue(SourceProperty) as ImageSource; }
            set { SetValue(SourceProperty, value); }
        }
    }
}
