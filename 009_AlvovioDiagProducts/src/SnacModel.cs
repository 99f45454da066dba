/*
 * Adapts a RegValueComboBox for binding. Assigning EpSnacModel copies the box's display values
 * into a new ValueList, and ValueListIndex reads and writes the box's selected index directly.
 */
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

using Alvovio.Diag.Framework.Language;
using LocalizeAttribute = Alvovio.Diag.Framework.Language.Localize;

namespace Alvovio.Diag.Products {
	[LocalizeAttribute]
	class SnacModel : NotifyPropertyChanged {
		RegValueComboBox _EpSnacModel;
		internal RegValueComboBox EpSnacModel {
			get { return _EpSnacModel; }
			set {
				_EpSnacModel = value;
				ValueList = new ObservableCollection<LtString>( _EpSnacModel.DisplayValues );
			}
		}

		public LtString ToolTip { get; set; }

		[LocalizeAttribute]
		public ObservableCollection<LtString> ValueList { get; private set; }

		/// <summary>
		/// EpSnacModel must be assigned before this property is read or written, since both
		/// accessors dereference it.
		/// </summary>
		public int ValueListIndex { get { return EpSnacModel.SelectedIndex; } set { EpSnacModel.SelectedIndex = value; } }

		public SnacModel() {
			ToolTip = "EpClientDebugSnacTip_LT";
		}
	}
}
