using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interface for selectable item
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// Set or get if item is selected.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// event for when item is selected.
        /// </summary>
        event EventHandler Selected;

        /// <summary>
        /// Event for when item is deselected.
        /// </summary>
        event EventHandler Deselected;
    }

    /// <summary>
    /// Base class for selectable item that can be set to selected.
    /// 
    /// This class implements ISelectable interface.
    /// </summary>
    public class SelectableItem : NotifyPropertyChanged, ISelectable
    {
        private bool _IsSelected;
        public bool IsSelected 
        { 
            get 
            {
                return _IsSelected;
            }

            set
            {
                SetSelected(this, value, ref _IsSelected, Selected, Deselected);
            }
        }

        /// <summary>
        /// Set value and to call event if it has changed.
        /// </summary>
        /// <param name="item">Item to call event for.</param>
        /// <param name="value"> Is selected value</param>
        /// <param name="is_selected">Current value for is selected</param>
        /// <param name="selected">Selected event</param>
        /// <param name="deselected">Deselected event</param>
        public static void SetSelected(ISelectable item, bool value, ref bool is_selected, EventHandler selected, EventHandler deselected)
        {

            // Nothing happens when the value is unchanged, so setting the same value raises no
            // events. The field is stored before the events fire, so handlers read the new
            // IsSelected.
            if (is_selected != value)
            {
                is_selected = value;

                EventHandler arg_selected = value ? selected : deselected;

                if (arg_selected != null)
                    arg_selected(item, new EventArgs());

                NotifyPropertyChanged prop = item as NotifyPropertyChanged;

                if (prop != null)
                {
                    prop.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Event for when item is selected.
        /// </summary>
        public event EventHandler Selected;

        /// <summary>
        /// Event for when item is deselected.
        /// </summary>
        public event EventHandler Deselected;

        /// <summary>
        /// A command for when item is selected.
        /// </summary>
        public ICommand SelectCmd
        {
            get
            {
                // A new command on every read. It only selects and never deselects.
                return new RelayCommand((o) =>
                {
                    IsSelected = true;
                });
            }
        }
    }

    /// <summary>
    /// Class that contains a one-of-many selection
    /// </summary>
    /// <typeparam name="T">A selectable object.</typeparam>
    public class SingleSelectionCollection<T> : NotifyPropertyChanged, ICollection<T> where T : class, ISelectable
    {
        /// <summary>
        /// At most one item is selected, and that item is SelectedItem. Setting IsSelected on an
        /// item directly also works, because the collection listens to each item's Selected and
        /// Deselected events.
        /// </summary>
        private T _SelectedItem;

        /// <summary>
        /// Get or set the selected item.
        /// </summary>
        public T SelectedItem
        {
            get
            {
                return _SelectedItem;
            }

            set
            {
                // Values not in the collection by reference are ignored silently. Null clears the
                // selection.
                if (value == null || IsItemInCollection(value))
                {
                    if (!object.ReferenceEquals(_SelectedItem, value))
                    {
                        if (_SelectedItem != null)
                        {
                            // Deselecting the old item raises item_Deselected, which sets
                            // SelectedItem to null first. Listeners therefore see a change to null
                            // before the new item arrives.
                            _SelectedItem.IsSelected = false;
                        }

                        _SelectedItem = value;
                        if (_SelectedItem != null)
                        {
                            _SelectedItem.IsSelected = true;
                        }
                        base.OnPropertyChanged("SelectedItem");
                    }
                }
            }
        }

        private List<T> _Collection = new List<T>();


        /// <summary>
        /// Event for when item is added in inherited classes.  Otherwise this is a virtual function.
        /// </summary>
        /// <param name="item">The item added.</param>
        protected virtual void OnItemAdded(T item)
        {
        }

        /// <summary>
        /// Event for when item is removed in inherited classes.  Otherwise this is a virtual function.
        /// </summary>
        /// <param name="item">The item removed.</param>
        protected virtual void OnItemRemoved(T item)
        {
        }

        private bool IsItemInCollection(T item)
        {
            // Matches by reference, so an equal but distinct object counts as absent. Contains and
            // Remove match by Equals instead.
            return _Collection.TrueForAny((local_item) => { return object.ReferenceEquals(item, local_item); });
        }

        #region ICollection<T> Members

        /// <summary>
        /// Get amount of items in collection as IColleciton Count property.
        /// </summary>
        public int Count
        {
            get { return _Collection.Count; }
        }

        /// <summary>
        /// Is read only as IColleciton IsReadOnly property.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Add an item to collection.
        /// </summary>
        /// <param name="item"> Item to add.</param>
        public void Add(T item)
        {
            if (!IsItemInCollection(item))
            {

                // The first item is always selected. This happens before the handlers are hooked,
                // so it calls nothing here; the IsSelected check below picks it up.
                if (_Collection.Count == 0)
                    item.IsSelected = true;

                item.Selected += new EventHandler(item_Selected);
                item.Deselected += new EventHandler(item_Deselected);
                // The item must be in the list before SelectedItem is set, since the setter
                // ignores items it cannot find. An item that is added already selected takes the
                // selection from the current one.
                _Collection.Add(item);

                if (item.IsSelected)
                {
                    SelectedItem = item;
                }

                OnItemAdded(item);
            }
        }

        private void item_Deselected(object sender, EventArgs e)
        {
            // The selection is emptied only when the selected item itself is deselected.
            if (object.ReferenceEquals(_SelectedItem, sender))
                SelectedItem = null;
        }

        private void item_Selected(object sender, EventArgs e)
        {
            if (!object.ReferenceEquals(_SelectedItem, sender))
                SelectedItem = sender as T;
        }

        /// <summary>
        /// Clear the collection.
        /// </summary>
        public void Clear()
        {
            // The fresh list is swapped in first, so during OnItemRemoved the collection already
            // reads as empty.
            List<T> old_items = _Collection;
            _Collection = new List<T>();

            foreach(T item in old_items)
            {
                item.Selected -= item_Selected;
                item.Deselected -= item_Deselected;
                OnItemRemoved(item);
            }

            old_items.Clear();
            // The handlers are already unhooked, so deselecting the old item here does not call
            // back into the collection.
            SelectedItem = null;
        }

        /// <summary>
        /// Check if collection contains item.
        /// </summary>
        /// <param name="item">The item we are looking for</param>
        /// <returns>True if collection contains item.</returns>
        public bool Contains(T item)
        {
            return _Collection.Contains(item);
        }

        /// <summary>
        /// See IColleciton.CopyTo.  
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            _Collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Remove an item from collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>True if success</returns>
        public bool Remove(T item)
        {
            int index = _Collection.IndexOf(item);

            if (index < 0)
            {
                return false;
            }

            T storedItem = _Collection[index];
            _Collection.RemoveAt(index);
            // Deselected while still hooked, so a selected item clears SelectedItem before its
            // handlers are removed.
            storedItem.IsSelected = false;
            storedItem.Selected -= item_Selected;
            storedItem.Deselected -= item_Deselected;
            OnItemRemoved(storedItem);
            return true;
        }
        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// The list's enumerator throws if the collection changes while it is being enumerated.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _Collection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _Collection.GetEnumerator();
        }
        #endregion
    }
}
