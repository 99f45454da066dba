using System.Collections.ObjectModel;
using Alvovio.Diag.Ui;
using System.Diagnostics.CodeAnalysis;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Products
{
    [Localize]
    class PerfMonModel : NotifyPropertyChanged
    {

        /// <summary>Gets the ValueList.</summary>
        [Localize]
        public ObservableCollection<LtString> ValueList { get; private set; }
        public LtString ToolTip { get; set; }
        private CounterCollectionComboBox _PELVEZOPerfMonModel;

        /// <summary>
        /// Assigning the combo box model rebuilds ValueList from its display values, so the list
        /// always matches the current source.
        /// </summary>
        internal CounterCollectionComboBox PELVEZOPerfMonModel
        {
            get { return _PELVEZOPerfMonModel; }
            set
            {
                _PELVEZOPerfMonModel = value;
                ValueList = new ObservableCollection<LtString>(_PELVEZOPerfMonModel.DisplayValues);
                OnPropertyChanged("ValueList");
                OnPropertyChanged("PELVEZOPerfMonModel");
            }
        }

        /// <summary> Gets or sets the ValueListIndex.</summary>
        public int ValueListIndex
        {
            // The index is forwarded to the combo box model; reading it before PELVEZOPerfMonModel
            // is set throws.
            get { return PELVEZOPerfMonModel.SelectedIndex; }
            set { PELVEZOPerfMonModel.SelectedIndex = value; }
        }

        /// <summary>Initializes a new instance of the PerfMonModel class.</summary>
        public PerfMonModel()
        {
            // Tooltip holds a localisation key that is turned into text when it is translated.
            ToolTip  = "MSMSEDebugCounterCollectionComboBox_LT";
        }
    }
}
