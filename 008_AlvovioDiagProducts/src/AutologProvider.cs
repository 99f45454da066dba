/*
 * Groups hidden registry DWORD values that switch on one trace provider under the WMI GlobalLogger
 * or Autologger keys, and copies them to and from a flat key/value dictionary. AutologProvider
 * builds the dictionary keys from the subclass's Subsystem and the provider GUID. Each subclass
 * builds its registry key from that GUID, fills Controls in a fixed order, and reads the controls
 * back by index. EnableTracing puts fixed enable, level and flag values into those controls. Clone
 * copies a provider through its copy constructor.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Base for provider groups. A subclass must supply Subsystem and fill Controls, because
	/// SaveValues and LoadValues walk Controls.
	/// </summary>
	public abstract class AutologProvider : DebugOptionGroup
	{
		public AutologProvider(AutologProvider that) : base(that)
		{
		}

        /// <summary>
        /// Passes an empty string to the base group and keeps the GUID as given. Subclasses add the
        /// braces when they build registry paths, so the GUID comes without them.
        /// </summary>
        public AutologProvider(string guid) : base("")
        {
            ProviderGuid = guid;
        }

        public string ProviderGuid { get; set; }

        /// <summary>
        /// Dictionary key prefix. For a Win provider with GUID G it is Autolog.Win.G, so the same
        /// GUID under Global and under Win yields different keys.
        /// </summary>
        public string DbValuePrefix
        {
            get { return "Autolog." + Subsystem + "." + ProviderGuid; }
        }

        public abstract string Subsystem { get; }

        /// <summary>
        /// Stores each DebugRegValue control's Value under the prefix followed directly by its
        /// ValueName, with no separator: a value named Level gives Autolog.Win.GLevel. The indexer
        /// assignment replaces any existing entry, and controls of other types are skipped.
        /// </summary>
        public void SaveValues(Dictionary<string, object> value_list)
        {
            Controls.ForEach(c =>
                {
                    if (c is DebugRegValue)
                    {
                        value_list[DbValuePrefix + ((c as DebugRegValue).ValueName)] = c.Value;
                    }
                });
        }

        /// <summary>
        /// Mirror of SaveValues: each DebugRegValue control loads from the same key SaveValues
        /// writes, so both must build keys the same way.
        /// </summary>
        public void LoadValues(Dictionary<string, object> value_list)
        {
            Controls.ForEach(c =>
                {
                    if (c is DebugRegValue)
                    {
                        c.LoadValue(value_list, DbValuePrefix + ((c as DebugRegValue).ValueName));
                    }
                });
        }

	}






    /// <summary>
    /// Represents a WPP trace provider
    /// </summary>
    public class GlobalLoggerProvider : AutologProvider
    {

        private const string BaseKey = @"HKLM\SYSTEM\CurrentControlSet\Control\WMI\GlobalLogger";

        private string ControlName;

        public GlobalLoggerProvider(GlobalLoggerProvider that) : base(that)
        {
            ControlName = that.ControlName;
        }


        public override string Subsystem
        {
            get { return "Global"; }
        }



        public GlobalLoggerProvider(string providerGuid) : base(providerGuid)
        {
            ControlName = "SEPGL-" + providerGuid;

            // With GUID G the key is ...\GlobalLogger\{G}; the braces are added here.
            string control_key = BaseKey + @"\{" + providerGuid + "}";
            Visible = false;
            // FlagsValue reads index 0 of this list and LevelValue reads index 1, so inserting or
            // reordering entries changes what they return.
            Controls = new System.Collections.Generic.List<DebugOption>
            {
                new DebugRegValue(string.Empty,control_key, "Flags", RegValueKind.REG_DWORD, SystemView.Native)
                {
                    DefaultDebugEnabledValue    = NoChange,
                    InterpretIfMissingValue       = 0,
                    Visible = false,
                },
                new DebugRegValue(string.Empty,control_key, "Level",    RegValueKind.REG_DWORD, SystemView.Native)
                {
                    DefaultDebugEnabledValue    = NoChange,
                    InterpretIfMissingValue     = 0,
                    Visible = false,
                },
        };
        }

        private DebugRegValue FlagsValue
        {
            get { return Controls[0] as DebugRegValue; }
        }

        private DebugRegValue LevelValue
        {
            get { return Controls[1] as DebugRegValue; }
        }

        public void EnableTracing()
        {        
            // Int32.MaxValue turns on the low 31 flag bits; the level becomes 5.
            FlagsValue.Value = Int32.MaxValue;
            LevelValue.Value = 5;
        }

        public override DebugOption Clone()
        {
            return new GlobalLoggerProvider(this);
        }

    }


    public class WindowsAutologProvider : AutologProvider
    {

        private const string BaseKey = @"HKLM\SYSTEM\CurrentControlSet\Control\WMI\Autologger\";

        private string ControlName;

        public override string Subsystem
        {
            get { return "Win"; }
        }


        public WindowsAutologProvider(WindowsAutologProvider that) : base(that)
        {
            ControlName = that.ControlName;
        }

        public WindowsAutologProvider(string sessionName, string providerGuid) : base(providerGuid)
        {
            ControlName = "SEP-" + providerGuid;

            // BaseKey already ends in a backslash, so session S and GUID G give
            // ...\Autologger\S\{G}.
            string control_key = BaseKey + sessionName + @"\" + @"{" + providerGuid + "}";
            Visible = false;
            // EnableValue, EnableLevelValue and EnableFlagsValue read indices 0, 1 and 2 of this
            // list, so its order is fixed.
            Controls = new System.Collections.Generic.List<DebugOption>
            {
                // Enabled
                new DebugRegValue(string.Empty, control_key, "Enabled", RegValueKind.REG_DWORD, SystemView.Native)
                {
                    DefaultDebugEnabledValue    = NoChange,
                    InterpretIfMissingValue       = 0,
                    Visible = false,
                },
                new DebugRegValue(string.Empty,control_key, "EnableLevel",    RegValueKind.REG_DWORD, SystemView.Native)
                {
                    DefaultDebugEnabledValue    = NoChange,
                    InterpretIfMissingValue     = 0,
                    Visible = false,
                },
                new DebugRegValue(string.Empty,control_key, "EnableFlags",    RegValueKind.REG_DWORD, SystemView.Native)
                {
                    DefaultDebugEnabledValue    = NoChange,
                    InterpretIfMissingValue     = 0,
                    Visible = false,
                },
            };
        }

        private DebugRegValue EnableValue
        {
            get { return Controls[0] as DebugRegValue; }
        }

        private DebugRegValue EnableLevelValue
        {
            get { return Controls[1] as DebugRegValue; }
        }

        private DebugRegValue EnableFlagsValue
        {
            get { return Controls[2] as DebugRegValue; }
        }
        public void EnableTracing()
        {
            // Sets Enabled to 1, EnableLevel to 4, and EnableFlags to UInt32.MaxValue, which sets
            // all 32 flag bits.
            EnableValue.Value = 1;
            EnableLevelValue.Value = 4;
            EnableFlagsValue.Value = UInt32.MaxValue;
        }

        public override DebugOption Clone()
        {
            return new WindowsAutologProvider(this);
        }


    }
}
