using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for PELVEZO_DebugDlg.xaml
    /// </summary>

    public partial class PELVEZO_DebugDlg : System.Windows.Controls.UserControl
    {
        public PELVEZO_DebugDlg()
        {
            InitializeComponent();
        }
    }

    [Localize]
    internal class PELVEZO_DebugViewModel : UserControlViewModel<PELVEZO_DebugDlg>, IDebugUi
    {
        #region Members
        /// <summary>PELVEZO debug data</summary>
        private MSMSEDebugModel _PELVEZODebugModel;
        #endregion

        #region Properties

        /// <summary>
        /// Interface view of the model; a value that is not an MSMSEDebugModel is stored as null.
        /// </summary>
        public DebugModel DebugConfig
        {
            get { return PELVEZODebugModel; }
            set { PELVEZODebugModel = value as MSMSEDebugModel; }
        }

        /// <summary>Gets or sets the PELVEZODebugModel.</summary>
        /// <value>The PELVEZODebugModel</value>
        [Localize]
        public MSMSEDebugModel PELVEZODebugModel
        {
            get { return _PELVEZODebugModel; }
            set
            {
                _PELVEZODebugModel = value;
                OnPropertyChanged("PELVEZODebugModel");
                // PerfMonModel is raised as well so bindings that go through it refresh when the
                // whole model is replaced.
                OnPropertyChanged("PerfMonModel");
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PELVEZO_DebugViewModel class.
        /// </summary>
        public PELVEZO_DebugViewModel()
        {
            // The parameterless path lets the host create the view model from its type alone, and
            // it still starts with a fresh model.
            PELVEZODebugModel = new MSMSEDebugModel();
            UpdateIsoText();
        }

        /// <summary>
        /// Initializes a new instance of the PELVEZO_DebugViewModel class for the given dialog.
        /// </summary>
        /// <param name="PELVEZO_dbgDlg">PELVEZO debug dialog</param>
        internal PELVEZO_DebugViewModel(PELVEZO_DebugDlg PELVEZO_dbgDlg)
            :base(PELVEZO_dbgDlg)
        {
            // Each dialog gets its own new model and does not share state with other instances.
            PELVEZODebugModel = new MSMSEDebugModel();
            UpdateIsoText();
        }

        #endregion
    }
}
