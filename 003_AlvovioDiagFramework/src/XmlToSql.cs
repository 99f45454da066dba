using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Take an Xml Node and convert into an Sql Insert statment
    /// </summary>
    public class XmlToSql
    {
        private string m_sqlInsert;
        private string m_sqlUpdate;

        /// <summary>
        ///  Constructor :
        /// </summary>
        public XmlToSql(XmlTextReader tr)
        {
            // Reads only the attributes of the current element. The element name is the table and
            // each attribute is a column.
            StringBuilder sbName = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();
            StringBuilder sbUpdate = new StringBuilder();

            // Table Name: 
            string tableName = tr.LocalName;

            // Add Field Name/Attribute values as delimited pairs: 
            if (tr.MoveToFirstAttribute())
            {
                do
                {
                    // Every value is quoted after SqlInst.EscapeValues, so numbers also go in as
                    // string literals.
                    string value = string.Format("'{0}'", SqlInst.EscapeValues(tr.Value));

                    // A comma goes before every pair but the first, keeping names, values and SET
                    // pairs in step.
                    if (sbName.Length > 0)
                    {
                        sbName.Append(",");
                        sbValue.Append(",");
                        sbUpdate.Append(",");
                    }

                    sbName.Append(tr.LocalName);
                    sbValue.Append(value);
                    sbUpdate.Append(String.Format("{0}={1}", tr.LocalName, value));
                }
                while (tr.MoveToNextAttribute()); // Move to next attribute
            }
            // An element without attributes yields empty strings, which InsertXml skips.
            if (tableName.Length > 0 && sbName.Length > 0)
            {
                m_sqlInsert = String.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, sbName.ToString(), sbValue.ToString());
                m_sqlUpdate = String.Format("Update {0} SET {1}", tableName, sbUpdate.ToString());
            }
            else
            {
                m_sqlInsert = "";
                m_sqlUpdate = "";
            }
        }

        // Return the Insert String
        public string SqlInsert
        {
            get
            {
                return m_sqlInsert;
            }
        }

        public string SqlUpdate
        {
            get
            {
                return m_sqlUpdate;
            }
        }

        // Read in an Xml file and place the data into db if the row does not already exist
        // (we simply read each element, skipping <Data> Tags)
        public static void InsertXml(Db db, string file)
        {
            // Any failure, including a missing file, is swallowed, so the caller cannot tell it
            // apart from an empty file.
            try
            {
                XmlTextReader tr = new XmlTextReader(file);
                // A null resolver means external entities and DTDs are not fetched.
                tr.XmlResolver = null;
                // The XmlTextReader overload closes this reader in its finally block.
                InsertXml(db, tr);
            }
            catch (Exception)
            {
            }
        }


        // Read in an Xml file from a stream and place the data into db if the row does not already exist
        // (we simply read each element, skipping <Data> Tags)
        public static void InsertXml(Db db, Stream stream)
        {
            try
            {
                XmlTextReader tr = new XmlTextReader(stream);
                tr.XmlResolver = null;
                InsertXml(db, tr);
            }
            catch (Exception)
            {
            }
        }

        // Read in an Xml file from a xmlTextReader and place the data into db if the row does not already exist
        // (we simply read each element, skipping <Data> Tags)
        public static void InsertXml(Db db, XmlTextReader xmlTr)
        {
            XmlToSql xml = null;

            // One Sql instance is reused for every row in the document.
            Sql sql = new Sql(db);

            try
            {
                while (xmlTr.Read())
                {
                    if (xmlTr.NodeType == XmlNodeType.Element)
                    {
                        // Name includes any prefix and the comparison is case-sensitive. Only the
                        // Data element itself is skipped; its children are still inserted.
                        if (!xmlTr.Name.Equals("Data"))
                        {
                            xml = new XmlToSql(xmlTr);
                            if (xml.SqlInsert.Length > 0)
                            {
                                try
                                {
                                    // A failing insert, such as one the database rejects, is
                                    // skipped and reading continues.
                                    sql.ExecuteNonScalar(xml.SqlInsert);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                 // This overload always closes the reader it was given, so callers must not reuse
                 // it afterwards.
                 if (xmlTr!=null) {
                    xmlTr.Close();
                 }
            }
        }
    }
}
