/*
 * Numbers visible wizard steps like WizardPageCollection. An IsVisible change on any step
 * renumbers them all. It also finds the visible steps just after and just before the selected step
 * for next and back navigation.
 */
using System;
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net3 {
	public class WizardStepCollection : SingleSelectionCollection<WizardStep> {
		private Int32 next_ordinal = 1;

		protected override void OnItemAdded(WizardStep item) {
			item.PropertyChanged += item_PropertyChanged;
			if (item.IsVisible) {
				item.Ordinal = next_ordinal;
				++next_ordinal;
			}
		}

		protected override void OnItemRemoved(WizardStep item) {
			item.PropertyChanged -= item_PropertyChanged;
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

		/// <summary>
		/// Returns the first visible step after the selected one. It returns null when the selected
		/// step is the last visible one or nothing in the collection is selected.
		/// </summary>
		public WizardStep NextVisibleStep {
			get {
				bool foundCurrent = false;
				foreach (var item in this) {
					if (foundCurrent && item.IsVisible) {
						return item;
					}

					if (ReferenceEquals( item, SelectedItem )) {
						foundCurrent = true;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the last visible step before the selected one; with A visible, B hidden and C
		/// selected it gives A. It returns null when nothing visible precedes the selection or
		/// nothing is selected.
		/// </summary>
		public WizardStep PreviousVisibleStep {
			get {
				WizardStep prev = null;
				foreach (var item in this) {
					if (ReferenceEquals( item, SelectedItem )) {
						return prev;
					}

					if (item.IsVisible) {
						prev = item;
					}
				}
				return null;
			}
		}
	}
}
