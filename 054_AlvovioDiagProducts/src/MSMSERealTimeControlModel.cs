/*
 * A checkbox model for the real-time protection debug setting, stored as the string value
 * "Parameters" under the VirusScan service key. Ticking the box means the string starts with the
 * prefix "debuglevel 1 ". A hidden DWORD companion, "ReloadNow" under the same key, is read,
 * committed, cloned, saved and loaded alongside the main value. ReadFromSystem works out the
 * checked and unchecked strings from whatever is currently stored. The status properties require
 * both values to agree. Turning the option on or off stops the same two services.
 */
using System;
using SV = Alvovio.Diag.Framework.SystemView;
using sc = Alvovio.Diag.Os.ScStopService;
using Alvovio.Help;
using Alvovio.Diag.Os;
using System.Collections.Generic;

using MV = Alvovio.Diag.Framework.Win.RegValueKind;
using ExpandBy = Alvovio.Diag.Framework.ExpandBy;
using Alvovio.Diag.Framework;

// MSMSE Real Time Protection config model implementation

namespace Alvovio.Diag.Products
{
    public class MSMSERealTimeControlModel : Ui.RegValueCheckBox
    {
        internal const string _VirusScanKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\MSExchangeIS\VirusScan";
        /// <summary>
        /// Hidden companion value: a missing value reads as 0, and its debug-enabled default is 1.
        /// </summary>
        private DebugRegValue _MSMSEReloadNow = new DebugRegValue(""
			, _VirusScanKey
			, "ReloadNow"
			, MV.KIND_DWORD
			, SV.NORMAL_VIEW, 0
			)
		        { InterpretIfMissingValue = 0, DefaultDebugEnabledValue = 1, Visible = false };

        /// <summary>
        /// Includes the trailing space, so the prefix is separated from any existing parameters.
        /// </summary>
        private const string _Prefix = "debuglevel 1 ";
        public MSMSERealTimeControlModel()
            : base("MSMSE_DL_Real_Time_LT"
            , _VirusScanKey
            , "Parameters"
            , MV.KIND_SZ
            , SV.EXTENDED_VIEW
            , ""
            )
        {
            InterpretIfMissingValue = "";
            DefaultDebugEnabledValue = _Prefix;
        }
        public MSMSERealTimeControlModel(MSMSERealTimeControlModel that)
            : base(that)
        {
            // Clones the companion so a copied model does not share it with the original.
            _MSMSEReloadNow = that._MSMSEReloadNow.Clone() as DebugRegValue;
        }
        #region Common DebugOption and Dependent methods and properties
        public override DebugOption Clone() { return new MSMSERealTimeControlModel(this); }

        public override void ReadFromSystem()
        {
            base.ReadFromSystem();
            _MSMSEReloadNow.ReadFromSystem();

            // A null display value is treated as "", which gives a checked value of just the
            // prefix.
            string cv = DisplayStringValue??"";
            string ucv = cv;
            // Strips the prefix repeatedly, so "debuglevel 1 debuglevel 1 -x" gives "-x". The loop
            // ends because each pass removes a non-empty prefix.
            for (; ucv.StartsWith(_Prefix); ucv = ucv.Substring(_Prefix.Length)) ;

            // For stored "debuglevel 1 -x", checked stays "debuglevel 1 -x" and unchecked is "-x".
            // For stored "-x", checked becomes "debuglevel 1 -x" and unchecked is the current
            // Value.
            if (cv.StartsWith(_Prefix))
            {
                CheckedValue = cv;
                UncheckedValue = ucv;
            }
            else
            {
                CheckedValue = _Prefix + cv;
                UncheckedValue = Value;
            }
            // Enabling the default keeps any other parameters already stored rather than replacing
            // them with the bare prefix.
            DefaultDebugEnabledValue = CheckedValue;
        }

        public override void SetDefaultEnabledValue()
        {
            base.SetDefaultEnabledValue();
            _MSMSEReloadNow.SetDefaultEnabledValue();
        }
        public override void PreCommit()
        {
			// When the box is unchecked, ReloadNow is set to NoChange; when checked, it keeps its
			// current value.
			if (!IsChecked)
                _MSMSEReloadNow.Value = NoChange;
        }

        public override void Commit()
        {
            base.Commit();
            _MSMSEReloadNow.Commit();
        }

        public override bool IsAtLeastDefaultEnabled
        {
            get
            {
                // True only when both the main value and ReloadNow meet the condition; the two
                // overrides below combine them the same way.
                return base.IsAtLeastDefaultEnabled
                    && _MSMSEReloadNow.IsAtLeastDefaultEnabled;
            }
        }
        public override bool IsDefaultEnabled
        {
            get
            {
                return base.IsDefaultEnabled
                    && _MSMSEReloadNow.IsDefaultEnabled;
            }
        }
        public override bool IsDebugDisabled
        {
            get
            {
                return base.IsDebugDisabled
                    && _MSMSEReloadNow.IsDebugDisabled;
            }
        }

        public void SaveValues(Dictionary<string, object> value_list)
        {
            // These keys must match the ones LoadValues reads.
            value_list["MSMSERTP.Enabled"] = Value;
            value_list["MSMSERTRN.Enabled"] = _MSMSEReloadNow.Value;
        }
        public void LoadValues(Dictionary<string, object> value_list)
        {
            LoadValue(value_list, "MSMSERTP.Enabled");
            _MSMSEReloadNow.LoadValue(value_list, "MSMSERTRN.Enabled");
        }
        public override ICollection<IDebugActionItem> DebugActionsOn
        {
            // Builds a new list on every get.
            get { return new List<IDebugActionItem>() 
            { new DebugStopService("Alvovio Mail Security for Microsoft Exchange"
                , DebugActionRebootType.REBOOT_DISABLED)
            , new DebugStopService("Alvovio Mail Security Utility Service"
                , DebugActionRebootType.REBOOT_DISABLED)
            };}
        }

        public override ICollection<IDebugActionItem> DebugActionsOff
        { get { return DebugActionsOn; }}

        #endregion
    }
}
