using System.Collections.ObjectModel;
using System.ComponentModel;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Diag.Products
{
    [Localize]
    public class PELVEZODebugLoggingVM : UserControlViewModel<PELVEZODebugLogging>
    {
        #region Members
        /// <summary>Pelvezo debug data</summary>
        private MSMSEDebugModel _PELVEZODebugModel;
        #endregion

        #region Properties

        /// <summary>Localized Value for DebugLoggingStr</summary>
        public LtString DebugLoggingStr { get; set; }

        /// <summary>Localized Value for DebugOnStr</summary>
        public LtString DebugOnStr { get; set; }

        /// <summary>Localized Value for DebugOnTip</summary>
        public LtString DebugOnTip { get; set; }

        /// <summary> Gets or sets a value indicating whether IsDebug.</summary>
        public bool IsDebug
        {
            // Reads and writes go to the logging model, so the view model holds no copy of the
            // flag.
            get { return _PELVEZODebugModel.MSMSEDebugLoggingModel.DebugLogOn; }
            set { _PELVEZODebugModel.MSMSEDebugLoggingModel.DebugLogOn = value; OnPropertyChanged("IsDebug"); }
        }

        /// <summary>Gets the DisplayOptionsList.</summary>
        [Localize]
        public ObservableCollection<DebugOption> DisplayOptionsList { get; private set; }
        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the PELVEZODebugLoggingVM class.</summary>
        /// <param name="pelvezoDebugLogging">PELVEZO debug logging control</param>
        public PELVEZODebugLoggingVM(PELVEZODebugLogging pelvezoDebugLogging)
            : base(pelvezoDebugLogging)
        {
            DebugLoggingStr     = "DebugLoggingStr_LT";
            DebugOnStr          = "EnableDebugLoggingStr_LT";
            DebugOnTip          = "";

            // Source must be set before construction; the property getters and the list below read
            // this model.
            _PELVEZODebugModel = pelvezoDebugLogging.Source;

            // IsDebug reads straight through to the model, so raising the change pushes the
            // current value to the view.
            OnPropertyChanged("IsDebug");

            //update the binding for the DisplayOptionsList.
            DisplayOptionsList = new ObservableCollection<DebugOption>(_PELVEZODebugModel.MSMSEDebugLoggingModel.VisibleControls);
            OnPropertyChanged("DisplayOptionsList");

            UpdateIsoText();

             //add listener to update the bindings if something else changes the property
            _PELVEZODebugModel.MSMSEDebugLoggingModel.RegValue_DebugLogOn.PropertyChanged += new PropertyChangedEventHandler(RegValue_DebugLogOn_PropertyChanged);
        }

        private void RegValue_DebugLogOn_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Value matter; other property notifications from the registry value
            // are ignored.
            if (e.PropertyName == "Value")
            {
                OnPropertyChanged("IsDebug");
            }
        }

        #endregion
    }
}
