/*
 * Code-behind for the reports view, which sets a ReportsUiVM as its DataContext and passes clicks
 * and expander events to it. The copy handlers put one report, all reports of a product, or
 * everything on the clipboard through the view model. Clicking a knowledge-base link opens that
 * entry directly when there is one, or a context menu to choose from when there are several.
 * Mouse-wheel input on a tree is raised again on the tree's parent, and left clicks on the tree
 * are consumed so that only underlined link text reacts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for ReportsUi.xaml
    /// </summary>
    public partial class ReportsUi : UserControl
    {
        /// <summary>
        /// Null if DataContext has been replaced by something other than a ReportsUiVM.
        /// </summary>
        public ReportsUiVM ViewModel
        {
            get
            {
                return DataContext as ReportsUiVM;
            }
        }

        public ReportsUi()
        {
            InitializeComponent();

            // The view model receives this control so it can work on the view.
            DataContext = new ReportsUiVM(this);
        }

        /// <summary>
        /// Copy Reports to clipboard
        /// </summary>
        /// <param name="tag"></param>
        private void CopyReportsToClipboard(object tag)
        {
            // A ReportModel tag means the copy takes every report of its parent product. Any other
            // tag is treated as a ProductModel.
            if (tag is ReportModel)
            {
                var reportModel = tag as ReportModel;
                ViewModel.CopyReportModelListToClipboard(reportModel.Parent.ReportList);
            }
            else
            {
                var  productModel = tag as ProductModel;
                ViewModel.CopyReportModelListToClipboard(productModel.ReportList);
            }
        }

        /// <summary>
        /// Copy all reports for a product to the clipboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyProductReportAll_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as MenuItem).Tag;
            // Same tag rule as CopyReportsToClipboard: a report copies its parent's whole list,
            // and anything else is taken as a ProductModel.
            if (tag is ReportModel)
            {
                var reportModel = tag as ReportModel;
                ViewModel.CopyReportModelListToClipboard(reportModel.Parent.ReportList);
            }
            else
            {
                var productModel = tag as ProductModel;
                ViewModel.CopyReportModelListToClipboard(productModel.ReportList);
            }
        }

        private void CopyReportAll_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CopyReportAll();
        }

        /// <summary>
        /// Copy report to clipboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyReport_Click(object sender, RoutedEventArgs e)
        {
            // Wraps the single report in a one-item list so it goes through the same list-copy
            // path.
            ViewModel.CopyReportModelListToClipboard(new List<ReportModel>() { ((sender as MenuItem).Tag as ReportModel) });
        }

        /// <summary>
        /// Open up the report
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rpt_Expanded(object sender, RoutedEventArgs e)
        {
            ViewModel.Rpt_Expanded(sender as Expander);
        }

        private void Image_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.CopyReportModelListToClipboard(new List<ReportModel>() { (sender as Image).Tag as ReportModel });
            // Handled keeps the click on the copy image from also reaching the element underneath.
            e.Handled = true;
        }

        private void KB_TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The list comes straight from a RptTestSection, or is copied from a ReportModel's
            // KbList. It stays null for any other DataContext.
            List<RptKb> rptKbList = null;
            FrameworkElement fe = sender as FrameworkElement;
            if (fe.DataContext is RptTestSection)
            {
                rptKbList = (fe.DataContext as RptTestSection).RptKbList;
            }
            else if (fe.DataContext is ReportModel)
            {
                rptKbList = new List<RptKb>((fe.DataContext as ReportModel).KbList);
            }

            // Zero entries does nothing and one entry opens that entry at once. Two or more, or a
            // null list, opens the element's context menu anchored to it. For example, a section
            // with 3 KB entries shows the menu.
            if (rptKbList != null && rptKbList.Count < 2)
            {
                if (rptKbList.Count == 1)
                {
                    new RptKbClicked(rptKbList[0]).Display();
                }
            }
            else
            {
                fe.ContextMenu.PlacementTarget = fe;
                fe.ContextMenu.IsOpen = true;
            }
        }

        private void KB_ContextMenu_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the clicked TextBlock inside the menu, and its Tag carries the
            // RptKb to open.
            TextBlock tb = e.OriginalSource as TextBlock;
            if (tb != null)
            {
                new RptKbClicked(tb.Tag as RptKb).Display();
            }
        }

        private void Details_Expanded(object sender, RoutedEventArgs e)
        {
            ViewModel.Details_Expanded((sender as Expander).Tag as ReportModel);
        }

        private void Details_Collapsed(object sender, RoutedEventArgs e)
        {
            ViewModel.Details_Collapsed((sender as Expander).Tag as ReportModel);
        }

        private void TreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //set this to true, so that the default control actions are not executed.
            e.Handled = true;

            // Because Handled is already set, the TreeView's default click behaviour never runs.
            // Only underlined TextBlocks clicked inside it are forwarded to the KB handler, once
            // for each underline decoration.
            if (e.Source is TreeView)
            {
                if (e.OriginalSource is TextBlock)
                {
                    foreach (var decoration in (e.OriginalSource as TextBlock).TextDecorations)
                    {
                        if (decoration.Location == TextDecorationLocation.Underline)
                        {
                            KB_TextBlock_PreviewMouseLeftButtonDown(e.OriginalSource, e);
                        }
                    }
                }
            }
        }

        private void TreeView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            // A copy of the event is raised as MouseWheelEvent on the tree's parent, so the
            // enclosing container scrolls instead of the tree.
            var mouseWheelEventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            mouseWheelEventArgs.RoutedEvent = UIElement.MouseWheelEvent;
            mouseWheelEventArgs.Source = sender;

            //Fire the WheelEvent 
            var parentLV = ((TreeView)sender).Parent as UIElement;
            parentLV.RaiseEvent(mouseWheelEventArgs);
        }

        private void KB_ContextMenu_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContextMenu cm = sender as ContextMenu;
            bool? result = null;
            try
            {
                result = cm.IsOpen;
            }
            catch (Exception) { }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // FindResource throws if the "TabReportStatusColor" style cannot be found.
            ViewModel.CreateGrid(sender as Grid, this.FindResource("TabReportStatusColor") as Style);
        }

        private void Filter_Clicked(object sender, RoutedEventArgs e)
        {
            // The filter logic lives in the view model.
            ViewModel.FilterClicked();
        }
    }
}
