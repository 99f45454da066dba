/*
 * Code-behind for a view and its view model that edit an EpDebugModel2 debug configuration through
 * localized presets. The view's click handler reads the clicked control's Tag as a Preset and
 * hands it to the view model in its DataContext. OnPresetClicked loads the preset's values into
 * the current model, then runs the preset's optional Action to set the WPP auto-log mode. It then
 * raises change notices so bindings reread the model. The EpDebugModel setter copies the model's
 * first SNAC control into SnacModel, so SnacModel must exist before EpDebugModel is first
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for AdvDebug.xaml
    /// </summary>
    public partial class AdvDebug
    {
        public AdvDebug()
        {
            InitializeComponent();
        }

        private void Preset_Click(object sender, RoutedEventArgs e)
        {
            // Requires DataContext to be an AdvDebugViewModel and the sender to be a Control. A
            // Tag that is not a Preset arrives as null, which OnPresetClicked ignores.
            var vm = DataContext as AdvDebugViewModel;
            vm.OnPresetClicked((sender as Control).Tag as AdvDebugViewModel.Preset);
        }
    }

    [Localize]
    [OverridesUsingReflection]
    internal class AdvDebugViewModel : UserControlViewModel<AdvDebug>, IDebugUi
    {
        [Localize]
        public class Preset
        {
            /// <summary>
            /// Holds the localization id passed to the constructor, turned into an LtString by
            /// assignment from string.
            /// </summary>
            public LtString Title { get; set; } // ltid
            public List<DebugValue> Values { get; set; }
            /// <summary>
            /// Optional step run after Values are loaded. A null Action is skipped.
            /// </summary>
            public Action<DebugModel> Action { get; set; }
            public Preset(string title_ltid, List<DebugValue> values)
            {
                Title = title_ltid;
                Values = values;
            }
        }
        public LtString ClientManagementStr { get; set; }
        public LtString WppLoggingStr { get; set; }
        public LtString GeneralStr { get; set; }
        public LtString ConfigurationPresetsStr { get; set; }
        [Localize]
        public ObservableCollection<Preset> Presets { get; set; }
        [Localize]
        public SnacModel SnacModel { get; set; }

        /// <summary>
        /// Routes through EpDebugModel, so the SNAC update and notices also run for this interface
        /// property. The as cast keeps only EpDebugModel2 instances.
        /// </summary>
        public DebugModel DebugConfig
        {
            get { return this.EpDebugModel; }
            set { this.EpDebugModel = value as EpDebugModel2; }
        }

        EpDebugModel2 _EpDebugModel;
        [Localize]
        public EpDebugModel2 EpDebugModel
        {
            get { return _EpDebugModel; }

            set
            {
                _EpDebugModel = value;
                // Requires the model's EpSnacModel to have at least one control. A first control
                // that is not a RegValueComboBox is stored as null.
                this.SnacModel.EpSnacModel = _EpDebugModel.EpSnacModel.Controls[0] as RegValueComboBox;
                OnPropertyChanged("EpDebugModel");
                OnPropertyChanged("SnacModel");
            }
        }


        public AdvDebugViewModel() 
        {
            ClientManagementStr = "ClientManagement_LT";
            WppLoggingStr = "WppLogging_LT";
            GeneralStr = "GeneralSettings_LT";
            ConfigurationPresetsStr = "EPClientConfigurationPresets_LT";
            // Created before EpDebugModel is assigned, because that setter writes into SnacModel.
            SnacModel = new SnacModel();
            EpDebugModel = new EpDebugModel2();
            Presets = new ObservableCollection<Preset>
            {
                new Preset("Standard_LT", EpDebugModel2.StandardPreset) {
                    // Each Action casts back to EpDebugModel2 and sets the WPP auto-log type:
                    // Normal for the first two presets and OnReboot for the WPP-reboot preset.
                    Action=(p) => { var e=p as EpDebugModel2; if (e!=null) e.EpWPPModel.Action = AutologOptionModel.AutoLogType.Normal; },
                },
                new Preset("EPClient_ConfigurationPreset_WPPOnly_LT", EpDebugModel2.WppPreset) {
                    Action=(p) => { var e=p as EpDebugModel2; if (e!=null) e.EpWPPModel.Action = AutologOptionModel.AutoLogType.Normal; },
                },
                new Preset("EPClient_ConfigurationPreset_WPPRebootOnly_LT", EpDebugModel2.WppRebootPreset) {
                    Action=(p) => { var e=p as EpDebugModel2; if (e!=null) e.EpWPPModel.Action = AutologOptionModel.AutoLogType.OnReboot; },
                },
            };
            UpdateIsoText();
        }

        public void OnPresetClicked(Preset preset)
        {
            if (preset != null)
            {
                // Values load first and the Action runs afterwards, so the Action's WPP setting is
                // the last write.
                EpDebugModel.LoadValues(preset.Values);
                if (preset.Action != null)
                {
                    preset.Action(EpDebugModel);
                }
                // The model instance is edited in place rather than replaced, so both notices are
                // raised by hand to make bindings reread it.
                OnPropertyChanged("EpDebugModel");
                OnPropertyChanged("SnacModel");
            }
        }

    }
}
