/*
 * Defines the base class for wizard pages plus export and status contracts. Pages override the
 * virtual flags to steer both wizard classes, which read them to enable and show buttons and to
 * allow moves; by default every move and button is allowed and Next does not exit. IsCurrentPage
 * and IsPageDone raise property-changed notifications, and StatusFont follows IsCurrentPage.
 */
using System;
using System.Drawing;

namespace Alvovio.Diag.Ui
{    
    /// <summary>
    /// Each value is a distinct bit, so options combine; for example ExportSelectedRowsToCSV |
    /// ExportAllRowsToCSV equals 0x0C.
    /// </summary>
    [Flags]
    public enum ExportableViewOptions
    {
        None = 0x0,
        ExportItemsToFile = 0x01,
        ExportItemToExternalApp = 0x02,
        ExportSelectedRowsToCSV = 0x04,
        ExportAllRowsToCSV = 0x08,
        ExportSelectedTextToFile = 0x10,
        ExportAllTextToFile = 0x20,
        ExportWinLogEvt = 0x40,        
    }


    public interface IWizPageStatus
    {
        void UpdateIsDone(bool isCurrentPage, bool pageIsDone);
    }

    public interface IExportableView
    {
        void Export(ExportableViewOptions which);
        SaveFormat DefaultExportFormat { get; }
        bool ExportTo(string path, System.ComponentModel.BackgroundWorker bw = null);
    }

    public abstract class WizPageViewModel : ViewModel
    {
        public enum Moving
        {
            ToNextPage,
            ToPreviousPage
        }

        public abstract string DisplayName {get;}
        public abstract string Title {get;}

        public IWizUi WizUi { get; internal set; }
        /// <summary>
        /// Set together with WizUi by the abstract Wiz when the page is added through AddPage.
        /// </summary>
        public Wiz Wiz { get; internal set; }
        
        public virtual bool IsBackEnabled
        {
            get
            {
                return true;
            }
        } 
        public virtual bool IsBackVisible
        {
            get
            {
                return true;
            }
        }
        public virtual bool IsNextEnabled
        {
            get
            {
                return true;
            }
        }
        public virtual bool IsCancelEnabled
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// When true, an allowed Next in the abstract Wiz shuts the application down instead of
        /// advancing.
        /// </summary>
        public virtual bool IsNextPageExit
        {
            get
            {
                return false;
            }
        }
        public virtual bool IsNextPageOk
        {
            get
            {
                return true;
            }
        }
        public virtual bool IsPrevPageOk
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Empty hook that the abstract Wiz calls from Exit before shutting down.
        /// </summary>
        public virtual void Exit()
        {

        }

        public enum SdScrollBarVisibility
        {
            Disabled,
            Auto,
            Hidden,
            Visible        
        }

        public virtual SdScrollBarVisibility HorizontalScrollBar { get { return SdScrollBarVisibility.Auto; } }

        protected WizPageViewModel()
            : base()
        {
        }

        bool _IsCurrentPage;
        bool _IsPageDone;

        public bool IsCurrentPage
        {
            get
            {
                return _IsCurrentPage;
            }
            set
            {
                _IsCurrentPage = value;
                OnPropertyChanged("IsCurrentPage");
            }
        }

        public bool IsPageDone
        {
            get
            {
                return _IsPageDone;
            }
            set
            {
                _IsPageDone = value;
                OnPropertyChanged("IsPageDone");
            }
        }

        /// <summary>
        /// Callers can set these fonts, but only StatusFont reads them, and it returns null for a
        /// font never set.
        /// </summary>
        public Font StatusFontNormal { private get; set; }
        public Font StatusFontBold { private get; set; }
        public Font StatusFont
        {
           get
            {
                return IsCurrentPage ? StatusFontBold : StatusFontNormal;
            }
        }

        /// <summary>
        /// Leaving forward marks the page done and leaving backward marks it not done; either way
        /// it stops being current.
        /// </summary>
        public virtual void MovingFromPage(Moving moving)
        {
            IsPageDone = moving == Moving.ToNextPage;

            IsCurrentPage = false;
        }
    }
}
