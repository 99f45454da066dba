/*
 * Shows a registry debug value as text in a text box, converting between the typed Value and the
 * unsigned-integer string the user types.
 */
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui {
    public class RegValueTextBox : DebugRegValue {
        public override string DisplayType { get { return "TextBox"; } }


        public RegValueTextBox (string title, string keyName, string valueName, Framework.Win.RegValueKind valueKind, SystemView systemView, object initial_disabled_value)
            : base (title, keyName, valueName, valueKind, systemView, initial_disabled_value) { }
        public override DebugOption Clone () { return new RegValueTextBox (this); }
        public RegValueTextBox (RegValueTextBox that) : base (that) { }

        public string DisplayUnsignedValue {
            get {
                // converts from value user string type to display user (LastScan too) and DebugDisplay string
                return (DisplayValue ?? "").ToString ();
            }
            set {
                // converts from display user (LastScan too) string to value user string type
                if (string.IsNullOrEmpty (value)) {
                    // Clearing the box clears the value.
                    Value = null;
                } else {
                    uint uvalue;
                    // Text that is not a valid uint, such as "-1" or "abc", leaves Value
                    // unchanged; the change notice below still fires, so the binding reads the old
                    // value back.
                    if (uint.TryParse (value, out uvalue)) {
                        Value = uvalue;
                    }
                }

                OnPropertyChanged ("DisplayUnsignedValue");
            }
        }

        protected override void OnValueChanged () {
            base.OnValueChanged ();
            // Value changes made elsewhere also refresh the text box binding.
            OnPropertyChanged ("DisplayUnsignedValue");
        }
    }
}
