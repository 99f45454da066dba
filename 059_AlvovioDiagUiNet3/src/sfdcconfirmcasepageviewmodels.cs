/*
 * Holds a panel that stacks its children and gives the last one bounded leftover height, and the
 * view model for the upload confirmation page. Most view model properties raise no change notice,
 * so callers set Status, labels, Location, Case and flags, then call UpdateUi. Commands reach the
 * shared upload session through Parent, either ending it or switching to the FTP failure guidance
 * page.
 */
using System;
using System.Windows.Input;
using System.Text;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Language;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Help;
using Alvovio.Help.UI;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public class SfdcConfirmCasePageLayoutPanel : Panel
    {
        /// <summary>
        /// With two or more children, the last is measured first at 30 plus its vertical margins,
        /// and its height is held back. The others are then measured from second-to-last up to
        /// first, each within the height still left. For example, with 400 available, margins of
        /// 5+5 and a last child wanting 40, 360 remains; two children of 100 each leave 160.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var size = new Size();
            Size childConstraint = availableSize;
            FrameworkElement groupBoxChild = null;
            if (InternalChildren.Count > 1)
            {
                groupBoxChild = InternalChildren[InternalChildren.Count - 1] as FrameworkElement;
                groupBoxChild.Measure(new Size(availableSize.Width, 30 + groupBoxChild.Margin.Top + groupBoxChild.Margin.Bottom));
                childConstraint.Height = Math.Max(0, childConstraint.Height - groupBoxChild.DesiredSize.Height);
            }
            // measure
            for (int iterationCount = InternalChildren.Count - 2; iterationCount >= 0; iterationCount--)
            {
                var child = InternalChildren[iterationCount];

                // Measure child up to remaining height
                child.Measure(childConstraint);

                // Deflate constrained height
                childConstraint.Height = Math.Max(0, childConstraint.Height - child.DesiredSize.Height);

                size.Height += child.DesiredSize.Height;

                // After the top child, leftover height plus the last child's earlier height
                // becomes its new limit, so in the example it is remeasured at 200.
                if (iterationCount == 0 && childConstraint.Height > 0)
                {
                    childConstraint.Height += groupBoxChild.DesiredSize.Height;
                    groupBoxChild.InvalidateVisual();
                    groupBoxChild.Measure(childConstraint);
                }
            }
            if (groupBoxChild != null)
            {
                size.Height += groupBoxChild.DesiredSize.Height;
            }

            // Width falls back to the last child's desired width only when the available width is
            // unbounded, and height is capped at what is available.
            size.Width = availableSize.Width;
            size.Height = Math.Min(size.Height, availableSize.Height);
            if (size.Width == Double.PositiveInfinity)
            {
                size.Width = groupBoxChild.DesiredSize.Width;
            }
            return size;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            double y = 0;
            for (var i = 0; i < InternalChildren.Count; i++)
            {
                UIElement child = InternalChildren[i];
                if (i < InternalChildren.Count - 1)
                {
                    child.Arrange(new Rect(0, y, finalSize.Width, child.DesiredSize.Height));
                }
                else
                {
                    FrameworkElement childObj = child as FrameworkElement;
                    double verticalMargin = childObj.Margin.Top + childObj.Margin.Bottom;
                    //用当前的标准,donot support child element larger than 150
                    double minHeight = verticalMargin + 30;
                    double maxHeight = verticalMargin + 150;
                    // The last child gets the height below the others, passed to Constrain between
                    // margins plus 30 and margins plus 150, so margins of 10 give bounds of 40 and
                    // 160.
                    double remainedSpace = Math.Max(0, finalSize.Height - y);
                    child.Arrange(new Rect(0, y, finalSize.Width, remainedSpace.Constrain(minHeight, maxHeight)));
                }
                // Advancing by desired height keeps positions consistent with measurement,
                // whatever height the last child was arranged at.
                y += child.DesiredSize.Height;
            }

            return finalSize;
        }
    }
    [Localize]
    public class SfdcConfirmUploadPageVM : SfdcSessionViewModel<SfdcConfirmUploadPage>
    {
        private const string DefaultCedId = "brilero.myalvovio.wherenext";
        public override SfdcUploadVM.Page PageId
        {
            get { return SfdcUploadVM.Page.ConfirmUpload; }
        }
        /// <summary>
        /// The auto properties notify nobody when set, so this raises their change notices in one
        /// batch and shows case details only when no FTP path is shown.
        /// </summary>
        internal void UpdateUi()
        {
            OnPropertyChanged("Status");
            OnPropertyChanged("ShowFtpPath");
            OnPropertyChanged("Label");
            OnPropertyChanged("Label2");
            OnPropertyChanged("IsLabel2Visible");
            OnPropertyChanged("Location");
            OnPropertyChanged("MessageBackground");
            OnPropertyChanged("IsSev1");
            OnPropertyChanged("IsCreate");
            View.CaseDetails.Visibility = ShowFtpPath ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }
        
        private SdRptTbl.StatusType _Status;
        /// <summary>
        /// Setting Status does not raise "Status" itself, so bindings to it refresh only on
        /// UpdateUi.
        /// </summary>
        public SdRptTbl.StatusType Status
        {
            get { return _Status; }
            // Each status selects its own help context, e.g. Failure gives
            // "brilero.myalvovio.wherenext.Failure"; setting Status also raises CedId's change.
            set { _Status = value; CedId = DefaultCedId + "." + value.ToString(); }
        }
        public string Label { get; set; }
        public string Label2 { get; set; }
        public bool ShowFtpPath { get; set; }
        public string Location { get; set; }
        private string _CedId = DefaultCedId;
        public bool IsCreate { get; set; }
        public string HashMD5 { get; set; }
        public string HashSHA256 { get; set; }
        public string CedId
        {
            get { return _CedId; }
            set
            {
                _CedId = value;
                OnPropertyChanged("CedId");
            }
        }
        private bool _IsFtpFailed = false;
        public bool IsFtpFailed
        {
            get { return _IsFtpFailed; }
            set
            {
                _IsFtpFailed = value;
                OnPropertyChanged("IsFtpFailed");
            }
        }

        /// <summary>
        /// HashMD5 and HashSHA256 raise no notice of their own, so this value is tied to Location's
        /// change instead.
        /// </summary>
        [DependsOn("Location")]
        public string Hashes
        {
            get
            {
                var builder = new StringBuilder();
                // Each non-empty hash adds one labelled line; if only SHA256 is set, the result is
                // a single "SHA256: …" line, and with neither set it is empty, hiding
                // HashesVisible.
                if (!string.IsNullOrEmpty(HashMD5)) builder.AppendDelimited("MD5: " + HashMD5, Environment.NewLine);
                if (!string.IsNullOrEmpty(HashSHA256)) builder.AppendDelimited("SHA256: " + HashSHA256, Environment.NewLine);
                return builder.ToString();
            }
        }
        [DependsOn("Hashes")]
        public bool HashesVisible { get { return !string.IsNullOrEmpty(Hashes); } }

        /// <summary>
        /// Each read looks up a brush in the view's resources: the error one for Failure, light
        /// gray otherwise, and null if it is missing or not a Brush.
        /// </summary>
        public Brush MessageBackground
        {
            get { return (Status == SdRptTbl.StatusType.Failure ? View.TryFindResource("ColorErrorBg") : View.TryFindResource("ColorLtGrayBg")) as Brush; }
        }
        
        public bool IsLabel2Visible { get { return !string.IsNullOrEmpty(Label2); } }
        
        
        private SfdcCasesPageVM.CaseInfo _Case;
        /// <summary>
        /// Case feeds the case details section directly through its DataContext and raises no
        /// notice; IsSev1 reads it on the next UpdateUi.
        /// </summary>
        public SfdcCasesPageVM.CaseInfo Case
        {
            get { return _Case; }
            set
            {
                _Case = value;
                View.CaseDetails.DataContext = value;
            }
        }
        public string Protocol;
        
        public bool IsSev1 { get { return IsCreate && Case != null && Case.Severity == "Severity 1"; } }

        public SfdcConfirmUploadPageVM(SfdcConfirmUploadPage view) : base(view) 
        {
            _Buttons = new ButtonItem[]
            {
                new ButtonItem() { Label = "Close_LT", Command = CloseCmd },
            };
        }

        public ICommand CloseCmd
        {
            // Each read builds a new command, which resets the session through Parent before
            // logging out and closing the window.
            get
            {
                return new RelayCommand((o) =>
                    {
                        Parent.ResetSfdcSession();
                        Parent.LogoutCloseWindow();
                    });
            }
        }

        public ICommand FtpFailedDetailsCmd
        {
            get
            {
                return new RelayCommand(
                    o =>
                    {
                        // The protocol is set before the page switch, with "FTP" used when
                        // Protocol is null.
                        Parent.View.FtpFailedGuidance.ViewModel.Protocol = Protocol ?? "FTP";
                        Parent.CurrentPage = SfdcUploadVM.Page.FtpFailedGuidance;
                    });
            }
        }
        public bool IsConsumerMode { get { return UiProperties.Current.UiProductDisplayMode == ProductBrand.ConsumerMode; } }
    }
}
