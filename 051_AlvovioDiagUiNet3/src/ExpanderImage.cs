/*
 * An Image that works as an expand/collapse toggle. Each left click flips IsClosed and sets the
 * picture to one of four file names (closed or open, each with a hover form). It then shows or
 * collapses the VisibleWhenOpen element. The image stays hidden until VisibleWhenOpen is assigned.
 * The picture is chosen in the IsMouseDirectlyOver handler, which the click handler also calls
 * directly so the image follows a click made while hovering.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Alvovio.Diag.Ui.Net3
{
    public class ExpanderImage : Image
    {
        /// <summary>
        /// Relative pack-style prefix pointing into the SharedUi3 component's Images folder; file
        /// names below are appended to it.
        /// </summary>
        internal const string UriBase = "/SharedUi3;component/Images/";

        /// <summary>
        /// Starts true; only the click handler changes it.
        /// </summary>
        public bool IsClosed { get; private set; }
        public string Closed { get; set; }
        public string ClosedMouseOver { get; set; }
        public string Opened { get; set; }
        public string OpenedMouseOver { get; set; }


        private UIElement _VisibleWhenOpen;
        public UIElement VisibleWhenOpen
        {
            get
            {
                return _VisibleWhenOpen;
            }
            // Any assignment reveals the image, null included.
            set
            {
                _VisibleWhenOpen = value;
                IsVisible = true;
            }
        }

        /// <summary>
        /// Shares its name with UIElement.IsVisible, so code holding an ExpanderImage reference
        /// uses this one. False maps to Hidden, which keeps the layout slot, unlike the Collapsed
        /// used for the target element.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.Visibility == Visibility.Visible;
            }
            set
            {
                this.Visibility = ((value) ? Visibility.Visible : Visibility.Hidden);
            }
        }

        public ExpanderImage()
        {
            IsClosed = true;
            IsVisible = false;
            Closed = "ExpandClosed.jpg";
            ClosedMouseOver = "ExpandClosedMouseOver.jpg";
            Opened = "ExpandOpen.jpg";
            OpenedMouseOver = "ExpandOpenMouseOver.jpg";
            this.MouseLeftButtonDown += ExpanderImage_MouseLeftButtonDown;
            this.IsMouseDirectlyOverChanged += ExpanderImage_IsMouseDirectlyOverChanged;
        }

        void ExpanderImage_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            string uri_name = null;
            // The ClosedMouseOver check decides for both states. Example: open, hovered and
            // ClosedMouseOver set gives OpenedMouseOver; with ClosedMouseOver empty, hovering
            // shows the plain Opened image.
            if (this.IsMouseDirectlyOver)
            {
                if (!String.IsNullOrEmpty(ClosedMouseOver))
                {
                    uri_name = IsClosed ? ClosedMouseOver : OpenedMouseOver;
                }
                else
                {
                    uri_name = (IsClosed ? Closed : Opened);
                }
            }
            else
            {
                uri_name = (IsClosed ? Closed : Opened);
            }
            // UriBase is prepended here, so the names (including the constructor defaults) must be
            // plain file names for this path to resolve.
            Uri uri = new Uri(UriBase + uri_name, UriKind.Relative);
            // A new BitmapImage is created on each change.
            BitmapImage image = new BitmapImage(uri);
            this.Source = image;
        }

        void ExpanderImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsClosed)
                IsClosed = false;
            else
                IsClosed = true;

            // The handler ignores its arguments, so a default value is passed just to refresh the
            // picture for the new state.
            this.ExpanderImage_IsMouseDirectlyOverChanged(sender, default(DependencyPropertyChangedEventArgs));

            // The target is collapsed, so it gives up its layout space when closed.
            if (VisibleWhenOpen != null)
                VisibleWhenOpen.Visibility = (IsClosed ? Visibility.Collapsed : Visibility.Visible);
        }
    }
}
