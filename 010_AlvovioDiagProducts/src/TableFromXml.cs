/*
 * Base for tables filled from a site XML document. The constructor builds an in-memory DataTable
 * with one string column per name. Subclasses implement Insert, reading values with the XPath
 * helpers and adding rows with InsertRow before writing the table. The helpers turn XPath errors
 * into defaults or null instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    internal abstract class TableFromXml
    {
        protected DataTable DataTable { get; private set; }
        protected SemSite SemSite { get; private set; }
        private readonly XmlDocument _XmlDoc;


        internal TableFromXml(XmlDocument xmlDoc, SemSite semSite, string tableName, List<string> columnNames)
        {
            _XmlDoc = xmlDoc;
            SemSite = semSite;
            DataTable = new DataTable(tableName);

            foreach (var columnName in columnNames)
                DataTable.Columns.Add(new DataColumn(columnName, typeof(string)));
        }

        internal abstract void Insert(Db db);

        /// <summary>
        /// Gets the single value from the XML.
        /// </summary>
        protected string GetValue(string path, DbXmlAttribute dbXmlAttribute)
        {
            try
            {
                XmlNode node = _XmlDoc.SelectSingleNode(GetPath(path, dbXmlAttribute));
                return node != null ? node.Value : dbXmlAttribute.Default;
            }
            catch (Exception)
            {
                return dbXmlAttribute.Default;
            }
        }

        /// <summary>
        /// Gets the values for an array of elements.
        /// The values are returned as key/value pairs rather than an array of values.
        /// </summary>
        protected IEnumerable<KeyValuePair<string, string>> GetArrayValues(string path, DbXmlAttribute dbXmlAttribute, string array_key_attribute)
        {
            XmlNodeList nodes = null;
            try
            {
                nodes = _XmlDoc.SelectNodes(path);
            }
            catch (Exception)
            {
                nodes = null;
            }
            if (nodes != null)
                foreach (XmlNode node in nodes)
                {
                    string key;
                    string value;
                    try
                    {
                        key = node.GetAttributeValue(array_key_attribute, "");
                        value = node.GetAttributeValue(dbXmlAttribute.Attribute, dbXmlAttribute.Default);
                    }
                    catch
                    {
                        continue;
                    }
                    yield return new KeyValuePair<string, string>(key, value);
                }
        }

        protected string GetPath(string path, DbXmlAttribute dbXmlAttribute)
        {
            return string.Format("{0}/@{1}", path, dbXmlAttribute.Attribute);
        }

        /// <summary>
        /// Returns null on an invalid XPath, so callers must check for null before iterating.
        /// </summary>
        protected XmlNodeList SelectNodes(string xmlPath)
        {
            try
            {
                return _XmlDoc.SelectNodes(xmlPath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Accepts a null node, which is what an indexer returns for a missing child element, and
        /// returns defaultValue.
        /// </summary>
        protected string GetAttribute(XmlNode node, string attribute, string defaultValue)
        {
            if (node == null || node.Attributes == null)
                return defaultValue;

            var xmlAttribute = node.Attributes[attribute];
            if (xmlAttribute == null)
                return defaultValue;

            return xmlAttribute.Value;
        }

        /// <summary>
        /// Values fill columns by position, so their order must match the column list. Fewer values
        /// leave trailing columns unset, and more values than columns makes the DataRow indexer
        /// throw.
        /// </summary>
        protected void InsertRow(List<string> values)
        {
            var newRow = DataTable.NewRow();

            for (var i = 0; i < values.Count; i++)
                newRow[i] = values[i];
            DataTable.Rows.Add(newRow);
        }
    }
}
