/*
 * Drop-down for choosing a trace level, Information or the level after it, kept only in memory.
 * The selected index is the level minus TRACE_LEVEL_INFORMATION. Index and Value therefore stay in
 * step through the Value setter, which notifies Value_Changed and raises change events for the
 * bound properties. The control never touches the system: reads, disable and every default resolve
 * to Information, and Commit does nothing.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.WinApi.EventTracing;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
	public class WPPLevelDropDown : DebugOptionComboBox
	{
		private TraceLevel _Value = TraceLevel.TRACE_LEVEL_INFORMATION;

		/// <summary>
		/// Order must match the index mapping: entry 0 is the Information label and entry 1 is the
		/// next level.
		/// </summary>
		public List<LtString> _DisplayValues;

        public WPPLevelDropDown() : base()
        {

            _DisplayValues = new List<LtString>() {"TraceLevel_Information_LT", "TraceLevel_Verbose_LT" };

            // The overridden setters below discard these assignments, so the getters keep
            // returning TRACE_LEVEL_INFORMATION.
            InterpretIfMissingValue = 0;
            DefaultDebugEnabledValue = TraceLevel.TRACE_LEVEL_INFORMATION;

            ToolTip = "EpClientDebugAutoLogTraceLevel_LT";
            Title = "TraceLevel_LT";
            DisplayValues = _DisplayValues;
            SelectedIndex = 0;

        }

        public WPPLevelDropDown(WPPLevelDropDown that) : base()
        {
            _DisplayValues = new List<LtString>() { "TraceLevel_Information_LT", "TraceLevel_Verbose_LT" };

            // Copies through the Value setter, so the level is converted and change events are
            // raised as for any assignment.
            Value = that.Value;
            DisplayValues = that.DisplayValues;
            Title = that.Title;

            ToolTip = that.ToolTip;
            DisplayValues = that.DisplayValues;


            DefaultDebugEnabledValue = that.DefaultDebugEnabledValue;
            InterpretIfMissingValue = that.InterpretIfMissingValue;
            Visible = that.Visible;
        }

        #region DebugOption Properties

        public override void Commit()
        {
            // Do not commit the mapping
        }

        public override object DefaultDebugEnabledValue { get { return TraceLevel.TRACE_LEVEL_INFORMATION; } set { } }

        public override object DisplayValue
        {
            get { return TraceLevelValue.ToString(); }
            set { Value = value; }
        }

        public override object InitialDisabledValue { get { return TraceLevel.TRACE_LEVEL_INFORMATION; } set { } }

        public override object InterpretIfMissingValue { get { return TraceLevel.TRACE_LEVEL_INFORMATION; } set { } }

        /// <summary>
        /// IsDefaultEnabled and IsDebugDisabled both compare against Information. At that level
        /// both report true, and at any other level both report false.
        /// </summary>
        public override bool IsDefaultEnabled
        {
            get { return TraceLevelValue.Equals(DefaultDebugEnabledValue); }
        }

        public override bool IsAtLeastDefaultEnabled
        {
            get { return IsDefaultEnabled; }
        }

        public override bool IsDebugDisabled
        {
            get { return TraceLevelValue.Equals(InitialDisabledValue); }
        }

        public override bool RequiresReboot { get { return false; } }

        public override bool RequiresServiceRestart(bool Resotring = false) { return false; }

        /// <summary>
        /// Resets to Information instead of reading anything, so each read drops a level chosen
        /// earlier.
        /// </summary>
        public override void ReadFromSystem()
        {
            Value = InitialDisabledValue;
        }

        public override void SetDefaultEnabledValue()
        {
            Value = DefaultDebugEnabledValue;
        }

        public override void SetDisabledValue()
        {
            Value = InitialDisabledValue;
        }

        public override DebugOption Clone()
        {
            return new WPPLevelDropDown(this);
        }

        /// <summary>
        /// Value is used for saving state and loading state between removal runs.
        /// </summary>
        public override object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if (Value_Changed != null)
                {
                    // The handler gets the new level first and the old one second, before the
                    // change is applied.
                    Value_Changed((TraceLevel)Convert.ToInt16(value), Value);
                }

                // Convert.ToInt16 accepts the enum, a boxed integer or a numeric string, so a
                // value restored from saved state converts back to TraceLevel.
                _Value = (TraceLevel)Convert.ToInt16(value);
                // Raising all four names keeps bindings on the raw value, the text and the index
                // in step after one change.
                OnPropertyChanged("Value");
                OnPropertyChanged("DisplayValue");
                OnPropertyChanged("DisplayStringValue");
                OnPropertyChanged("SelectedIndex");

            }
        }

        public override ICollection<IDebugActionItem> DebugActionsOn { get { return null; } }

        public override ICollection<IDebugActionItem> DebugActionsOff { get { return null; } }

        #endregion

        #region DropDown Properties

        /// <summary>
        /// Sets the field directly, skipping Value_Changed and every property-change event.
        /// </summary>
        public TraceLevel TraceLevelValue
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public override int SelectedIndex
        {
            // The index is the offset from Information: Information gives 0 and the next level
            // gives 1, matching _DisplayValues.
            get { return Convert.ToInt16(Value) - (int)TraceLevel.TRACE_LEVEL_INFORMATION; }
            // Index 1 stores TRACE_LEVEL_INFORMATION + 1 through Value, so the handler and events
            // fire, and SelectedIndex is raised once more afterwards.
            set { Value = (TraceLevel)(int)(value + (int)TraceLevel.TRACE_LEVEL_INFORMATION); OnPropertyChanged("SelectedIndex"); }
        }
        #endregion
    }






}
