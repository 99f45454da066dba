/*
 * Hosts the debug options control and its view model, which holds a BEDebugModel2. The view model
 * exposes that model as DebugConfig for IDebugUi, and through LoadFrom and DebugSettings for the
 * advanced options interface. When the control loads, the model's options are copied into
 * DisplayList for binding.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
    public partial class BE_DebugDlg : UserControl
    {
        public BE_DebugDlg()
        {
            InitializeComponent();
        }
    }

    [Localize]
    public class BE_DebugViewModel : UserControlViewModel<BE_DebugDlg>, IDebugUi, IAdvancedDebugOptionsUi
    {
        public DebugModel DebugConfig
        {
            get
            {
                return BEDebugModel as DebugModel;
            }

            set
            {
                // The as cast turns any DebugModel that is not a BEDebugModel2 into null.
                BEDebugModel = value as BEDebugModel2;
            }
        }

        public BEDebugModel2 BEDebugModel { get; set; }

        public BE_DebugViewModel()
        {
            BEDebugModel = new BEDebugModel2();
            Loaded += BE_DebugViewModel_Loaded;
        }
        [Localize]
        public ObservableCollection<Help.DebugOption> DisplayList { get; set; }
        private void BE_DebugViewModel_Loaded(object sender, object eventArgs)
        {
            DisplayList = new ObservableCollection<Alvovio.Help.DebugOption>(new List<Help.DebugOption>(BEDebugModel.AllOptions));
            UpdateIsoText();
            // DisplayList is an auto-property that raises nothing itself, so this notification is
            // what makes the bound view pick up the new collection.
            OnPropertyChanged("DisplayList");
        }

        public override string ToString()
        {
            return this.BEDebugModel.ToString();
        }

        #region IAdvancedDebugOptionsUi Members (the media server's advanced debug options, BE_MEDIA_SERVER.CreateAdvancedDebugOptionsUi)

        public void LoadFrom(DebugModel model)
        {
            // Stores the result of model.Clone(), not model itself; a null model sets BEDebugModel
            // to null.
            DebugConfig = model == null ? null : model.Clone();
        }

        public bool IsForProduct(string prod)
        {
            return prod == BE_MEDIA_SERVER.ProductShortName;
        }

        public DebugModel DebugSettings
        {
            get { return BEDebugModel == null ? null : BEDebugModel.Clone(); }
        }

        #endregion
    }
}
