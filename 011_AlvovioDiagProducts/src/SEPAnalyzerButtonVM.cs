using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// View model of the analyzer report page: builds the report from the document view into the
    /// page's viewer (a flow document into FlowDocViewer, any other document into WordDocViewer)
    /// and hands Save and Print on to the document view.
    /// </summary>
    public class SEPAnalyzerButtonVM : UserControlViewModel<SEPAnalyzerButton>
    {
        private readonly ISEPAnalyzerDocView _Doc;

        public SEPAnalyzerButtonVM(ISEPAnalyzerDocView doc, bool isOfficePresent, AssemblyName officeAssembly)
        {
            _Doc = doc;
            IDocumentPaginatorSource source = doc.CreateDoc(View);
            var flowDoc = source as FlowDocument;
            if (flowDoc != null)
            {
                View.FlowDocViewer.Document = flowDoc;
                View.WordDocViewer.Visibility = Visibility.Collapsed;
            }
            else
            {
                View.WordDocViewer.Document = source;
                View.FlowDocViewer.Visibility = Visibility.Collapsed;
            }
        }

        public void SaveExecuted(bool isXPS)
        {
            _Doc.Save(isXPS);
        }
    }
}
