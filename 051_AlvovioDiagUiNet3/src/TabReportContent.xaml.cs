/*
 * Code-behind for the report tab. It forwards expander, grid, copy and visibility events to
 * TabReportContentViewModel and handles clicks on knowledge-base article links itself. On load it
 * replaces a TabReportModel DataContext with a view model built from this control and its Tag. The
 * handlers that use ViewModel depend on that replacement having happened. An article link opens
 * directly when there is exactly one article; otherwise it shows the element's context menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using System.Collections.Generic;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class TabReportContent : UserControl
    {
        TabReportContentViewModel ViewModel { get { return (DataContext as TabReportContentViewModel); } }

        public TabReportContent()
        {
            InitializeComponent();
        }
        
        #region EventHandlers

        /// <summary>
        /// With exactly one article, that article is opened. With none, nothing happens. With two
        /// or more, or with an unrecognized DataContext (which leaves the list null), the element's
        /// context menu is opened.
        /// </summary>
        private void KB_TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            List<RptKb> rptKbList = null;
            FrameworkElement textBlock = sender as FrameworkElement;
            if (textBlock.DataContext is RptTestSection) rptKbList = (textBlock.DataContext as RptTestSection).RptKbList;
            else if (textBlock.DataContext is ReportModel) rptKbList = new List<RptKb>((textBlock.DataContext as ReportModel).KbList);
            if ((rptKbList != null) && (rptKbList.Count < 2))
            {
                if (rptKbList.Count == 1)
                    new RptKbClicked(rptKbList[0]).Display();
            }
            else
            {
                textBlock.ContextMenu.PlacementTarget = textBlock;
                textBlock.ContextMenu.IsOpen = true;
            }
        }

        private void KB_ContextMenu_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenu contextMenu = sender as ContextMenu;
            {
                try
                {
                    var isOpen = contextMenu.IsOpen;
                }
                catch (Exception) { }
            }
        }

        private void KB_ContextMenu_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked menu TextBlock is expected to carry its RptKb in Tag.
            TextBlock textBlock = e.OriginalSource as TextBlock;
            if (textBlock != null)
                new RptKbClicked(textBlock.Tag as RptKb).Display();
        }

        void Rpt_Expanded(object sender, RoutedEventArgs e)
        {
            ViewModel.Rpt_Expanded(sender as Expander);
        }

        void Details_Expanded(object sender, RoutedEventArgs e)
        {
            ViewModel.Details_Expanded((sender as Expander).Tag as ReportModel);
        }

        void Details_Collapsed(object sender, RoutedEventArgs e)
        {
            ViewModel.Details_Collapsed((sender as Expander).Tag as ReportModel);
        }
        
        void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.CreateGrid(sender as Grid, FindResource("TabReportStatusColor") as Style);
        }

        void CopyReport_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CopyReport((sender as MenuItem).Tag as ReportModel);
        }

        void CopyProductReportAll_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).Tag is ReportModel)
                ViewModel.CopyProductReportAll((sender as MenuItem).Tag as ReportModel);
            else
                ViewModel.CopyProductReportAll((sender as MenuItem).Tag as ProductModel);
        }

        void CopyReportAll_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CopyReportAll();
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // An exact type match is required. After the replacement the DataContext is the view
            // model, so a later Loaded does not rebuild it.
            if (DataContext != null && (DataContext.GetType().Equals(typeof(TabReportModel))))
            {
                DataContext = new TabReportContentViewModel(this, Tag as TabReportModel);
            }
        }
        
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The new value of IsVisible is a bool; before the view model exists, the change is
            // ignored.
            if (ViewModel != null)
                ViewModel.IsVisible((bool)e.NewValue);
        }

        private void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every left click in the tree is marked handled. Only underlined TextBlocks act as
            // article links, and the link handler runs once for each underline decoration found.
            e.Handled = true;
            if (e.Source is TreeView)
                if (e.OriginalSource is TextBlock)
                {
                    var textBlock = e.OriginalSource as TextBlock;
                    foreach (TextDecoration td in textBlock.TextDecorations)
                    {
                        if (td.Location == TextDecorationLocation.Underline)
                            KB_TextBlock_PreviewMouseLeftButtonDown(e.OriginalSource, e);
                    }
                }
        }

        private void TreeView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The tree swallows the wheel event and raises a copy on its parent, so scrolling
            // continues at the parent instead of stopping at the tree.
            e.Handled = true;
            MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            var parent = (sender as Control).Parent as UIElement;
            parent.RaiseEvent(eventArg);
        }

        private void Image_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the image copies that report; the event is marked handled so it goes no
            // further.
            ViewModel.CopyReport((sender as Image).Tag as ReportModel);
            e.Handled = true;
        }
    }

    #endregion EventHandlers
}
