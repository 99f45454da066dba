using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui {
    /// <summary>
    /// A registry debug value chosen from a list; by default the index is the DWORD value.
    /// </summary>
    public class RegValueComboBox : DebugRegValue {
        public override string DisplayType { get { return "ComboBox"; } }

        public List<LtString> DisplayValues { get; private set; }

        public RegValueComboBox (string title, string keyName, string valueName, Framework.Win.RegValueKind valueKind, SystemView systemView, object initial_disabled_value, List<LtString> displayValues)
            : base (title, keyName, valueName, valueKind, systemView, initial_disabled_value) { DisplayValues = displayValues; }
        public override DebugOption Clone () { return new RegValueComboBox (this); }
        public RegValueComboBox (RegValueComboBox that) : base (that) { DisplayValues = that.DisplayValues; }

        public virtual int SelectedIndex {
            get { return (int)DisplayDwordValue; }
            set { Value = (uint)value; }
        }

        protected override void OnValueChanged () {
            base.OnValueChanged ();
            OnPropertyChanged ("SelectedIndex");
        }
    }
}
