using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui {
    /// <summary>
    /// A debug option chosen from a list that is not a single registry value; the subclass maps
    /// SelectedIndex to its Value and calls Value_Changed (new value, old value) before a change.
    /// </summary>
    public abstract class DebugOptionComboBox : DebugOption {
        public override string DisplayType { get { return "ComboBox"; } }

        public string ToolTip { get; set; }
        public List<LtString> DisplayValues { get; set; }
        public Action<object, object> Value_Changed;

        public abstract int SelectedIndex { get; set; }
    }
}
