/*
 * Builds the summary FlowDocument shown by the Information control. It starts with the "OsSummary"
 * flow document and adds one flow document for each product the user has checked. On Loaded it
 * subscribes to product selection changes and fills the menu button's product list from the
 * database with products whose scan has run. Then it builds the document. The document is rebuilt
 * on every language (ISO) change and selection change, and the subscription is removed on
 * Unloaded. Bindings learn of each new document through a change notification for SummaryDoc.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    public class InformationViewModel : UserControlViewModel<Information>
    {
        /// <summary>
        /// Filled by SetProductFilter and read by SelectedProductsShortName, so it links the
        /// product menu to the document contents.
        /// </summary>
        private MenuButton _MenuButton;

        public InformationViewModel()
            : base()
        {

            // Rebuilds the summary in the new language whenever the ISO code changes.
            Alvovio.Help.UiProperties.Current.IsoChanged += new Alvovio.Help.UiProperties.IsoChangeEventHandler(this.Current_IsoChanged);
            this.Loaded += new ViewModelEventHandler(InformationViewModel_Loaded);
            this.Unloaded += new ViewModelEventHandler(InformationViewModel_Unloaded);
            _MenuButton = new MenuButton(this, (int)Order.Information, AppUi.Button.Information, "/SharedUi3;component/Images/Reports_reflective_24.png", "/SharedUi3;component/Images/Reports_reflective_24_gray.png");
        }

        private void Current_IsoChanged(string iso)
        {
            CreateDoc();
        }

        void InformationViewModel_Unloaded(object sender, object eventArgs)
        {
            (AppUi.Current as AppUi3).ProductSelectionChanged -= InformationViewModel_ProductSelectionChanged;
        }

        void InformationViewModel_Loaded(object sender, object eventArgs)
        {
            (AppUi.Current as AppUi3).ProductSelectionChanged += InformationViewModel_ProductSelectionChanged;
            // CreateDoc reads the product list that SetProductFilter fills, so the filter must be
            // set first.
            SetProductFilter();
            CreateDoc();
        }

        /// <summary>
        /// Set product filter list
        /// </summary>
        private void SetProductFilter()
        {

            using (Db db = App.Current.Sdb.OpenDb())
            {
                Sql<SdFlowDocTbl> SQL = new Sql<SdFlowDocTbl>(db);
                // Selects the distinct flow-document short names that join to a product with a
                // scan in status HasRun. Column 0 of each row holds the short name.
                SQL.AddFieldKeyword(SdFlowDocTbl.ShortName, SqlInst.Keyword.Distinct);
                SQL.AddField(SdProdScanTbl.StatusI);
                SQL.Join(SqlInst.JoinType.Inner, SdProdTbl.ShortName, SdFlowDocTbl.ShortName);
                SQL.Join(SqlInst.JoinType.Inner, SdProdScanTbl.ProdRowIdFK, SdProdTbl.RowId);
                SQL.Where.And(SdProdScanTbl.StatusI, SqlWhere.Operator.Equal, (int)SdProdScanTbl.StatusType.HasRun);
                
                var productList = SQL.ExecuteRows();                            

                // Replaced with a new list on each load, so loading more than once does not add
                // duplicate products.
                _MenuButton.ProductList = new System.Collections.Generic.List<Product>();

                foreach(System.Data.DataRow row in productList.Rows)
                {
                    // Skips empty names and the name "Os"; CreateDoc adds the OsSummary document
                    // by itself.
                    if(IsValidProduct(row.ItemArray[0].ToString()))
                    {
                        _MenuButton.ProductList.Add(new Product(row.ItemArray[0].ToString()));
                    }
                }

                // Shows the list only after it is fully built.
                _MenuButton.DisplayProductList();
            }
        }

        public FlowDocument SummaryDoc
        { get; private set; }

        public List<string> SelectedProductsShortName
        {
            get
            {
                // Keeps only menu products whose entry in AppUi.Current.ProductList, matched by
                // ShortName, is checked. With a menu list of {A, B}, A checked and B unchecked
                // gives ["A"]. A product with no match in the app list is left out.
                var ret = new List<string>();                
                
                foreach(var product in _MenuButton.ProductList)
                {
                    var selectedProduct = AppUi.Current.ProductList.Find(p => p.ShortName == product.ShortName);

                    if (selectedProduct != null)
                    {
                        if (selectedProduct.IsChecked)
                        {
                            ret.Add(product.ShortName);
                        }
                    }
                }          

                return ret;
            }
        }

        private bool IsValidProduct(string shortName)
        {
            // Equals is a case-sensitive ordinal comparison, so only the exact spelling "Os" is
            // rejected.
            if (!String.IsNullOrEmpty(shortName) && !shortName.Equals("Os"))
            {
                return true;
            }
            return false;
        }

        private void InformationViewModel_ProductSelectionChanged()
        {            
            CreateDoc();
        }

        private void CreateDoc()
        {           
            using (Db db = App.Current.Sdb.OpenDb())
            {
                List<FlowDoc> list = new List<FlowDoc>();
                // Any exception in the lookups or in CreateSummary is caught and dropped, which
                // leaves SummaryDoc at its previous value.
                try
                {
                    // Added first so that the OS summary leads the document.
                    list.Add(FlowDoc.Lookup(db, "OsSummary"));

                    SqlWhere where = new SqlWhere();
                    where.And(SdFlowDocTbl.ShortName, SqlWhere.Operator.In, SqlWhere.InString(SelectedProductsShortName.ToArray()));
                    // Adds the flow documents whose short name is IN the set of checked products.
                    list.AddRange(FlowDoc.LookupList(db, where));

                    SummaryDoc = Framework.FlowDoc3.CreateSummary(db, list);

                }
                catch (Exception) { }
            }
            // Raised even when the build failed, so bindings always refresh.
            OnPropertyChanged("SummaryDoc");
        }
    }
}
