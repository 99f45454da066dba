/*
 * Builds the File menu from one static list of items created once per process, so every FileMenu
 * shares the same item objects and their state. Save stays disabled until EnableSaveMenu is
 * called; that call also decides whether Upload is enabled, from whether the current report has a
 * temp file. The three product display items set UiProperties.Current.UiProductDisplayMode and
 * show their check mark through a binding on that same property. Each FileMenu constructor shows
 * or hides those three items by ApplicationSettings.HasUIChoice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Help.UI;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Alvovio.Help.Settings;
using Alvovio.Help.Pings;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net3
{
    class FileMenu : SdMenuItem
    {
        private static SdMenuItem _SaveReport;
        private static SdMenuItem _UploadReport;
        private static SdMenuItem _UiShowConsumerProducts, _UiShowEnterpriseProducts, _UiShowAllProducts;

        private static List<SdMenuItem> m_items;

        static FileMenu()
        {
            _SaveReport = new SdMenuItem("SaveReport_LT", new SdAction(SaveReport))
            {
                IsEnabled = false,
                VisibleForReportFileStatuses = OpenReportFileStatus.ReportScanned,
            };

            _UploadReport = new SdMenuItem("UploadReport_LT", new SdAction(UploadReport))
            {
                VisibleForReportFileStatuses = OpenReportFileStatus.ReportSaved,
            };

            _UiShowConsumerProducts = new UiModeMenuItem("UiShowConsumerProducts_LT", ProductBrand.Consumer);
            _UiShowEnterpriseProducts = new UiModeMenuItem("UiShowEnterpriseProducts_LT", ProductBrand.Enterprise);
            _UiShowAllProducts = new UiModeMenuItem("UiShowAllProducts_LT", ProductBrand.Both);

            m_items = new List<SdMenuItem>
            {
                _SaveReport,
                _UploadReport,
                new SdMenuItem("OpenReport_LT", new SdAction(OpenReport)),
                null, // separator
                _UiShowConsumerProducts,
                _UiShowEnterpriseProducts,
                _UiShowAllProducts,
                new SdMenuItem("Close_LT", new SdAction(() => Application.Current.MainWindow.Close()))
            };
        }

        public FileMenu()
            : base("File_LT", m_items)
        {
            // Because the items are static, this sets their visibility for every File menu, not
            // only this one.
            bool has_uichoice = (ApplicationSettings.HasUIChoice());
            _UiShowConsumerProducts.IsVisible = has_uichoice;
            _UiShowEnterpriseProducts.IsVisible = has_uichoice;
            _UiShowAllProducts.IsVisible = has_uichoice;
        }

        internal static void EnableSaveMenu()
        {
            _SaveReport.IsEnabled = true;
            SetUploadMenuState();
        }

        private static void SetUploadMenuState()
        {
            // With no Sdb, or a null FileNameInTemp, Upload stays disabled.
            _UploadReport.IsEnabled = (App.Current.Sdb != null) && (App.Current.Sdb.FileNameInTemp != null);
        }

        private static void SaveReport()
        {
            BrileRoUi3.Current.AddSavePage();
            BrileRoUi3.Current.Navigate("SaveReport_LT", null);
        }

        private static void UploadReport()
        {
            // An opened report is sent as it is; a live session is saved first, where the save page
            // saves it, and that file is sent.
            string report = App.Current.Sdb.FileNameOriginal;
            // The third argument true marks the opened report as already saved; a null or empty
            // FileNameOriginal falls to a path in the default save folder named by
            // GetSaveFilename.
            var ul = !string.IsNullOrEmpty(report) ? new SfdcUploadWindowVM(report, null, true)
                : new SfdcUploadWindowVM(System.IO.Path.Combine(BrileRo.DefaultSaveFolder, App.Current.GetSaveFilename()), null);
            ul.ShowDialog();
        }

        private static void OpenReport()
        {
            string file;

            // When ShowOpenDialog returns false no file is opened.
            if (OpenReportFile.ShowOpenDialog(out file))
            {
                new OpenReportFile().OpenFile(file, false);
            }
        }
    }

    /// <summary>
    /// Menu item that selects one ProductBrand as the display mode; choosing it sets the shared
    /// mode, and its check mark follows that mode.
    /// </summary>
    class UiModeMenuItem : SdMenuItem
    {
        private ProductBrand _Brand;

        public UiModeMenuItem(string ltid, ProductBrand brand)
        {
            _Brand = brand;
            Name = ltid;
            Command = new RelayCommand((o) =>
                {
                    UiProperties.Current.UiProductDisplayMode = _Brand;
                });
            // One-way binding with _Brand as converter parameter, so the check mark follows
            // UiProductDisplayMode even when the mode is changed elsewhere, and the three items
            // behave as one choice.
            BindingOperations.SetBinding(this, IsCheckedProperty, new Binding("UiProductDisplayMode")
            {
                Source = UiProperties.Current,
                Mode = BindingMode.OneWay,
                Converter = new EqualityConverter(),
                ConverterParameter = _Brand
            });
        }
    }
}
