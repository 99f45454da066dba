/*
 * View model for an advanced debug options panel that answers to key "EPAdvDebugOpts" and product
 * "EPClient", holding an EpDebugModel2 that the view binds to. The constructor starts from a model
 * with debug disabled and then default debug enabled. SetPresetCmd loads a preset's values and WPP
 * auto-log type into the current model, then wraps it in a new EpDebugModel2 so the DebugModel
 * notice fires. LoadFrom stores, and DebugSettings returns, the result of Clone() rather than the
 * caller's or the panel's own instance. Two value converters turn a bound value's string form,
 * compared with the converter parameter, into Visible or Collapsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using System.Windows.Input;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for AdvDebugOpts.xaml
    /// </summary>
    public partial class AdvDebugOpts
    {
        public AdvDebugOpts()
        {
            InitializeComponent();
        }
    }
    [OverridesUsingReflection]
    [Localize]
    public class AdvDebugOptsVM : UserControlViewModel<AdvDebugOpts>, IAdvancedDebugOptionsUi, System.ComponentModel.INotifyPropertyChanged
    {
        // PRESETS
        //
        // Allow more presets here; label them as _LT strings and clone them for the right settings
        List<AdvDebugOptsPreset> _Presets = new List<AdvDebugOptsPreset>
        {
            new AdvDebugOptsPreset { 
                // Labels are localization ids. Each preset pairs a value list with the WPP
                // auto-log type that SetPresetCmd applies after loading that list.
                Label="Standard_LT",
                Preset=EpDebugModel2.StandardPreset,
                WPPAction=AutologOptionModel.AutoLogType.Normal,
            },
            new AdvDebugOptsPreset { 
                Label="EPClient_ConfigurationPreset_WPPRebootOnly_LT",
                Preset=EpDebugModel2.WppRebootPreset,
                WPPAction=AutologOptionModel.AutoLogType.OnReboot,
            },
            new AdvDebugOptsPreset { 
                Label="EPClient_ConfigurationPreset_Sylink_LT",
                Preset=EpDebugModel2.SylinkPreset,
                WPPAction=AutologOptionModel.AutoLogType.Off,
            },
        };

        public AdvDebugOptsVM()
        {
            var model = new EpDebugModel2();
            // DisableDebug runs before EnableDefaultDebug so the panel starts from the default
            // settings alone. Assigning the model through DebugModel raises its notice.
            model.DisableDebug();
            model.EnableDefaultDebug();
            DebugModel = model;
        }
        public string Key { get { return "EPAdvDebugOpts"; } }
        public string TitleLTID { get { return "EPClient_LT"; } }

        /// <summary>
        /// Exact, case-sensitive comparison: "epclient" or null gives false.
        /// </summary>
        public bool IsForProduct(string prod)
        {
            return (prod == "EPClient");
        }

        EpDebugModel2 _DebugModel;
        public EpDebugModel2 DebugModel
        {
            get { return _DebugModel; }
            // The setter is private, and every replacement raises the DebugModel notice.
            private set { _DebugModel = value; OnPropertyChanged("DebugModel"); }
        }

        [DependsOn("DebugModel")]
        public bool CMEnable
        {
            // The getter goes through ToBool. The setter writes 1 for true and 0 for false to the
            // DebugLogOn value's DisplayValue.
            get { return ToBool(DebugModel.EpSMCModel.RegValue_DebugLogOn); }
            set { DebugModel.EpSMCModel.RegValue_DebugLogOn.DisplayValue = value ? 1 : 0; OnPropertyChanged("CMEnable"); }
        }
        /// <summary>
        /// Returns true only when DisplayValue is a boxed uint other than zero: 5u gives true and
        /// 0u gives false. Null, int or any other type gives false.
        /// </summary>
        private bool ToBool(DebugRegValue v) {
            var val = v.DisplayValue;
            if (val is uint)
            {
                return ((uint)val) != 0;
            }
            return false;
        }

        public List<AdvDebugOptsPreset> Presets { get { return _Presets; } }

        /// <summary>
        /// True when the current WPP model is a SepAutoLoggingModel. Gives false when there is no
        /// model.
        /// </summary>
        public bool IsSEPAutologgingMode
        {
            get {
                var model = DebugModel;
                if (model != null) { return model.EpWPPModel is SepAutoLoggingModel; }
                return false;
            }
        }
        public ICommand SetPresetCmd
        {
            get
            {
                // A new RelayCommand is built on each get. A parameter that is not an
                // AdvDebugOptsPreset is ignored.
                return new RelayCommand(new Action<object>(o =>
                {
                    var p = o as AdvDebugOptsPreset;
                    if (p != null)
                    {
                        var model = DebugModel;
                        model.LoadValues(p.Preset);
                        model.EpWPPModel.Action = p.WPPAction;
                        // Replacing the instance with a new EpDebugModel2 built from the edited
                        // model raises the DebugModel notice, which the in-place edits above do
                        // not.
                        DebugModel = new EpDebugModel2(model);
                    }
                }));
            }
        }

        // IAdvancedDebugOptionsUi
        //
        // For general UI purposes
        //
        public void LoadFrom(DebugModel model) 
        {
            // If Clone does not yield an EpDebugModel2, the cast gives null and the current model
            // is kept.
            var newmodel = model.Clone() as EpDebugModel2;
            if (newmodel != null)
            {
                DebugModel = newmodel;
            }
        }
        public DebugModel DebugSettings
        {
            get { 
                // Reads the field directly. With no model the result is null, otherwise a clone.
                var model = _DebugModel;
                if (model != null) {
                    return model.Clone();
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Plain data for one preset entry, consumed by SetPresetCmd.
    /// </summary>
    public class AdvDebugOptsPreset
    {
        public string Label { get; set; } // ltid
        public List<DebugValue> Preset { get; set; }
        public AutologOptionModel.AutoLogType WPPAction { get; set; }
    }

    /// <summary>
    /// Returns Visible when value.ToString() equals the parameter and Collapsed otherwise. A null
    /// value or parameter gives Visible. The comparison is string Equals against an object, so a
    /// parameter of "Normal" matches an enum value Normal, but a non-string parameter never
    /// matches. ConvertBack throws, so bindings must be one-way.
    /// </summary>
    public class EqualityVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null) { return System.Windows.Visibility.Visible; }

            return (value.ToString().Equals(parameter)) ?
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Inverse of EqualityVisibilityConverter: a match gives Collapsed. A null value or parameter
    /// still gives Visible.
    /// </summary>
    public class InequalityVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null) { return System.Windows.Visibility.Visible; }

            return (value.ToString().Equals(parameter)) ?
                System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
