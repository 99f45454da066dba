using System;

namespace Alvovio.Diag.Ui {
    /// <summary>
    /// A product's simple debug switch on the scan page; UiViewModelType is the view model of its
    /// advanced debug settings.
    /// </summary>
    public abstract class DebugUiExt {
        public Type UiViewModelType { get; set; }

        public abstract bool IsAnyDebugEnabled { get; }
        public abstract bool IsAnyDebugEnabledWithReboot { get; }
        public abstract void EnableDebug ();
        public abstract void DisableDebug ();
        public abstract void DisableDebugOnly ();
        public abstract bool DisplayAdvanced ();

        /// <summary>The debug level the user picked for the product in the select-product grid.</summary>
        public SimpleDebug.StateType DebugState { get; set; }
    }
}
