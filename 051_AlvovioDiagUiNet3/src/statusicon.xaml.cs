/*
 * A status image control. Status and Size are dependency properties, and each change recomputes
 * the read-only ImageSource as a pack path "/SharedUi3;component/Images/<name>.png", or null for
 * Removed. Size also sets the control to 2 wider and 3 taller than the image size. Most statuses
 * use a 48 image. Only a Warning with UseLegacyWarningIcon set chooses a 16, 24 or 32 image from
 * Size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3 {
    public partial class StatusIcon : UserControl {
		public StatusIcon() {
			InitializeComponent();
			// Needed because change callbacks don't run for default property values, so without it
			// the initial Unknown image would never be set.
			SelectIcon(this);
		}

		public SdRptTbl.StatusType Status {
			get { return (SdRptTbl.StatusType)GetValue(StatusProperty); }
			set { SetValue(StatusProperty, value); }
		}
		public static readonly DependencyProperty StatusProperty =
		   DependencyProperty.Register("Status", typeof(SdRptTbl.StatusType), typeof(StatusIcon),
			  new PropertyMetadata(SdRptTbl.StatusType.Unknown, StatusChanged));

		public double Size {
			get { return (double)GetValue(SizeProperty); }
			set { SetValue(SizeProperty, value); }
		}
		public static readonly DependencyProperty SizeProperty =
		   DependencyProperty.Register("Size", typeof(double), typeof(StatusIcon),
			  new PropertyMetadata((double)24, SizeChanged));

		/// <summary>
		/// A plain CLR property, so setting it in XAML or binding to it recomputes the image only
		/// through this setter.
		/// </summary>
		private bool _UseLegacyWarningIcon = false;
		public bool UseLegacyWarningIcon {
			get { return _UseLegacyWarningIcon; }
			set { _UseLegacyWarningIcon = value; SelectIcon(this); }
		}

		private static void SizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			// For a Size of 24 the control becomes 26 wide and 27 tall.
			d.SetValue(WidthProperty, (double)e.NewValue + 2);
			d.SetValue(HeightProperty, (double)e.NewValue + 3);
			SelectIcon(d);
		}

		private static void StatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			SelectIcon(d, (SdRptTbl.StatusType)e.NewValue);
		}

		internal static readonly DependencyPropertyKey ImageSourcePropertyKey
		   = DependencyProperty.RegisterReadOnly("ImageSource", typeof(string), typeof(StatusIcon),
			  new PropertyMetadata());

		/// <summary>
		/// StatusChanged passes the new value directly; the other callers leave it null so the
		/// current Status is read.
		/// </summary>
		private static void SelectIcon(DependencyObject d, SdRptTbl.StatusType? status = null) {
			if (!status.HasValue)
				status = (d as StatusIcon).Status;
			string image = (d as StatusIcon).ImageForStatus((SdRptTbl.StatusType)status);
			if (image != null) {
				d.SetValue(ImageSourcePropertyKey, "/SharedUi3;component/Images/" + image + ".png");
			} else {
				d.SetValue(ImageSourcePropertyKey, null);
			}
		}

		/// <summary>
		/// An exact 16 or 24 is kept. Any other size below 16 uses "24" and any size above 16 uses
		/// "32", so 20 gives "32" and 10 gives "24".
		/// </summary>
		private string SelectSize() {
			switch ((int)this.Size) {
				case 16: return "16";
				case 24: return "24";
				default: return (int)this.Size < 16 ? "24" : "32";
			}
		}
		/// <summary>
		/// Removed returns null, which clears the image. The default label shares the Unknown
		/// branch, so any unlisted status shows Unknown48.
		/// </summary>
		private string ImageForStatus(SdRptTbl.StatusType status) {
			switch (status) {
				case SdRptTbl.StatusType.Passed:
					return status.ToString() + "48";
				case SdRptTbl.StatusType.Warning:
				    if (UseLegacyWarningIcon) {
						return "Warning" + SelectSize();
				    } else {
						return "Warning48";
				    }
				case SdRptTbl.StatusType.Failed:
				case SdRptTbl.StatusType.Fixed:
					return status.ToString() + "48";
				default:
				case SdRptTbl.StatusType.Unknown:
					return "Unknown48";
				case SdRptTbl.StatusType.Removed:
					return null;
			}
		}
    }
}
