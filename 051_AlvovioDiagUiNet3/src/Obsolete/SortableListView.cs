/*
 * Sorts a GridView ListView when a column header is clicked. The first click on a header sorts
 * ascending and each later click on that same header flips the direction. The clicked header's
 * template shows an up or down arrow from the owning UserControl's resources, and the previous
 * header's arrow is cleared. The sort property is either the column's display binding path or,
 * when a header-to-property map is given, the property mapped from the header's text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Ui.Net3.Obsolete { // old spe
    public class SortableListView {
        UserControl _UserControl;
        ListView _ListView;
        List<MapHeaderProperty> _MapHeaderProperties;
        /// <summary>
        /// These two fields carry the last sort between clicks and drive both the direction toggle
        /// and the arrow removal; they start as no header and Ascending.
        /// </summary>
        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// The map may be null, which switches the handler to the binding-path mode.
        /// </summary>
        public SortableListView(UserControl userControl, ListView listView, List<MapHeaderProperty> mapHeaderProperties) {
            this._UserControl = userControl;
            this._ListView = listView;
            this._MapHeaderProperties = mapHeaderProperties;
        }

        public SortableListView(UserControl userControl, ListView listView)
            : this(userControl, listView, null) { }

        /// <summary>
        /// This must be attached to the header click event. Padding headers and check-box headers
        /// are ignored. The steps run in a set order: the arrow on the old header is removed while
        /// _lastHeaderClicked still holds it, so the field is updated only after
        /// RemoveArrowLastHeader.
        /// </summary>
        public void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e) {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding) {
                if (headerClicked.Column.Header is CheckBox)
                    return;
                ListSortDirection direction = SortDirection(headerClicked);
                string clickedHeaderName;
                // Without a map the column's display binding path is the sort property, so every
                // sortable column needs a DisplayMemberBinding; with a map the header text (a
                // GridViewColumnLT's text id) is looked up instead.
                if (_MapHeaderProperties == null)
                    clickedHeaderName = (headerClicked.Column.DisplayMemberBinding as Binding).Path.Path;
                else if (headerClicked.Column is GridViewColumnLT)
                    clickedHeaderName = ((GridViewColumnLT)headerClicked.Column).HeaderLT.Id;
                else
                    clickedHeaderName = headerClicked.Column.Header is TextBlock ? ((TextBlock)headerClicked.Column.Header).Text : headerClicked.Column.Header as string;
                Sort(clickedHeaderName, direction);
                SetHeaderTemplate(headerClicked, direction);
                RemoveArrowLastHeader(headerClicked); // remove last arrowed header
                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        /// <summary>
        /// Returns Ascending for a header other than the last one clicked. For the same header it
        /// flips the direction, so clicking one column three times gives Ascending, Descending,
        /// Ascending.
        /// </summary>
        private ListSortDirection SortDirection(GridViewColumnHeader headerClicked) {
            if (headerClicked != _lastHeaderClicked) {
                return ListSortDirection.Ascending;
            }
            else {
                if (_lastDirection == ListSortDirection.Descending) {
                    return ListSortDirection.Ascending;
                }
                else {
                    return ListSortDirection.Descending;
                }
            }
        }

        /// <summary>
        /// The templates are read by key from the UserControl's Resources; a missing key or a
        /// non-template value sets a null header template.
        /// </summary>
        private void SetHeaderTemplate(GridViewColumnHeader headerClicked, ListSortDirection direction) {
            if (direction == ListSortDirection.Ascending) {
                headerClicked.Column.HeaderTemplate = _UserControl.Resources["HeaderTemplateArrowUp"] as DataTemplate;
            }
            else {
                headerClicked.Column.HeaderTemplate = _UserControl.Resources["HeaderTemplateArrowDown"] as DataTemplate;
            }
        }

        /// <summary>
        /// Only a different previous header is cleared, because the clicked header has just
        /// received its new arrow and must keep it.
        /// </summary>
        private void RemoveArrowLastHeader(GridViewColumnHeader headerClicked) {
            if (_lastHeaderClicked != null) {
                if (_lastHeaderClicked != headerClicked) {
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }
            }
        }

        /// <summary>
        /// Works on the default collection view of the ItemsSource, so the sort order is shared by
        /// anything else bound to that same source. All existing sort descriptions are replaced by
        /// one, which gives single-column sorting. Nothing happens when there is no view.
        /// </summary>
        private void Sort(string clickedHeaderName, ListSortDirection direction) {
            ICollectionView view = CollectionViewSource.GetDefaultView(_ListView.ItemsSource);
            if (view != null) {
                MapHeaderProperty mhp = null;
                SortDescription sd = new SortDescription(clickedHeaderName, direction);
                if (_MapHeaderProperties != null) {
                    // A map entry matches when its Header.Text equals the clicked name exactly.
                    // Without a match, the clicked name itself is used as the property name.
                    mhp = _MapHeaderProperties.Find(p => p != null && p.Header != null && p.Header.Text != null && p.Header.Text.Equals(clickedHeaderName));
                    if (mhp != null) {
                        sd = new SortDescription(mhp.PropertyName, direction);
                    }
                }
                if (view.SortDescriptions != null) {
                    view.SortDescriptions.Clear();
                    view.SortDescriptions.Add(sd);
                }
                view.Refresh();
            }
        }
    }
}
