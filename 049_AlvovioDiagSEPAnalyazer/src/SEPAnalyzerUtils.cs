/*
 * Static helpers that write the scan's small tables and load its XML configuration.
 * CreateSDBZTable and InsertDataIntoTable build SQL text from a list of PrimaryDataTypes name/type
 * pairs and run it with Sql.ExecuteNonScalar; callers pass the same list to both so the columns
 * line up. Failure comes back as false or null rather than as an exception. GetXMLConfigDocument
 * picks one of two configuration resources embedded in SEPAnalyzer.dll from the version flag, and
 * FileChecks tests that a file exists and is not empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.Windows.Interop;
using Alvovio.Diag.Framework.WinApi;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using FileInfo = System.IO.FileInfo;
using System.Xml;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;


namespace Alvovio.Diag.SEPAnalyazer
{
    public class SEPAnalyzerUtils
    {
        /// <summary>
        /// Returns true only when the file exists and holds at least one byte; a missing or
        /// zero-length file gives false.
        /// </summary>
        public static bool FileChecks(string filePath)
        {
            var flag = false;
            FileInfo fileinfo = new FileInfo(filePath);
            if (File.Exists(filePath))
            {
                FileInfo dsn_exists = new FileInfo(filePath);
                if (dsn_exists.Length > 0)
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// Create the SDBZ Table based on the table name and column name
        /// </summary>
        public static bool CreateSDBZTable(Db db, string TableName, List<PrimaryDataTypes> Columns)
        {
            try
            {
                // Builds the statement from the table name in single quotes, followed by each
                // column's name and type exactly as given; for example, the IP table becomes
                // CREATE TABLE 'IP' (Address string).
                string createTable = "CREATE TABLE '";
                StringBuilder TableSchema = new StringBuilder(createTable);
                TableSchema.Append(TableName);
                TableSchema.Append("' (");

                // The first flag puts commas only between columns, so two columns give Name
                // string,Port int; an empty list yields an empty pair of parentheses.
                bool first = true;
                foreach (PrimaryDataTypes Column in Columns)
                {
                    if (!first)
                    {
                        TableSchema.Append(",");
                    }
                    else
                    {
                        first = false;
                    }
                    TableSchema.Append(Column.sName);
                    TableSchema.Append(" ");
                    TableSchema.Append(Column.sType);
                }
                TableSchema.Append(")");
                Sql.ExecuteNonScalar(db, TableSchema.ToString());
                return true;
            }
            catch (Exception)
            {

            }
            // Any exception while building or running the statement is swallowed and shows up only
            // as this false.
            return false;
        }

        /// <summary>
        /// Insert rows into SQLite table
        /// </summary>
        public static bool InsertDataIntoTable(Db SDBZ, string SQLiteTableName, List<PrimaryDataTypes> PrimaryDataTypes, string[] FieldData)
        {
            try
            {
                // Each value is paired with the column at the same index, so a count mismatch
                // returns false without touching the database.
                if (PrimaryDataTypes.Count != FieldData.Length)
                {
                    return false;
                }
                else
                {
                    List<string> sName = new List<string>();
                    List<string> formattedFieldData = new List<string>();
                    for (int i = 0; i < PrimaryDataTypes.Count; i++)
                    {
                        sName.Add(PrimaryDataTypes[i].sName);
                        switch (PrimaryDataTypes[i].sType)
                        {
                            case "string":
                                // String values are wrapped in single quotes with each embedded
                                // quote doubled, and a null value becomes an empty string first:
                                // it's becomes 'it''s' and null becomes ''.
                                formattedFieldData.Add("'" + ("" + FieldData[i]).Replace("'", "''") + "'");
                                break;
                            // Any other type string passes the value through unquoted, so the
                            // caller must supply text that is already a valid SQL literal, such as
                            // 42.
                            default:
                                formattedFieldData.Add(FieldData[i]);
                                break;
                        }
                    }
                    string columnNames = string.Join(",", sName.ToArray());
                    string fieldValues = string.Join(",", formattedFieldData.ToArray());
                    // For the Hostname table this gives INSERT INTO 'Hostname' (Name) VALUES
                    // ('HOST1'), with the machine name in place of HOST1.
                    string SQLliteQuery = string.Format("INSERT INTO '{0}' ({1}) VALUES ({2}) ", SQLiteTableName, columnNames, fieldValues);
                    Sql.ExecuteNonScalar(SDBZ, SQLliteQuery);
                    return true;
                }
            }
            catch (Exception e)
            {
                (new CmdLogEntry(new ObjectName("InsertDataIntoTable"), SdCmdLogTbl.EntryType.ERROR,
                         ("Unable to determine database instance name" + e.ToString()))).Write(SDBZ);
            }
            // Reached only after an exception, which has been written as an ERROR command-log
            // entry to the same database.
            return false;
        }

        #region Load XML Files

        /// <summary>
        /// Method to load the XML file based on SEPM version 
        /// </summary>
        public static XmlDocument GetXMLConfigDocument(bool isVersion11)
        {
            // Stays null when the resource cannot be found or holds no text, and when loading the
            // assembly throws.
            XmlDocument xmlConfigurationDocument = null;
            try
            {
                string xmlFileToValidate;
                // The flag picks the resource suffix: true selects the _11 file and false the _12
                // file, giving for example
                // Alvovio.Diag.SEPAnalyazer.Config.BCS_SepPasConf_11.X.xml.
                if (isVersion11)
                {
                    xmlFileToValidate = "11";
                }
                else
                {
                    xmlFileToValidate = "12";
                }

                // Load BCS_SepPas.XML Configuration (Resource)
                var resourceName = "Alvovio.Diag.SEPAnalyazer.Config.BCS_SepPasConf_" + xmlFileToValidate + ".X.xml";
                // The resource is read from SEPAnalyzer.dll in the application's execution folder,
                // located by its assembly name, so the named resource must be embedded in that
                // file.
                AssemblyName filename = AssemblyName.GetAssemblyName(App.Current.ExecutionDir + "\\SEPAnalyzer.dll");
                Assembly my_assembly = Assembly.Load(filename);

                string ConfigurationString;

                using (System.IO.Stream stream = my_assembly.GetManifestResourceStream(resourceName))
                {
                    // A resource name that is not in the assembly returns null at once.
                    if (stream == null)
                    {
                        return null;
                    }

                    using (var reader = new StreamReader(stream))
                    {
                        ConfigurationString = reader.ReadToEnd();
                    }
                }

                // An empty resource also leaves the result null, since no document is created.
                if (!string.IsNullOrEmpty(ConfigurationString))
                {
                    xmlConfigurationDocument = new XmlDocument();
                    xmlConfigurationDocument.LoadXml(ConfigurationString);
                }
            }
            catch (Exception)
            {
            }
            return xmlConfigurationDocument;
        }
        #endregion
    }

    /// <summary>
    /// Primary Data Types defines the data types for SQL Light 
    /// </summary>
    public class PrimaryDataTypes
    {
        /// <summary>
        /// sName is written as the column name in both the CREATE and the INSERT statements. sType
        /// is written as the column type in CREATE TABLE, and only the exact value "string" makes
        /// InsertDataIntoTable quote the value.
        /// </summary>
        public string sName;
        public string sType;

        public PrimaryDataTypes(string name, string type)
        {
            sName = name;
            sType = type;
        }

    }
}
