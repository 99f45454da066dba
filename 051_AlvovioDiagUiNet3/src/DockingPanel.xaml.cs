using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for DockingPanel.xaml
    /// </summary>
    public partial class DockingPanel : UserControl
    {
        public DockingPanel()
        {
            InitializeComponent();
        }

        public DockingPanel(DockingTabGroup child)
        {
            InitializeComponent();
            this.Content = child;
        }
        
        public IEnumerable<DockingTabItem> Tabs
        {
            get
            {
                // Content is a single tab group, a split pane or null; anything else yields no
                // tabs.
                if (this.Content is DockingTabGroup)
                {
                    DockingTabGroup group = this.Content as DockingTabGroup;

                    if (group.Tabs != null)
                    {
                        foreach (DockingTabItem tab in group.Tabs)
                        {
                            yield return tab;
                        }
                    }
                }
                else if (this.Content is SplitPane)
                {
                    SplitPane split = this.Content as SplitPane;

                    foreach (DockingTabItem tab in split.Tabs)
                    {
                        yield return tab;
                    }
                }
            }
        }

        public IEnumerable<DockingTabGroup> TabGroups
        {
            get
            {
                if (this.Content is DockingTabGroup)
                {
                    DockingTabGroup group = this.Content as DockingTabGroup;

                    if (group != null)
                    {
                        yield return group;
                    }
                }
                else if (this.Content is SplitPane)
                {
                    SplitPane split = this.Content as SplitPane;

                    foreach (DockingTabGroup group in split.TabGroups)
                    {
                        yield return group;
                    }
                }
            }
        }

        /// <summary>
        /// Add a tab to the currently active tab group
        /// If no tab group exists, create one first.
        /// Mark the tab as active.
        /// </summary>
        /// <param name="tab"></param>
        public void AddTab(DockingTabItem tab)
        {
            // The new tab goes to the group holding the active tab, then to the first group, and
            // only when there is no group at all is one created and made the whole content.
            DockingTabGroup active_group = GetActiveTabGroup();
            if (active_group == null)
            {
                active_group = GetFirstTabGroup();
            }

            if (active_group == null)
            {
                active_group = new DockingTabGroup();
                this.Content = active_group;
            }

            active_group.AddTab(tab);
            
            // SetActiveItem clears every other tab's active flag, so exactly one tab is active
            // afterwards and ActiveTabChanged is raised.
            SetActiveItem(tab);
        }

        /// <summary>
        /// Remove all tabs except pinned tabs
        /// </summary>
        public void RemoveUnpinnedTabs(DockingTabItem except_tab = null)
        {
            _RemoveUnpinnedTabs(except_tab);
        }

        /// <summary>
        /// Remove all tabs except pinned tabs
        /// </summary>
        /// <returns>DockingPanel if anything to show, else null</returns>
        internal DockingPanel _RemoveUnpinnedTabs(DockingTabItem except_tab = null)
        {
            if (this.Content is DockingTabGroup)
            {
                // Whatever the group returns replaces the content; a null result leaves this panel
                // empty, which the return below reports to the caller.
                this.Content = (this.Content as DockingTabGroup).RemoveUnpinnedTabs(except_tab);
            }
            else if (this.Content is SplitPane)
            {
                // A split pane may hand back a single remaining panel, a different element or
                // null, so the content is always reassigned from its result.
                this.Content = (this.Content as SplitPane).RemoveUnpinnedTabs(except_tab);
            }

            // Returning null tells a parent split pane that this panel has nothing left to show
            // and can be dropped.
            return (this.Content == null) ? null : this;
        }

        /// <summary>
        /// Close this tab and remove it from display
        /// </summary>
        /// <param name="tab"></param>
        public void CloseTab(DockingTabItem tab)
        {
            // A tab lives in one group, so the search stops at the first group that reports it
            // removed it.
            foreach (DockingTabGroup group in TabGroups)
            {
                if (group.RemoveTab(tab, true))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Close all tabs (including pinned) except this one
        /// </summary>
        /// <param name="except_tab">Tab to keep</param>
        public void CloseAllTabsExcept(DockingTabItem except_tab)
        {
            // Tabs is enumerated lazily from the live tree, so only pin state is changed here and
            // removal happens after the loop.
            foreach (DockingTabItem tab in Tabs)
            {
                // Unpin everything else.
                if (!object.ReferenceEquals(tab, except_tab))
                {
                    tab.Pinned = false;
                }
            }

            // Pinned tabs survive RemoveUnpinnedTabs, so every other tab is unpinned first to make
            // this close all of them, pinned or not.
            RemoveUnpinnedTabs(except_tab);
        }

        /// <summary>
        /// Close all tabs in this panel. Note that extension points are not consulted.
        /// </summary>
        public void CloseAllTabs()
        {
            // Every tab is notified and has its content cleared before the tree is dropped, but no
            // handler can veto the close.
            foreach (DockingTabItem tab in Tabs)
            {
                OnTabClosing(tab);
            }

            // Dropping the root discards every group and split at once instead of removing tabs
            // one by one.
            this.Content = null;
        }

        /// <summary>
        /// Returns true if this panel contains no tabs. This does NOT imply that
        /// the panel contains a tab group.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Returning at the first tab avoids enumerating the whole tree.
                foreach (DockingTabItem tab in Tabs)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns the active tab of this panel, or null if there is none.
        /// </summary>
        public DockingTabItem ActiveTab
        {
            get
            {
                foreach (DockingTabItem tab in Tabs)
                {
                    if (tab.IsActiveTab)
                    {
                        return tab;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Makes the specified tab current as well as raising the event
        /// </summary>
        /// <param name="tab"></param>
        public void ActivateTab(DockingTabItem tab)
        {
            // The first group that owns the tab activates it and ends the search.
            foreach (DockingTabGroup group in TabGroups)
            {
                if (group.ActivateTab(tab))
                {
                    break;
                }
            }
        }

        internal void SetActiveItem(DockingTabItem tab)
        {
            // Flags are cleared across all groups, not only the group holding the tab, so the
            // panel never has two active tabs.
            foreach (DockingTabItem other_tab in Tabs)
            {
                other_tab.IsActiveTab = false;
            }

            tab.IsActiveTab = true;

            OnActiveTabChanged(tab);
        }

        #region Multiple Tab Groups

        /// <summary>
        /// Returns true if this docking panel contains more than one tab
        /// </summary>
        internal bool HasMultipleTabs
        {
            get
            {
                // Counting stops at two, so the tree is not walked past the second tab.
                int count = 0;
            
                foreach(DockingTabItem tab in Tabs)
                {
                    ++count;
                    if (count > 1)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Adds a new tab group to this docking panel
        /// </summary>
        /// <param name="tab"></param>
        internal void AddTabGroup(DockingTabItem tab, Orientation orientation = Orientation.Vertical)
        {
            if (this.Content == null)
            {
                this.Content = new DockingTabGroup(tab);
            }
            else if (this.Content is DockingTabGroup)
            {
                DockingTabGroup existing_group = this.Content as DockingTabGroup;

                // The group is detached from this panel before being wrapped, because a WPF
                // element can have only one logical parent and the new panel could not take it as
                // content otherwise.
                this.Content = null;

                DockingPanel left = new DockingPanel(existing_group);

                SplitPane split = SplitPane.Create(orientation);

                // The existing group comes first, so the new tab group always appears after it, to
                // the right or below depending on orientation.
                split.AddPanes(left, new DockingPanel(new DockingTabGroup(tab)));
                this.Content = split;
            }
            else if (this.Content is SplitPane)
            {
                (this.Content as SplitPane).AddTabGroup(tab, orientation);
            }
        }

        /// <summary>
        /// Closes the parent SplitPane if this docking panel is one of a pair of split panes and the given
        /// tab group is the last one in the panel.
        /// </summary>
        /// <param name="group"></param>
        internal void CloseTabGroup(DockingTabGroup group)
        {
            // This panel sits inside an intermediate element of a split pane, so the split pane is
            // found two parents up.
            FrameworkElement parent = this.Parent as FrameworkElement;
            // A panel with no framework element parent is left untouched.
            if (parent != null)
            {
                DependencyObject super = parent.Parent;

                if (super is HorizontalSplitPane)
                {
                    (super as HorizontalSplitPane).ClosePanel(this);
                }
                else if (super is VerticalSplitPane)
                {
                    (super as VerticalSplitPane).ClosePanel(this);
                }
                else
                {
                    // Not inside a split pane, so the panel has nowhere to collapse into and
                    // simply empties itself.
                    this.Content = null;
                }
            }
        }

        /// <summary>
        /// Returns true if the given tab group is the first tab group
        /// </summary>
        /// <param name="group">The tab group - must not be null</param>
        internal bool IsFirstTabGroup(DockingTabGroup group)
        {
            return object.ReferenceEquals(group, GetFirstTabGroup());
        }

        /// <summary>
        /// Returns true if the given tab group is the last tab group
        /// </summary>
        /// <param name="group">The tab group - must not be null</param>
        internal bool IsLastTabGroup(DockingTabGroup group)
        {
            return object.ReferenceEquals(group, GetLastTabGroup());
        }
        
        /// <summary>
        /// Gets the active tab group.
        /// </summary>
        /// <returns></returns>
        private DockingTabGroup GetActiveTabGroup()
        {
            foreach (DockingTabGroup group in TabGroups)
            {
                // The first group containing an active tab wins; if no tab is active, null is
                // returned.
                foreach (DockingTabItem tab in group.Tabs)
                {
                    if (tab.IsActiveTab)
                    {
                        return group;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the first tab group within this docking panel
        /// </summary>
        /// <returns></returns>
        private DockingTabGroup GetFirstTabGroup()
        {
            foreach (DockingTabGroup group in TabGroups)
            {
                return group;
            }

            return null;
        }

        /// <summary>
        /// Gets the last tab group within this docking panel
        /// </summary>
        /// <returns></returns>
        private DockingTabGroup GetLastTabGroup()
        {
            // Stays null when there are no groups, so IsLastTabGroup is then true only for a null
            // group.
            DockingTabGroup last_tab_group = null;

            foreach (DockingTabGroup group in TabGroups)
            {
                last_tab_group = group;   // last one found so far
            }

            return last_tab_group;
        }

        #endregion
        
        #region Extension points 

        /// <summary>
        /// Removes the contained content from this panel and returns it.
        /// </summary>
        internal object Detach()
        {
            // The caller takes ownership of the content; this panel is left empty so the content
            // can be reparented elsewhere.
            object content = this.Content;
            this.Content = null;
            return content;
        }

        #region Extension points - TabClosing

        public event DockingTabEventHandler TabClosing;

        public delegate void DockingTabEventHandler(object sender, DockingTabEventArgs e);
        public class DockingTabEventArgs : EventArgs
        {
            public DockingTabItem Tab { get; set; }
        }

        internal void OnTabClosing(DockingTabItem tab)
        {
            // The handler is copied first so a subscriber removed on another thread cannot leave
            // it null between the check and the call.
            DockingTabEventHandler handler = TabClosing;
            if (handler != null)
            {
                // Handlers run before the content is cleared, so they can still read the tab's
                // content.
                handler(this, new DockingTabEventArgs { Tab = tab });
            }

            // Dispose of the content
            tab.TabContent = null;

            // A closing active tab leaves no active tab, so listeners are told the active tab is
            // now null.
            if (tab.IsActiveTab)
            {
                OnActiveTabChanged(null);
            }
        }

        #endregion
        #region Extension points - TabPinChanged


        public event DockingTabChangeEventHandler TabPinChanged;

        public delegate void DockingTabChangeEventHandler(object sender, DockingTabEventArgs<bool> e);
        /// <summary>
        /// Adds the new value for change events; TabPinChanged uses it with bool for the new pin
        /// state.
        /// </summary>
        public class DockingTabEventArgs<T> : DockingTabEventArgs
        {
            public T NewState { get; set; }
        }

        internal void OnTabPinChanged(DockingTabItem tab, bool new_value)
        {
            DockingTabChangeEventHandler handler = TabPinChanged;
            if (handler != null)
            {
                handler(this, new DockingTabEventArgs<bool> { Tab = tab, NewState = new_value });
            }
        }

        #endregion
        #region Extension points - ActiveTabChanged

        public event DockingTabEventHandler ActiveTabChanged;

        internal void OnActiveTabChanged(DockingTabItem tab)
        {
            DockingTabEventHandler handler = ActiveTabChanged;
            if (handler != null)
            {
                handler(this, new DockingTabEventArgs { Tab = tab });
            }
        }

        #endregion
        #endregion 
    }
}
