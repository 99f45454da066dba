/*
 * Registers the VIP product with the diagnostic framework and supplies a report of certificate
 * checks. Valmebex returns fixed product metadata, marks itself FileAvailable on init, writes its
 * name to the database on collection, and loads an external UI extension only when it is selected
 * and Installed. RptVipCertTest turns VipCertStatus objects into a table of status, file, server
 * and result rows. It keeps a static list so statuses from earlier runs are listed again.
 * VipCertStatus carries one certificate's inputs and outcome.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework.Grid;
using static Alvovio.Help.UiProperties;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Diag.Products
{
    public class Valmebex : ProductWrite
    {
        public const string ProductName = "Alvovio VIP";
        public const string ProductShortName = "ValmeBex";

        #region Product file

        /// <summary>
        /// Every setter in this region is empty, so assignments are discarded and the getters keep
        /// returning constants.
        /// </summary>
        public override string Name
        {
            get { return ProductName; }
            set { }
        }
        public override string ShortName
        {
            get { return ProductShortName; }
            set { }
        }
        public override ProductType Type
        {
            get { return ProductType.Tools; }
            set { }
        }
        public override bool IsDisplayed
        {
            get { return true; }
            set { }
        }
        public override List<string> ProductFileXml
        {
            get
            {
                List<string> xml = new List<string>();
                xml.Add("ValmeBex.xml");
                return xml;
            }
        }
        public override Assembly Assembly
        {
            get { return Assembly.GetExecutingAssembly(); }
        }
        public override ObjectName Source
        {
            get { return new ObjectName(); }
            set { }
        }
        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get { return Utils.GetRecognizedVersions(ProductShortName, ProductName); }
        }

        #endregion

        public override void OnInit()
        {
            AppUi.Current.DisplayUiExt += DisplayUiExt;
            // DisplayUiExt loads the extension only when Status is Installed, while this sets
            // FileAvailable.
            SetStatus();
        }

        public override void CollectProduct()
        {
            // Stores the product name, then an ObjectName for this product, under the same
            // ShortName key pair.
            SdProdVar dbVar = new SdProdVar(ShortName, ShortName, SdProdVarTbl.ValueType.String, ProductName);
            dbVar.Write(Db);
            DbVar.Set<string>(Db, ShortName, ShortName, new ObjectName(this));
            SetFlowDoc();
        }

        private ProductStatus SetStatus()
        {
            Status = ProductStatus.FileAvailable;
            return Status;
        }

        private void SetFlowDoc()
        {
        }

        private void DisplayUiExt(UiDotNetType dotNet, UiProductScans uiProductScan)
        {
            // UI events are ignored unless this product is among the selected ones.
            if (!AppUi.Current.SelectedProductsShortName.Contains(ProductShortName))
            {
                return;
            }

            using (App.Current.Sdb.OpenDb())
            {
                if (Status == ProductStatus.Installed)
                {
                    // Only DotNetAgent loads the extension; any other value does nothing.
                    switch (dotNet)
                    {
                        case UiDotNetType.DotNetAgent:
                            ScanUiExt.Load(
                                "ValmebexUi3.dll",
                                "Alvovio.Diag.Products.TestCertUi3Ext",
                                this,
                                new List<CategoryType>(uiProductScan.Checked));
                            break;
                    }
                }
            }
        }
    }

    public class RptVipCertTest : Reporter
    {
        /// <summary>
        /// Static, so it is shared by all instances and outlives each run, letting earlier statuses
        /// reappear in later reports.
        /// </summary>
        private static List<VipCertStatus> _AllTestsList = new List<VipCertStatus>();
        private List<VipCertStatus> _List;
        private TestsMultipleCol _Tests;
        private string _Title = string.Empty;

        protected override bool CanBeUpdated
        {
            get { return true; }
        }
        public override string ShortName
        {
            get { return Valmebex.ProductShortName; }
        }
        public override CategoryType Category
        {
            get { return CategoryType.TestsConnectivity; }
        }

        public override string Overview
        {
            get { return string.Empty; }
        }
        public override string Problem
        {
            get { return string.Empty; }
        }
        public override string Title
        {
            get { return _Title; }
        }
        public override string TitleForReporting
        {
            get { return "Run the VIP checks"; }
        }
        public override List<RptKb> RptKbList
        {
            get { return new List<RptKb>(); }
        }

        public RptVipCertTest()
        {
            CheckForDuplicateCmd = false;
        }

        public RptVipCertTest(List<VipCertStatus> list)
            : this()
        {
            _List = list;
            SetForProduct(Valmebex.ProductShortName);
        }

        public override SdCmdTbl.Status Run()
        {
            CreateTestResult();
            // VipCertStatus defines no Equals, so Contains matches by reference. Example: stored
            // A,B and current B,C give earlier = [A], rows B,C,A, and a stored list of B,C,A.
            List<VipCertStatus> earlier = _AllTestsList.FindAll(s => !_List.Contains(s));
            RunTests(_List);
            RunTests(earlier);
            List<VipCertStatus> all = new List<VipCertStatus>(_List);
            all.AddRange(earlier);
            _AllTestsList = all;
            TestResult result = new TestResult("RptVipCertTestResult");
            result.Tests = _Tests.UpdateStatus();
            // The result text key and the title key are both chosen from the aggregated status
            // once all rows are added.
            if (result.Status == SdRptTbl.StatusType.Ok)
            {
                result.Result = "VipCertResultOk_LT";
            }
            else
            {
                result.Result = "VipCertResultError_LT";
            }
            AddTest(result);
            if (_Tests.Status == SdRptTbl.StatusType.Ok)
            {
                _Title = "VipCertTitleOk_LT"; // Text from the xml file but should have no dependencies with it.
            }
            else
            {
                _Title = "VipCertTitleError_LT"; // Text from the xml file but should have no dependencies with it.
            }
            // Returns Success even when checks fail; failure shows in the result and title keys
            // instead.
            return SdCmdTbl.Status.Success;
        }

        private void CreateTestResult()
        {
            // Rebuilt on every Run, so rows from a previous run are not carried over.
            _Tests = new TestsMultipleCol(true);
            _Tests.Headers.Add(new Header("File_LT")); // Text from the xml file but should have no dependencies with it.
            _Tests.Headers.Add(new Header("Server_LT")); // Text from the xml file but should have no dependencies with it.
            _Tests.Headers.Add(new Header("Result_LT")); // Text from the xml file but should have no dependencies with it.
            _Tests.ShowHeaders = true;
        }

        private void RunTests(List<VipCertStatus> list)
        {
            foreach (var vipCertStatus in list)
            {
                _Tests.Rows.Add(VipCertTest(vipCertStatus));
            }
        }

        private Row VipCertTest(VipCertStatus vipCertStatus)
        {
            // Cells go status, file, server, result; the three headers cover the text columns
            // after the status.
            Row row = new Row();
            row.Cells.Add(RowStatus(vipCertStatus.Status));
            row.Cells.Add(new TextCell(vipCertStatus.FileName));
            row.Cells.Add(new TextCell(vipCertStatus.Server));
            row.Cells.Add(new TextCell(vipCertStatus.Result));
            return row;
        }

        private StatusCell RowStatus(VipCertStatus.StatusType status)
        {
            // Only Error counts as failure, so NotTested is shown as Ok.
            SdRptTbl.StatusType statusRow = status == VipCertStatus.StatusType.Error? SdRptTbl.StatusType.Error : SdRptTbl.StatusType.Ok;
            _Tests.UpdateStatus(statusRow);
            return new StatusCell(statusRow);
        }
    }

    public class VipCertStatus
    {
        public enum StatusType
        {
            /// <summary>
            /// NotTested is the default value, which an instance keeps until a test sets Status,
            /// because the constructor does not set it.
            /// </summary>
            NotTested,
            Ok,
            Error
        };

        public StatusType Status { get; set; }
        public string Server { get; set; }
        public string FileName { get; set; }
        public string Result { get; set; }
        public DateTime ServerTime { get; set; }

        /// <summary>
        /// Result stays null and ServerTime stays default until a test fills them.
        /// </summary>
        public VipCertStatus(string server, string fileName)
        {
            Server = server;
            FileName = fileName;
        }
    }
}
