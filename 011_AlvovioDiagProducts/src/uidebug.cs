/*
 * Builds a dialog that edits a console's debug-logging registry values. UiDebugViewModel creates a
 * UiDebugModel, whose list holds a DebugLevelModel first and a max-log-size value second, and
 * exposes those same objects to the window. Each RegValueModel keeps its value as Display text and
 * writes it back as a DWORD or string when OK is clicked, showing a message box if a write fails.
 * DebugLevelModel converts between the stored number and a list index through the AfterRead and
 * BeforeWrite hooks.
 */
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using RegKey = Alvovio.Diag.Framework.Win.RegKey;
using Alvovio.Diag.Framework;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
	public class RegValueModel
	{
		public string Title { get; private set; }
		public string RegValueName { get; private set; }
		public bool IsTextBox { get; set; }

		/// <summary>
		/// It is protected so a subclass can point the model at another key after the base
		/// constructor has run.
		/// </summary>
		protected string RegKeyStr;

		private SystemView _SystemView;
		private RegValueKind _RegValueKind;
		private string _Display;
		public string Display
		{
			get { return _Display; }
			set { _Display = value; }
		}

		internal RegValueModel()
		{
			IsTextBox = true;
		}

		public RegValueModel(string title, string regKey, System.Enum regValueName, RegValueKind regValueKind, SystemView systemView) : this()
		{
			Title = title;
			RegKeyStr = regKey;
			// The enum member's name becomes the registry value name, so
			// ConsoleValues.LogMaxDataLen maps to the value LogMaxDataLen.
			RegValueName = regValueName.ToString();
			_RegValueKind = regValueKind;
			_SystemView = systemView;
		}

		/// <summary>
		/// If the value is missing, Display keeps its previous text, but AfterRead still runs so
		/// subclasses can update from it.
		/// </summary>
		public void Read()
		{
			RegValue regValue;
			if (RegKey.TryGetValue(RegKeyStr, RegValueName, out regValue, _SystemView))
			{
				_Display = regValue.ToString();
			}

			AfterRead();
		}

		public virtual void AfterRead()
		{
		}

		public virtual void BeforeWrite()
		{
		}

		/// <summary>
		/// BeforeWrite runs first so a subclass can refresh Display from its own state. Kinds other
		/// than REG_DWORD and REG_SZ write nothing.
		/// </summary>
		public void Write()
		{
			BeforeWrite();

			switch (_RegValueKind)
			{
				case RegValueKind.REG_DWORD:
					WriteDword();
					break;

				case RegValueKind.REG_SZ:
					WriteString();
					break;
			}
		}

		private void WriteDword()
		{
			try
			{
				// An empty box leaves the registry value untouched. Text that does not fit a
				// UInt32, such as a number above 4294967295, is reported and not written.
				if (string.IsNullOrEmpty(Display) == false)
				{
					WritableRegKey.SetValue(RegKeyStr, new RegDword(RegValueName, System.Convert.ToUInt32(Display)), _SystemView);
				}
			}
			catch (System.ComponentModel.Win32Exception ex)
			{
				ShowError(ex);
			}
			catch (System.OverflowException ex)
			{
				System.Windows.MessageBox.Show(string.Format("Error setting registry value {0}\\{1}{2} : {3}"
					, RegKeyStr, RegValueName, System.Environment.NewLine, ex.Message));
			}
		}

		private void WriteString()
		{
			try
			{
				// Unlike the DWORD path, an empty string is still written; only null skips the
				// write.
				if (Display != null)
				{
					WritableRegKey.SetValue(RegKeyStr, new RegString(RegValueName, Display), _SystemView);
				}
			}
			catch (System.ComponentModel.Win32Exception ex)
			{
				ShowError(ex);
			}
		}

		private void ShowError(System.ComponentModel.Win32Exception exception)
		{
			System.Windows.MessageBox.Show(string.Format("Error setting registry value {0}\\{1}{2} : {3}"
				, RegKeyStr, RegValueName, System.Environment.NewLine, exception.ToString()));
		}

		/// <summary>
		/// Compares name strings and returns the first matching item, or null if there is none.
		/// </summary>
		public static RegValueModel Find(List<RegValueModel> list, System.Enum regValueName)
		{
			return list.Find(p => p.RegValueName.Equals(regValueName.ToString()));
		}

		/// <summary>
		/// Names that are not found are ignored. A found item has its Display replaced by
		/// writeValue before it is written.
		/// </summary>
		public static void Write(List<RegValueModel> list, System.Enum regValueName, string writeValue)
		{
			var item = Find(list, regValueName);
			if (item != null)
			{
				item.Display = writeValue;
				item.Write();
			}
		}
	}

	public class DebugLevelModel : RegValueModel
	{
		private const string _SpcKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SPC\\IsapiProxy";
		/// <summary>
		/// An entry's position in this list is the stored level, so choosing the fifth entry writes
		/// DWORD 4.
		/// </summary>
		private List<string> _DisplayList = new List<string>()
		{
			"0 - Least information",
			"1",
			"2 ",
			"3",
			"4 - Most information"
		};

		public ObservableCollection<string> DisplayList { get; private set; }

		public int DisplayListIndex { get; set; }

		/// <summary>
		/// By default this uses the SEPM key in the 32-bit view. isSpc swaps in the IsapiProxy key
		/// and keeps the same value name and kind.
		/// </summary>
		public DebugLevelModel(bool isSpc)
			: base("Debug log level", "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SEPM",
			UiDebugModel.ConsoleValues.DebugLevel, RegValueKind.REG_DWORD, SystemView.Registry32)
		{
			IsTextBox = false;
			DisplayListIndex = 0;

			if (isSpc)
			{
				RegKeyStr = _SpcKey;
			}

			DisplayList = new ObservableCollection<string>(_DisplayList);
		}

		public override void AfterRead()
		{
			if (string.IsNullOrEmpty(Display))
			{
				DisplayListIndex= 0;
			}
			else
			{
				// A stored 3 selects index 3, the fourth entry.
				DisplayListIndex = System.Convert.ToInt32(Display);
			}
		}

		public override void BeforeWrite()
		{
			// Turns the chosen index back into text for WriteDword to parse, so index 2 becomes
			// "2".
			Display = DisplayListIndex.ToString();
		}
	}

	public partial class UiDebug : Window
	{
		public UiDebug()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Rejects the whole chunk of input if any character in it is not a digit.
		/// </summary>
		private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			for (int index = 0; index < e.Text.Length; ++index)
			{
				char ch = e.Text[index];
				if (char.IsDigit(ch) == false)
				{
					e.Handled = true;
					break;
				}
			}

			base.OnPreviewTextInput(e);
		}

		/// <summary>
		/// The registry writes finish before the dialog closes. DialogResult is true even if a
		/// write failed, because failures only show a message box.
		/// </summary>
		private void Button_OK_Click(object sender, RoutedEventArgs e)
		{
			(this.DataContext as UiDebugViewModel).OkButtonClick();

			DialogResult = true;
			Close();
		}
	}

	public class UiDebugModel
	{
		internal const string SepMKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SEPM";

		public enum ConsoleValues : int
		{
			DebugLevel,
			LogMaxDataLen
		}

		/// <summary>
		/// Field initializers run before the constructor body, so this list starts with only the
		/// max log size, and the constructor then inserts the debug level ahead of it.
		/// </summary>
		internal List<RegValueModel> RegValueList = new List<RegValueModel>()
		{
			new RegValueModel("Max Log Size (Bytes)", SepMKey, ConsoleValues.LogMaxDataLen, RegValueKind.REG_DWORD, SystemView.Registry32),
		};

		internal UiDebugModel(bool isSpc)
		{
			RegValueList.Insert(0, new DebugLevelModel(isSpc));
		}

		/// <summary>
		/// Writes entries in list order. A Win32 error in one entry is shown and the loop goes on
		/// to the next.
		/// </summary>
		internal void WriteRegValue()
		{
			foreach(var data in RegValueList)
			{
				data.Write();
			}
		}
	}

	public class UiDebugViewModel : Alvovio.Diag.Ui.ViewModel
	{
		private UiDebugModel _UiDebugModel;
		private Window _Window;

		public override object Control
		{
			get { return _Window; }
		}

		public ObservableCollection<RegValueModel> RegValueModelList { get; private set; }

		internal UiDebugViewModel(bool isSpc)
		{
			_UiDebugModel = new UiDebugModel(isSpc);
			// The collection copies the list but shares its items, so edits made through the view
			// change the same objects that WriteRegValue writes.
			RegValueModelList = new ObservableCollection<RegValueModel>(_UiDebugModel.RegValueList);
		}

		internal void OkButtonClick()
		{
			_UiDebugModel.WriteRegValue();
		}
	}
}
