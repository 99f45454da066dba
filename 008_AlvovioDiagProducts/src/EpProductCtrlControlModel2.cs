/*
 * Maps a string registry value onto a combo box of fixed choices plus a trailing custom entry.
 * SelectedIndex converts between the text and positions in ValueList. Once text outside the list
 * appears, _isCustom keeps the custom entry selected until a fixed choice is picked or the text is
 * cleared. Empty text is stored as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
	public class EpProductCtrlControlModel2 : RegValueComboBox
	{
		private const string _FromRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\AV\ProductControl";
		private const string _EnabledAll = @"L X ALL";

		static List<LtString> _DisplayValues = new List<LtString>()
		{
			"Disabled_LT",
			"All_LT",
			"Information_LT",
			"Warning_LT",
			"Fatal_LT",
			"Custom_LT",
		};


		/// <summary>
		/// Matches _DisplayValues by position; the first and last entries are both empty, and the
		/// last stands for custom.
		/// </summary>
		public static List<String> ValueList = new List<String> { "", _EnabledAll, "1", "2", "3", "" };

		public EpProductCtrlControlModel2() : base("Debug_LT", _FromRegKey,
                           "Debug", RegValueKind.String,
                           Framework.SystemView.Host_64Bit, null,
						   _DisplayValues)
		{
			InterpretIfMissingValue = "";
			DefaultDebugEnabledValue = _EnabledAll;
			ToolTip = "EpClientDebugProductControlTip_LT";
		}

		public EpProductCtrlControlModel2(EpProductCtrlControlModel2 that) : base(that)
		{
			_isCustom = that._isCustom;
		}

		bool _isCustom;

        [Framework.DependsOn(new[] { "DisplayValue" })]
		public override int SelectedIndex
		{
			get
			{
				int index = -1;
				if (String.IsNullOrEmpty(DisplayValue))
				{
					_isCustom = false;
					index = 0;
				}
				else if (!_isCustom)
				{
					string display = DisplayValue;
					// For text "2" FindIndex returns 3; text not in the list returns -1, and the
					// getter falls through to the custom index, 5.
					index = ValueList.FindIndex(val => display == val);
				}
                if (index >= 0)
                {
                    return index;
                }
                _isCustom = true;
				return ValueList.Count - 1;
			}
			set 
			{
				// Picking the custom entry only sets the flag and leaves Value unchanged.
				if (value != ValueList.Count - 1)
				{
					_isCustom = false;
					DisplayValue = ValueList[value];
				}
				else
				{
					_isCustom = true;
				}
			}
		}

		public string DisplayValue
		{
			get { return this.DisplayStringValue ?? ""; }
			set { Value = String.IsNullOrEmpty(value) ? null : value; }
		}

        [Framework.DependsOn(new[] { "DisplayValue" })]
		public string WpfDisplayValue
		{
			get { return DisplayValue; }
			set { DisplayValue = value; }
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			// Being an OR, this can set the flag but never clear it.
			_isCustom |= !ValueList.Contains(DisplayValue);
		}

		public override DebugOption Clone()
		{
			return new EpProductCtrlControlModel2(this);
		}

	}
}
