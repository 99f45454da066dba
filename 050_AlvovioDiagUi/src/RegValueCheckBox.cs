using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui {
    /// <summary>
    /// A registry debug value switched on (CheckedValue) and off (UncheckedValue).
    /// </summary>
    public class RegValueCheckBox : DebugRegValue {
        public override string DisplayType { get { return "CheckBox"; } }

        public object CheckedValue { get; set; }
        public object UncheckedValue { get; set; }

        public RegValueCheckBox (string title, string keyName, string valueName, Framework.Win.RegValueKind valueKind, SystemView systemView, object initial_disabled_value = null)
            : base (title, keyName, valueName, valueKind, systemView, initial_disabled_value) { CheckedValue = 1u; UncheckedValue = 0u; }
        public override DebugOption Clone () { return new RegValueCheckBox (this); }
        public RegValueCheckBox (RegValueCheckBox that) : base (that) { CheckedValue = that.CheckedValue; UncheckedValue = that.UncheckedValue; }

        public bool IsChecked {
            get { return ValueEquals (DisplayValue, CheckedValue); }
            set { Value = value ? CheckedValue : UncheckedValue; }
        }

        protected override void OnValueChanged () {
            base.OnValueChanged ();
            OnPropertyChanged ("IsChecked");
        }
    }
}
