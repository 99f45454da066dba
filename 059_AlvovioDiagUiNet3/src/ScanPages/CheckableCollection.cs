using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>
    /// Entries with check boxes under one check box: it is checked when all are, unchecked when
    /// none is, null (partly) otherwise, and checking it checks them all. ItemChanged is raised
    /// when an entry changes.
    /// </summary>
    public class CheckableCollection<T> : ObservableCollection<T> where T : IProductListEntry
    {
        public event EventHandler ItemChanged;

        public new event PropertyChangedEventHandler PropertyChanged;

        public bool? IsChecked
        {
            get
            {
                if (Count == 0) return false;
                bool? first = this[0].IsChecked;
                return this.All(item => item.IsChecked == first) ? first : null;
            }
            set
            {
                if (value == null) return;
                foreach (var item in this.ToList())
                    item.IsChecked = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public void Sort()
        {
            var sorted = this.OrderBy(item => item, Comparer<T>.Create((a, b) => a.CompareTo(b))).ToList();
            for (int i = 0; i < sorted.Count; i++)
                Move(IndexOf(sorted[i]), i);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (T item in e.OldItems) item.PropertyChanged -= Item_PropertyChanged;
            if (e.NewItems != null)
                foreach (T item in e.NewItems) item.PropertyChanged += Item_PropertyChanged;
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            foreach (T item in this) item.PropertyChanged -= Item_PropertyChanged;
            base.ClearItems();
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (PropertyChanged != null) PropertyChanged(this, e);
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
                OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
            if (ItemChanged != null) ItemChanged(sender, EventArgs.Empty);
        }
    }
}
