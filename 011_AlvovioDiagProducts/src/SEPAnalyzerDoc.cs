/*
 * Holds plain data and a contract for the analyzer's report document: SEPMTABLES pairs a table
 * name with its query and gathers column names, and ISEPAnalyzerDocView builds a paginated
 * document from a SEPAnalyzerButton and saves it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace Alvovio.Diag.Products
{
    public class SEPMTABLES
    {
        public string TableName { get; set; }
        public string TableQuery { get; set; }
        public List<string> Columns = new List<string>();

        public SEPMTABLES() { }
        public SEPMTABLES(string tableName, string tableQuery)
        {
            this.TableName = tableName;
            this.TableQuery = tableQuery;
        }
    }

    public interface ISEPAnalyzerDocView
    {
        IDocumentPaginatorSource CreateDoc(SEPAnalyzerButton View);
        void Save(bool isXPS);
    }
}
