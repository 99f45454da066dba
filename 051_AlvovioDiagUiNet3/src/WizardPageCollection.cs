/*
 * Numbers visible wizard pages 1, 2, 3 in collection order, skipping hidden ones. An added visible
 * page takes the next number. Removing a visible page, or an IsVisible change, renumbers all
 * pages. Pages must implement INotifyPropertyChanged, or the casts throw.
 */
using System;
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net3 {
	public class WizardPageCollection : SingleSelectionCollection<IWizardPage> {
		private Int32 next_ordinal = 1;

		protected override void OnItemAdded(IWizardPage item) {
			((INotifyPropertyChanged)item).PropertyChanged += item_PropertyChanged;
			if (item.IsVisible) {
				item.Ordinal = next_ordinal;
				++next_ordinal;
			}
		}

		protected override void OnItemRemoved(IWizardPage item) {
			((INotifyPropertyChanged)item).PropertyChanged -= item_PropertyChanged;
			// Removing a hidden page leaves every number unchanged, so no renumbering is needed.
			if (item.IsVisible) {
				RecalcOrdinals();
			}
		}

		void item_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "IsVisible") {
				RecalcOrdinals();
			}
		}

		void RecalcOrdinals() {
			next_ordinal = 1;
			foreach (var item in this) {
				if (item.IsVisible) {
					item.Ordinal = next_ordinal;
					++next_ordinal;
				}
			}
		}
	}
}
