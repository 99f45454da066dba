/*
 * Loads scan definitions for a product from XML documents embedded in its assembly and adds them
 * to the product's scan list. Parse reads each listed document, and ReadFile walks the root's
 * children. Product and Version nodes descend into their children only when the node matches the
 * product's short name and status, or its version. Each ScriptFile node that applies to the
 * current OS becomes an entry in the scan named by its nearest ancestor with a Title, and that
 * scan is created the first time its title appears.
 */
using Alvovio.Diag.Framework;
using System;
using System.Xml;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using Alvovio.Help;
using Globals = Alvovio.Help.Globals;


namespace Alvovio.Diag
{
    /// <summary>
    /// This class is used to add a Product to the database from xml files.
    /// Typical usage:
    /// ProductFromXml.Parse(product);
    /// </summary>
    public class ProductFromXml : ParseXmlFile
    {
        /// <summary>
        /// Product the current document writes into. ReadFile sets it before any node is handled,
        /// and every handler below reads it.
        /// </summary>
        ProductWrite _Product;


        //-----------------------------------------------------
        public static void Parse(ProductWrite product)
        {
            ProductFromXml product_from = null;
            XmlDocument doc;
            foreach (string fileXml in product.ProductFileXml)
            {
                // Resources are looked up under the product's namespace plus ".Scripts". A file
                // that yields no document is skipped, and each document gets a fresh reader that
                // writes into the same product.
                doc = SdResource.GetXmlDocument(product.Assembly, product.Source.NameSpace + ".Scripts", fileXml);
                if (doc == null) continue;
                product_from = new ProductFromXml();
                product_from.ReadFile(doc, product);
            }
        }

        internal void ReadFile(XmlDocument doc, ProductWrite product)
        {
            _Product = product;
            for (XmlNode node = doc.DocumentElement.FirstChild; node != null; node = node.NextSibling)
            {
                ParseXmlNode(node);
            }
        }

        void Product(XmlNode node)
        {
            // Both attributes are required, since a missing one makes GetNamedItem return null and
            // .Value throw. The short name must match exactly, case included.
            string xml_product = node.Attributes.GetNamedItem("ShortName").Value;
            string xml_status = node.Attributes.GetNamedItem("Status").Value;
            if (xml_product.Equals(_Product.ShortName)
                && IsStatusEqual(xml_status)
                )
            {
                ParseXmlNodes(node);
            }
        }
        /// <summary>
        /// "any" or "*" matches every status; any other value must be a name of the status, case
        /// included.
        /// </summary>
        bool IsStatusEqual(string xmlNodeStatus)
        {
            if (xmlNodeStatus.Equals("any", System.StringComparison.OrdinalIgnoreCase)
                || xmlNodeStatus.Equals("*", System.StringComparison.OrdinalIgnoreCase)) return true;
            // by value: the status enum holds other names for each value, and ToString may give any of them
            return System.Enum.IsDefined(typeof(ProductStatus), xmlNodeStatus)
                && _Product.Status == (ProductStatus)System.Enum.Parse(typeof(ProductStatus), xmlNodeStatus);
        }

        void Version(XmlNode node)
        {
            string xml_version = node.Attributes.GetNamedItem("Version").Value;
            // "any" or "*" matches every version and an empty version on either side matches none.
            // The "+" and "-" forms are compared through SdVersion with "*" read as 0, and other
            // values must match segment by segment up to a "*".
            if (VersionCheck.WillNodeBeParsed(xml_version, _Product.Version))
            {
                ParseXmlNodes(node);
            }
        }

        void Scan(XmlNode node)
        {
            ParseXmlNodes(node);
        }

        void ScriptFile(XmlNode node)
        {
            XmlNode node_parent = node;

            // Find the Title of the scan
            XmlNode nodeTitle = null;
            // Climbs the ancestors until one carries a Title attribute. That node names the scan
            // and also supplies its Category.
            do
            {
                node_parent = node_parent.ParentNode;
                nodeTitle = node_parent.Attributes.GetNamedItem("Title");
            } while (nodeTitle == null);
            string scan_title = nodeTitle.Value;

            // If the scan with this title is not created in the Database table, create it

            ProductScan product_scan = _Product.FindScan(scan_title);
            // The scan is created before the OS check, so a scan whose script files all target
            // other platforms still lands in ScanList, with no files.
            if (product_scan == null)
            {
                // Create the ProductScan object
                product_scan = new ProductScan();
                product_scan.Title = scan_title;
                product_scan.Category = SdConvert.GetEnumItem<ProdScan.CategoryType>(node_parent.Attributes.GetNamedItem("Category").Value);
                product_scan.Status = SdProdScanTbl.StatusType.Enable;

                _Product.ScanList.Add(product_scan);
            }

            if (!IsForOs(node)) return;

            XmlNode nodeResFile = node.Attributes.GetNamedItem("ResourceFile");
            string res_file = nodeResFile != null ? nodeResFile.Value : string.Empty;
            string res_name = node.Attributes.GetNamedItem("ResourceName").Value;
            int level = System.Convert.ToInt32(node.Attributes.GetNamedItem("Level").Value);

            XmlNode nodeDesc = node.Attributes.GetNamedItem("Description");
            string desc = nodeDesc == null ? "" : nodeDesc.Value;

            nodeDesc = node.Attributes.GetNamedItem("ProgressWeight");
            double weight = 1;
            if (nodeDesc != null)
            {
                // A failed TryParse leaves weight at 0, so it is reset to the default of 1. A
                // missing attribute also gives 1.
                if (!double.TryParse(nodeDesc.Value, out weight)) weight = 1;
            }

            product_scan.ScriptFileList.Add(new ScriptFile(res_file, res_name, level, desc, weight));
        }

        bool IsForOs(XmlNode node)
        {
            // A node without an OS attribute applies to every platform. Otherwise the current
            // platform name must appear anywhere in the attribute text, ignoring case, so one
            // attribute can list several platforms.
            if (node.Attributes == null) return true;
            XmlNode nodeOs = node.Attributes.GetNamedItem("OS");
            if (nodeOs == null) return true;
            return nodeOs.Value.Contains(Globals.OsProperties.Current.CodePlatform.ToString(), System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
