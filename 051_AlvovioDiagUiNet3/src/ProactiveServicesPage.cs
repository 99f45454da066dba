/*
 * Wraps a Proactive Services Document as a navigation page. The constructor loads the document
 * into a PsFlowDoc, exposes that object's FlowDocument through FlowDocSource, and sets a
 * ProactiveServicesPageUi bound to this object as the page content. WordDocCmd asks for a company
 * name, then a save path, and hands the document to the application's PsWordDoc writer together
 * with a display context. The static save methods differ only in that context. The button
 * properties combine whether a document and a writer exist with whether DetailReportButtonCmd
 * returns a command.
 */
using System;
using System.Windows.Documents;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Display = Alvovio.Diag.Framework.PsDoc.Display;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// This contains the new style Proactive services View
    /// </summary>
    public class ProactiveServicesPage : NavBarPage
    {
        private ProactiveServicesPageUi _Ui;

        private Document _PsDoc;

        private PsFlowDoc _Document;

        /// <summary>
        /// Virtual and null here, which keeps the detail report button hidden through
        /// IsDetailReportButtonVisible unless an override returns a command.
        /// </summary>
        public virtual ICommand DetailReportButtonCmd
        {
            get
            {
                return null;
            }
        }

        private bool _IsDetailReportButtonEnabled;

        public bool IsDetailReportButtonEnabled
        {
            get
            {
                return _IsDetailReportButtonEnabled;
            }
            set
            {
                _IsDetailReportButtonEnabled = value;
                OnPropertyChanged("IsDetailReportButtonEnabled");
            }
        }

        private string _DetailReportButtonTitle = "BeginConfigurationReview_LT";
        /// <summary>
        /// The default is "BeginConfigurationReview"
        /// </summary>
        public string DetailReportButtonTitle
        {
            get
            {
                return _DetailReportButtonTitle;
            }
            set { }
        }

        public ProactiveServicesPage(string name, Document doc)
        {
            Name = name;
            // ReloadDocument runs before the view is created, so FlowDocSource is already set when
            // the DataContext is assigned and the first binding pass reads it.
            ReloadDocument(doc);
            _Ui = new ProactiveServicesPageUi();
            _Ui.DataContext = this;
            this.PageContent = _Ui;
            DetailReportButtonTitle = "CreateDetailReport_LT";
        }

        /// <summary>
        /// A null doc clears _PsDoc but keeps any earlier PsFlowDoc and FlowDocSource, so IsEmpty
        /// stays false if a document had been loaded before.
        /// </summary>
        protected void ReloadDocument(Document doc)
        {
            _PsDoc = doc;
            if (doc != null)
            {
                _Document = new PsFlowDoc(doc);
                FlowDocSource = _Document.FlowDocument;
            }
        }

        private IDocumentPaginatorSource _FlowDocSource;
        public IDocumentPaginatorSource FlowDocSource
        {
            get
            {
                return _FlowDocSource;
            }
            set
            {
                _FlowDocSource = value;
                OnPropertyChanged("FlowDocSource");
            }
        }

        /// <summary>
        /// True until a non-null document has been loaded.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return _Document == null;
            }
        }

        public ICommand WordDocCmd
        {
            get
            {
                // A new command is built each time the property is read. Any exception from the
                // dialogs or the writer is caught and shown as a translated message that includes
                // the exception text, so a failed save does not propagate into the UI.
                return new RelayCommand(o =>
                {
                    try
                    {
                        if (AskForCompanyName())
                        {
                            SaveDocument(_PsDoc);
                        }
                    }
                    catch (Exception ex)
                    {
                        LtMessageBox.Show(LtString.Format("CreateWordDocError_LT", ex.Message));
                    }
                });
            }
        }

        private bool AskForCompanyName()
        {
            var vm = new AskForCompanyNameVM();
            var dialogResult = vm.ShowDialog();
            // True only when the dialog returned true; a false or null result cancels the save.
            return dialogResult.GetValueOrDefault() && dialogResult.HasValue;
        }

        /// <summary>
        /// Returns true with the chosen path only if the user confirmed; otherwise filename is
        /// null. OverwritePrompt makes the dialog ask before replacing an existing file.
        /// </summary>
        private static bool GetSaveFilename(out string filename)
        {
            var save_dialog = new Microsoft.Win32.SaveFileDialog();
            save_dialog.Filter = SaveFormat.FilterString(SaveFormats.WordDoc);
            save_dialog.OverwritePrompt = true;
            var result = save_dialog.ShowDialog();
            if (result.GetValueOrDefault() && result.HasValue)
            {
                filename = save_dialog.FileName;
                return true;
            }
            filename = null;
            return false;
        }

        /// <summary>
        /// Returns false when the user cancels the dialog. True only means a path was chosen; if no
        /// PsWordDoc writer exists, nothing is written.
        /// </summary>
        public static bool SaveDocument(Document doc)
        {
            string filename;
            if (GetSaveFilename(out filename))
            {
                SaveDocumentAs(doc, filename, Display.DxDiag);
                return true;
            }
            return false;
        }

        public static bool SaveBCSPremiereDocument(Document doc)
        {
            string filename;
            if (GetSaveFilename(out filename))
            {
                SaveDocumentAs(doc, filename, Display.BCSPremierePage);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the application has no PsWordDoc writer.
        /// </summary>
        private static void SaveDocumentAs(Document doc, string filename, Display context)
        {
            var wd = AppUi3.Current.PsWordDoc;
            if (wd != null)
            {
                wd.Create(doc, filename, context);
            }
        }

        /// <summary>
        /// Lets the view hide the whole button area when neither button applies.
        /// </summary>
        public bool CanDisplayButtons
        {
            get
            {
                return CanCreateWordDocument || IsDetailReportButtonVisible;
            }
        }

        public bool CanCreateWordDocument
        {
            get
            {
                return _PsDoc != null && AppUi3.Current.PsWordDoc != null;
            }
        }

        public bool IsDetailReportButtonVisible
        {
            get
            {
                return DetailReportButtonCmd != null;
            }
        }
    }
}
