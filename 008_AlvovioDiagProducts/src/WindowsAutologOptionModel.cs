/*
 * Keeps the Start value of one Autologger session key together with eight hidden values under that
 * same key, and drives them as one option. Each read, enable, disable and commit call runs on the
 * base Start option first, then on the eight fields in declaration order. The copy constructor
 * clones each field, so a copy holds its own field objects. SaveValues and LoadValues flatten all
 * nine values into a dictionary under fixed SEPWAL. keys.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Models the BrileRo-SEP autologger session key: the base option owns the "Start" value and
    /// eight hidden values hold the session settings, so every lifecycle step must visit all nine.
    /// </summary>
    public class WindowsAutologOptionModel : AutologOptionModel
    {
        /// <summary>
        /// The enable default is a new braced GUID made once per instance, so each freshly built
        /// model proposes its own session GUID. A missing value reads as an empty string.
        /// </summary>
        private DebugRegValue _Guid = new DebugRegValue(string.Empty, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\WMI\\Autologger\\BrileRo-SEP", "Guid", RegValueKind.REG_SZ, SystemView.Native) { InterpretIfMissingValue = "", DefaultDebugEnabledValue = "{" + Guid.NewGuid().ToString() + "}", Visible = false };
        /// <summary>
        /// _Status through _LogFileMode read as 0 when missing. Their enable defaults are fixed:
        /// Status 0, BufferSize 128, MaximumBuffers 30, MinimumBuffers 10, MaxFileSize 250,
        /// LogFileMode 2.
        /// </summary>
        private DebugRegValue _Status = new DebugRegValue(string.Empty, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\WMI\\Autologger\\BrileRo-SEP", "Status", RegValueKind.REG_DWORD, SystemView.Native) { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 0, Visible = false };
        private DebugRegValue _BufferSize = new DebugRegValue(string.Empty, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\WMI\\Autologger\\BrileRo-SEP", "BufferSize", RegValueKind.REG_DWORD, SystemView.Native) { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 128, Visible = false };
        private DebugRegValue _MaximumBuffers = new DebugRegValue(string.Empty, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\WMI\\Autologger\\BrileRo-SEP", "MaximumBuffers", RegValueKind.REG_DWORD, SystemView.Native) { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 30, Visible = false };
        private DebugRegValue _MinimumBuffers = new DebugRegValue(string.Empty, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\WMI\\Autologger\\BrileRo-SEP", "MinimumBuffers", RegValueKind.REG_DWORD, SystemView.Native) { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 10, Visible = false };
        /// <summary>
        /// Internal so other code in the assembly can read the path. The enable default is fixed
        /// when the instance is built: the TEMP folder, a symdiag_etl subfolder, then
        /// SEP_WAL_TraceSession_ plus the local time as yyyyMMdd_HHmmss plus .etl. Two models built
        /// in the same second therefore get the same name.
        /// </summary>
        internal DebugRegValue _FileName = new DebugRegValue(string.Empty, @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\Autologger\BrileRo-SEP", "FileName", RegValueKind.REG_SZ, SystemView.Native) { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = System.IO.Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "symdiag_etl") + "\\SEP_WAL_TraceSession_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".etl", Visible = false };
        private DebugRegValue _MaxFileSize = new DebugRegValue(string.Empty, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\WMI\\Autologger\\BrileRo-SEP", "MaxFileSize", RegValueKind.REG_DWORD, SystemView.Native) { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 250, Visible = false };
        private DebugRegValue _LogFileMode = new DebugRegValue(string.Empty, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\WMI\\Autologger\\BrileRo-SEP", "LogFileMode", RegValueKind.REG_DWORD, SystemView.Native) { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 2, Visible = false };

        /// <summary>
        /// The base arguments bind this option to the Start DWORD of the same session key the
        /// fields use.
        /// </summary>
        public WindowsAutologOptionModel()
            :
            base(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\WMI\Autologger\BrileRo-SEP", "Start", RegValueKind.REG_DWORD, SystemView.Native, 0)
        {
            InterpretIfMissingValue = 0;
            DefaultDebugEnabledValue = NoChange;
            Action = AutoLogType.WppOnly;
        }


        /// <summary>
        /// Field initializers run before this body and create a fresh GUID and file name. The
        /// clones then replace them, so a copy keeps the source's GUID and file name.
        /// </summary>
        public WindowsAutologOptionModel(WindowsAutologOptionModel that) : base(that)
        {
            _Guid = that._Guid.Clone() as DebugRegValue;
            _Status = that._Status.Clone() as DebugRegValue;
            _BufferSize = that._BufferSize.Clone() as DebugRegValue;
            _MaximumBuffers = that._MaximumBuffers.Clone() as DebugRegValue;
            _MinimumBuffers = that._MinimumBuffers.Clone() as DebugRegValue;
            _FileName = that._FileName.Clone() as DebugRegValue;
            _MaxFileSize = that._MaxFileSize.Clone() as DebugRegValue;
            _LogFileMode = that._LogFileMode.Clone() as DebugRegValue;
        }


        /// <summary>
        /// Goes through the copy constructor, so the eight fields are cloned as well.
        /// </summary>
        public override DebugOption Clone()
        {
            return new WindowsAutologOptionModel(this);
        }

        /// <summary>
        /// Any nonzero DisplayDwordValue of Start counts as enabled: 1 gives true, 0 gives false.
        /// </summary>
        protected override bool IsEnabledInRegistry
        {
            get
            {
                return DisplayDwordValue != 0;
            }
        }

        /// <summary>
        /// A new value field must be added here, in the other lifecycle methods, in the copy
        /// constructor, and in SaveValues and LoadValues.
        /// </summary>
        public override void ReadFromSystem()
        {
            base.ReadFromSystem();
            _Guid.ReadFromSystem();
            _Status.ReadFromSystem();
            _BufferSize.ReadFromSystem();
            _MaximumBuffers.ReadFromSystem();
            _MinimumBuffers.ReadFromSystem();
            _FileName.ReadFromSystem();
            _MaxFileSize.ReadFromSystem();
            _LogFileMode.ReadFromSystem();
        }

        /// <summary>
        /// The eight fields take the proposed GUID, file name and fixed sizes. Start works from its
        /// own default, set to NoChange in the constructor.
        /// </summary>
        public override void SetDefaultEnabledValue()
        {
            base.SetDefaultEnabledValue();
            _Guid.SetDefaultEnabledValue();
            _Status.SetDefaultEnabledValue();
            _BufferSize.SetDefaultEnabledValue();
            _MaximumBuffers.SetDefaultEnabledValue();
            _MinimumBuffers.SetDefaultEnabledValue();
            _FileName.SetDefaultEnabledValue();
            _MaxFileSize.SetDefaultEnabledValue();
            _LogFileMode.SetDefaultEnabledValue();
        }

        /// <summary>
        /// Each value goes to its disabled default. The field initializers set only the missing and
        /// enable defaults, not this one.
        /// </summary>
        public override void SetDisabledValue()
        {
            base.SetDisabledValue();
            _Guid.SetDisabledValue();
            _Status.SetDisabledValue();
            _BufferSize.SetDisabledValue();
            _MaximumBuffers.SetDisabledValue();
            _MinimumBuffers.SetDisabledValue();
            _FileName.SetDisabledValue();
            _MaxFileSize.SetDisabledValue();
            _LogFileMode.SetDisabledValue();
        }

        public override void Commit()
        {
            base.Commit();
            _Guid.Commit();
            _Status.Commit();
            _BufferSize.Commit();
            _MaximumBuffers.Commit();
            _MinimumBuffers.Commit();
            _FileName.Commit();
            _MaxFileSize.Commit();
            _LogFileMode.Commit();
        }

        #region "Save and Load Database Values"

        /// <summary>
        /// Keys are fixed rather than built from a GUID, so every instance writes the same entries
        /// and a later call overwrites an earlier one.
        /// </summary>
        public void SaveValues(Dictionary<string, object> value_list)
        {
            value_list["SEPWAL.Start"] = Value;
            value_list["SEPWAL.Guid"] = _Guid.Value;
            value_list["SEPWAL.Status"] = _Status.Value;
            value_list["SEPWAL.BufferSize"] = _BufferSize.Value;
            value_list["SEPWAL.MaximumBuffers"] = _MaximumBuffers.Value;
            value_list["SEPWAL.MinimumBuffers"] = _MinimumBuffers.Value;
            value_list["SEPWAL.FileName"] = _FileName.Value;
            value_list["SEPWAL.MaxFileSize"] = _MaxFileSize.Value;
            value_list["SEPWAL.LogFileMode"] = _LogFileMode.Value;
        }

        /// <summary>
        /// Each key must match the one SaveValues writes. Start loads through this option's own
        /// LoadValue.
        /// </summary>
        public void LoadValues(Dictionary<string, object> value_list)
        {
            LoadValue(value_list, "SEPWAL.Start");
            _Guid.LoadValue(value_list, "SEPWAL.Guid");
            _Status.LoadValue(value_list, "SEPWAL.Status");
            _BufferSize.LoadValue(value_list, "SEPWAL.BufferSize");
            _MaximumBuffers.LoadValue(value_list, "SEPWAL.MaximumBuffers");
            _MinimumBuffers.LoadValue(value_list, "SEPWAL.MinimumBuffers");
            _FileName.LoadValue(value_list, "SEPWAL.FileName");
            _MaxFileSize.LoadValue(value_list, "SEPWAL.MaxFileSize");
            _LogFileMode.LoadValue(value_list, "SEPWAL.LogFileMode");
        }

        #endregion



    }
}
