using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Os;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Ui.Net3.ScanPages;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// View model for the console's advanced debug-logging options: the console's own debug model
    /// (EPConsoleDebugModel, its log level); it owns its own copy and hands out clones.
    /// </summary>
    [Localize]
    public class EPConsoleAdvDebugOptsVM : UserControlViewModel<EPConsoleAdvDebugOpts>, IAdvancedDebugOptionsUi
    {
        private EPConsoleDebugModel _DebugModel;

        public EPConsoleAdvDebugOptsVM() 
        {
            // The new model starts from the default debug set, with everything else disabled
            // first.
            var m = new EPConsoleDebugModel();
            m.DisableDebug();
            m.EnableDefaultDebug();
            DebugModel = m;
        }
        #region IAdvancedDebugOptionsUi Members

        public string Key
        {
            get { return "EPConsoleAdvDebugOpts"; }
        }

        public string TitleLTID
        {
            get { return "EPConsole_LT"; }
        }

        public bool IsForProduct(string prod)
        {
            return prod == "EPConsole";
        }
        #endregion

        public EPConsoleDebugModel DebugModel
        {
            get { return _DebugModel; }
            private set
            {
                _DebugModel = value;
                OnPropertyChanged("DebugModel");
            }
        }

        [DependsOn("DebugModel")]
        public bool CMEnable
        {
            // Reads as false unless the display value is a non-zero UInt32.
            get { return ToBool(LogLevel); }
            set
            {
                // Ticked: the level the model's debug logging sets (a UInt32, as ToBool reads it);
                // unticked: its disabled value.
                if (value) LogLevel.SetDefaultEnabledValue(); else LogLevel.SetDisabledValue();
                OnPropertyChanged("CMEnable");
            } 
        }

        private DebugRegValue LogLevel
        {
            get { return (DebugRegValue)DebugModel.LogLevel.Controls[0]; }
        }

        /// <summary>
        /// Any type other than UInt32, including null, gives false.
        /// </summary>
        private bool ToBool(DebugRegValue v)
        {
            var i = v.DisplayValue;
            if (i is UInt32)
            {
                return (UInt32)i == 0 ? false : true;
            }
            return false;
        }

        public void LoadFrom(DebugModel model)
        {
            // The model is cloned so edits here leave the caller's model unchanged; a model that
            // is not the console's is ignored and the current one is kept.
            var m = model.Clone() as EPConsoleDebugModel;
            if (m != null)
            {
                DebugModel = m;
            }
        }

        public DebugModel DebugSettings
        {
            get 
            {
                if (_DebugModel == null) return null;
                // Each read returns a fresh clone, so callers cannot change this view model's
                // state.
                return _DebugModel.Clone();
            }
        }
    }
}
