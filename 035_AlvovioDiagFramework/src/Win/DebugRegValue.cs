using System;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A debug option held in one registry value. A missing value reads as null; committing null
    /// removes the value.
    /// </summary>
    public class DebugRegValue : DebugOption
    {
        public string KeyName { get; private set; }
        public string ValueName { get; private set; }
        public RegValueKind ValueKind { get; private set; }
        public SystemView SystemView { get; private set; }
        public LtString ToolTip { get; set; }

        public DebugRegValue(string title, string keyName, string valueName, RegValueKind valueKind, SystemView systemView, object initial_disabled_value = null)
        {
            Title = title;
            KeyName = keyName;
            ValueName = valueName;
            ValueKind = valueKind;
            SystemView = systemView;
            InitialDisabledValue = initial_disabled_value;
        }

        public DebugRegValue(DebugRegValue that) : base(that)
        {
            KeyName = that.KeyName;
            ValueName = that.ValueName;
            ValueKind = that.ValueKind;
            SystemView = that.SystemView;
            ToolTip = that.ToolTip;
            InitialDisabledValue = that.InitialDisabledValue;
            InterpretIfMissingValue = that.InterpretIfMissingValue;
            DefaultDebugEnabledValue = that.DefaultDebugEnabledValue;
        }

        /// <summary>
        /// A DWORD value given as an int (the models' and presets' numbers) is stored as the uint it reads back as.
        /// </summary>
        public override object Value
        {
            get { return base.Value; }
            set { base.Value = ValueKind == RegValueKind.Dword && value is int ? (uint)(int)value : value; }
        }

        public uint DisplayDwordValue
        {
            get { return DisplayValue == null ? 0 : Convert.ToUInt32(DisplayValue); }
        }

        public string DisplayStringValue
        {
            get { return DisplayValue == null ? null : DisplayValue.ToString(); }
        }

        public override DebugOption Clone()
        {
            return new DebugRegValue(this);
        }

        public override void ReadFromSystem()
        {
            RegValue value;
            if (!RegKey.TryGetValue(KeyName, ValueName, out value, SystemView))
                Value = null;
            else if (ValueKind == RegValueKind.Dword)
                Value = value.DwordValue;
            else
                Value = value.StringValue;
        }

        public override void Commit()
        {
            if (Value is NoChangeValue)
                return;
            if (Value == null)
            {
                WritableRegKey.TryDeleteValue(KeyName, ValueName, SystemView);
                return;
            }
            RegValue value;
            if (ValueKind == RegValueKind.Dword)
                value = new RegDword(ValueName, Convert.ToUInt32(Value));
            else if (ValueKind == RegValueKind.ExpandString)
                value = new RegExpandString(ValueName, Value.ToString());
            else
                value = new RegString(ValueName, Value.ToString());
            WritableRegKey.SetValue(KeyName, value, SystemView);
        }
    }
}
