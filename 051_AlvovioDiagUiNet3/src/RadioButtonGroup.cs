using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Visual radio button group. Unlike ItemsControl it will not style its own buttons (which would also require keyboard navigation code).
    /// Instead it is very similar to needing a simple panel to host the buttons, except that it provides a GroupName from an instance serial number, and stores its Orientation.
    /// </summary>
    [ContentProperty("Items")]
    public partial class RadioButtonGroup : Control
    {
        /// <summary>Hosts the buttons themselves.</summary>
        public IList Items { get { return _Items; } }
        /// <summary>Do you want the buttons placed side by side (Horizonal) or one on top of the other (Vertical)?  This control does not automatically handle the layout itself.</summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        /// <summary>Returns the self-generated group name, which you normally will not need unless testing it.</summary>
        public string GroupName { get { return _serial.ToString(); } }

        /// <summary>
        /// Each new group takes the next value, so GroupName differs between groups created in this
        /// process. The first group gets "1".
        /// </summary>
        static int NextSerial = 0;
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(RadioButtonGroup), new PropertyMetadata(Orientation.Vertical));
        /// <remarks>
        /// It would be practically impossible to figure out how to make 20+ "Radio button sets" of which only one radio button
        /// from each set may be ON, where the sets overlap.  So, we're providing the GroupName effect differently.  All radio
        /// buttons in this object will behave like they're in the same group, using our own private collection.
        /// </remarks>
        private class Collection : IList<object>, IList
        {
            /// <summary>
            /// Any item type is stored, but only RadioButton items are hooked. The returned index
            /// comes from the inner list.
            /// </summary>
            int IList.Add(object item)   { Hook(item as RadioButton);     return ((IList)_List).Add(item);       }
            /// <summary>
            /// Routes through the public Remove so the removed button is unhooked before it leaves
            /// the list.
            /// </summary>
            void IList.Remove(object item) {                                       Remove(item);               }
            bool IList.IsFixedSize         { get { return ((IList)_List).IsFixedSize;   } }
            void ICollection.CopyTo(Array array, int index)    { ((ICollection)_List).CopyTo(array, index); }
            object ICollection.SyncRoot    { get { return ((ICollection)_List).SyncRoot;        } }
            bool ICollection.IsSynchronized{ get { return ((ICollection)_List).IsSynchronized;  } }
            public int Count               { get { return _List.Count;                          } }
            public bool IsReadOnly         { get { return false;                                 } }
            public bool Contains(object item)                  { return _List.Contains(item); }
            public void CopyTo(object[] array, int arrayIndex) {        _List.CopyTo(array, arrayIndex); }
            public int  IndexOf(object item)                   { return _List.IndexOf(item); }
            public void Insert (int index, object item)        {        _List.Insert (index, item); Hook(item as RadioButton); }
            public void RemoveAt(int index)                    { UnhookAt(index);        _List.RemoveAt(index); }
            public object this[int index]
            {
                get { return _List[index]; }
                // The old item is unhooked before it is replaced, so a button swapped out no
                // longer moves the selection.
                set { UnhookAt(index);        _List[index] = value;                 Hook(value as RadioButton); }
            }
            public void Add(object item) {        _List.Add(item);                  Hook(item as RadioButton); }
            /// <summary>
            /// Every button is unhooked before the list empties. Otherwise the removed buttons keep
            /// their handlers and keep a reference to this collection.
            /// </summary>
            public void Clear()              { foreach (object b in _List) Unhook(b as RadioButton);               _List.Clear(); }
            public bool Remove(object item)
            {
                int index = _List.IndexOf(item);
                if (index < 0)  return false;
                Unhook(_List[index] as RadioButton);
                _List.RemoveAt(index);
                return true;
            }
            public   IEnumerator<object> GetEnumerator() { return _List.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator()      { return _List.GetEnumerator(); }

            /// <summary>
            /// An out-of-range index is skipped here so that the inner list itself throws the
            /// ArgumentOutOfRangeException.
            /// </summary>
            private void     UnhookAt(int index)                { if (index >= 0 && index < Count)  Unhook(_List[index] as RadioButton); }
            private void     Hook  (RadioButton b)       { if (b != null)  b.PreviewKeyDown += b_PreviewKeyDown; }
            private void     Unhook(RadioButton b)       { if (b != null)  b.PreviewKeyDown -= b_PreviewKeyDown; }
            /// <summary>
            /// Only Down and Up are handled. Handled is true only when the check actually moved, so
            /// at either end the key keeps its default behaviour.
            /// </summary>
            private void b_PreviewKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Down)   e.Handled = MoveNext();
                if (e.Key == Key.Up  )   e.Handled = MovePrevious();
            }
            /// <summary>
            /// Checks the first RadioButton after the checked one, skipping other items. If nothing
            /// is checked or the last button is checked, it returns false.
            /// </summary>
            private bool MoveNext()
            {
                bool NextIsSelected = false;
                foreach (var o in _List)
                {
                    var b = o as RadioButton;
                    if (b == null)  continue;
                    if (NextIsSelected)     { b.IsChecked = true;  b.Focus();  return true; }
                    if (b.IsChecked == true)  NextIsSelected = true;
                }
                return false;
            }
            /// <summary>
            /// With A, B and C where C is checked, Up checks B. If A is checked, nothing precedes
            /// it and false is returned.
            /// </summary>
            private bool MovePrevious()
            {
                RadioButton PreviousButton = null;
                foreach (var o in _List)
                {
                    var b = o as RadioButton;
                    if (b == null)  continue;
                    if (b.IsChecked == true)  // Intentionally check this way instead of negating, as a "can't happen" defense
                    {
                        if (PreviousButton == null)   continue;
                        PreviousButton.IsChecked = true;  PreviousButton.Focus();  return true;
                    }
                    PreviousButton = b;
                }
                return false;
            }
            private List<object>   _List = new List<object>();
        }
        private int _serial;
        private Collection   _Items = new Collection();
        /// <summary>
        /// The serial is fixed before InitializeComponent, so GroupName is valid from construction
        /// on.
        /// </summary>
        public RadioButtonGroup() { _serial = ++NextSerial;  InitializeComponent(); }
    }
}
