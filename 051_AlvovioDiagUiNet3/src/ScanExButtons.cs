/*
 * View-models for the scan screen's toolbar buttons. ScanExButton holds the enabled state with
 * change notification, the translated text and tooltip, and an image path built from each
 * subclass's file name. Its Clicked event is fed by the handler passed to the constructor, and
 * OnClicked raises it. The subclasses set their label keys and image, and the filter button stays
 * enabled.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public abstract class ScanExButton : Alvovio.Diag.Framework.NotifyPropertyChanged
    {
        public abstract string ImageFileName { get; }

        private bool _IsEnabled = false;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        /// <summary>
        /// Subclasses that return true ignore SetEnabled, so only a direct assignment to IsEnabled
        /// changes their state.
        /// </summary>
        public virtual bool IsAlwaysEnabled { get { return false; } }
        public LtString ToolTip { get; set; }
        public LtString Text { get; set; }
        /// <summary>
        /// A pack URI into the SharedUi3 assembly; for example,
        /// "/SharedUi3;component/Images/Copy_32.png" for the copy button.
        /// </summary>
        public string UriSource { get { return "/SharedUi3;component/Images/" + ImageFileName; } }

        public event EventHandler Clicked;

        public ScanExButton(EventHandler clicked)
        {
            // OnClicked passes its sender and arguments through to this handler unchanged.
            this.Clicked += clicked.Invoke;
        }

        public void OnClicked(Object sender, EventArgs e)
        {
            if (Clicked != null) Clicked(sender, e);
        }

        public void SetEnabled(bool isEnabled)
        {
            if (!this.IsAlwaysEnabled)
            {
                this.IsEnabled = isEnabled;
            }
        }
    }

    [Localize]
    public class ScanExButtonCopy : ScanExButton
    {
        public override string ImageFileName { get { return "Copy_32.png"; } }

        public ScanExButtonCopy(EventHandler clicked)
            : base(clicked)
        {
            // String keys become LtString through implicit conversion. The button starts disabled
            // until SetEnabled(true) is called.
            this.Text = "Copy_LT";
            this.ToolTip = "CopyFilesToSingleLocation_LT";
        }
    }

    [Localize]
    public class ScanExButtonFilter : ScanExButton
    {
        public override string ImageFileName { get { return "Filter_32.png"; } }

        public override bool IsAlwaysEnabled { get { return true; } }

        public ScanExButtonFilter(EventHandler clicked)
            : base(clicked)
        {
            this.Text = "Filter_LT";
            this.ToolTip = "FilterToolTip_LT";
            // Enabled from the start, because SetEnabled cannot change it later.
            this.IsEnabled = true;
        }
    }

    [Localize]
    public class ScanExButtonInsight : ScanExButton
    {
        public override string ImageFileName { get { return "Cloud.png"; } }

        public ScanExButtonInsight(EventHandler clicked)
            : base(clicked)
        {
            this.Text = "Insight_LT";
            this.ToolTip = "InsightToolTip_LT";
        }
    }
}
