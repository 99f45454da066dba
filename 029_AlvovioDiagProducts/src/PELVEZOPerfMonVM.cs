/*
 * Builds the view model for the performance-monitor control: it takes the control's debug model,
 * hands that model's counter combo box to a PerfMonModel, and exposes the combo box's display
 * values and selected index for binding, with the index read and written through PerfMonModel.
 */
using System.Collections.ObjectModel;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Diag.Products
{
    [Localize]
    public class PELVEZOPerfMonVM : UserControlViewModel<PELVEZOPerfMonControl>
    {

        #region Properties

        /// <summary>Localized Value for DebugTitleStr</summary>
        public LtString DebugTitleStr { get; set; }

        /// <summary>Perf model data</summary>
        internal PerfMonModel PerfMonModel { get; set; }

        private MSMSEDebugModel _DebugModel;

        [Localize]
        public MSMSEDebugModel DebugModel
        {
            get { return _DebugModel; }
            set
            {
                _DebugModel = value;
                // Hands the combo box to PerfMonModel, which also rebuilds its ValueList from it;
                // PerfMonModel must already exist and value must not be null, or this line throws.
                PerfMonModel.PELVEZOPerfMonModel = _DebugModel.MSMSEPerfmonModel.CounterCollectionComboBox;          
                OnPropertyChanged("DisplayOptionsList");
            }
        }

        /// <summary>Gets the DisplayOptionsList.</summary>
        [Localize]
        public ObservableCollection<LtString> DisplayOptionsList { get; private set; }

        /// <summary>Gets or sets the ValueIndex.</summary>
        public int ValueIndex
        {
            get { return PerfMonModel.ValueListIndex; }
            set { PerfMonModel.ValueListIndex = value; OnPropertyChanged("ValueIndex"); }
        }

        #endregion
        /// <summary>Initializes a new instance of the PELVEZOPerfMonVM class.</summary>
        public PELVEZOPerfMonVM(PELVEZOPerfMonControl smsmsmePerfMon)
            : base(smsmsmePerfMon)
        {
            DebugTitleStr           = "DebugPerfMonTitleStr_LT";

            // Must run before DebugModel is assigned, because the DebugModel setter writes into
            // PerfMonModel.
            PerfMonModel = new PerfMonModel();
            DebugModel = smsmsmePerfMon.Source;
            DisplayOptionsList = new ObservableCollection<LtString>(PerfMonModel.PELVEZOPerfMonModel.DisplayValues);
            // Reads the combo box's current index and writes it back to the same combo box through
            // PerfMonModel, which also raises the ValueIndex change notification.
            ValueIndex = PerfMonModel.PELVEZOPerfMonModel.SelectedIndex;

            OnPropertyChanged("DisplayOptionsList");
            OnPropertyChanged("ValueIndex");
            UpdateIsoText();
        }
    }
}
