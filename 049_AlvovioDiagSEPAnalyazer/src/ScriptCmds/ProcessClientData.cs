/*
 * Loads comma-separated client data files into database tables, one table for each enabled DBELoad
 * element of the XML configuration. For each element, Execute opens <Name>.dbe in the
 * application's private temp directory. It builds string columns from the Header attribute, with
 * each name rewritten by ReplaceSpecialKeywords, creates a table named after the file, and inserts
 * every line as a row. Files that cannot be opened are skipped silently. Failures on one line or
 * one file are logged and processing continues.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.SEPAnalyazer.ScriptCmds
{
    class ProcessClientData : ISEPAnalyzerScanItem
    {
        SEPAnalyzerConfig Config;
        Db DB;
        XmlDocument xmlConfigDocument;

        public ProcessClientData(XmlDocument doc)
        {
            xmlConfigDocument = doc;
        }

        public string GetProgressDescription()
        {
            return "ProcessClientData_LT";
        }

        public bool Execute(SEPAnalyzerConfig config, Db db)
        {
            Config = config;
            DB = db;

            // With no configuration there is nothing to load, and false is returned before any
            // table is touched.
            if (xmlConfigDocument == null)
            {
                return false;
            }

            string sXMLTag = "DBELoad";
            XmlNodeList SConfigNodes = xmlConfigDocument.GetElementsByTagName(sXMLTag);
            for (int x = 0; x < xmlConfigDocument.GetElementsByTagName(sXMLTag).Count; x++)
            {
                // Enabled must be exactly "true": it is not trimmed and the comparison is
                // case-sensitive.
                if (SConfigNodes[x].Attributes["Enabled"].Value.ToString().Equals("true"))
                {
                    FileInfo fileInfoInput = new FileInfo(App.Current.PrivateTempDir + @"\" + (SConfigNodes[x].Attributes["Name"].Value.ToString()) + ".dbe");
                    
                    try
                    {
                        StreamReader sr;

                        try
                        {
                            // A file that cannot be opened, for example because it is absent, is
                            // skipped without a log entry.
                            sr = new StreamReader(new FileStream(fileInfoInput.FullName, FileMode.Open));
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        //get header from config
                        string sHeader = SConfigNodes[x].Attributes["Header"].Value.ToString().Trim();
                        // Only the whole header is trimmed. The spaces that follow each comma are
                        // removed later by ReplaceSpecialKeywords.
                        string[] sHeaderKeywords = sHeader.Split(',');
                        List<PrimaryDataTypes> lPrimaryDataTypes = new List<PrimaryDataTypes>();
                        foreach (string keyword in sHeaderKeywords)
                        {
                            string sPASFieldName = ReplaceSpecialKeywords(keyword);
                            lPrimaryDataTypes.Add(new PrimaryDataTypes(sPASFieldName, "string"));
                        }

                        //create table
                        string sTableCreationName = Path.GetFileNameWithoutExtension(fileInfoInput.Name.ToString());
                        // Example: Name="sep-clients" reads sep-clients.dbe and creates the table
                        // sep_clients.
                        sTableCreationName = sTableCreationName.Replace("-", "_");
                        SEPAnalyzerUtils.CreateSDBZTable(DB, sTableCreationName, lPrimaryDataTypes);

                        string sLine;
                        while ((sLine = sr.ReadLine()) != null)
                        {
                            sLine = sLine.Trim();
                            // Single quotes are stripped before splitting, so no value brings one
                            // into the insert. There is no quoting, so a comma inside a value
                            // splits it like any other comma.
                            sLine = sLine.Replace("'", "");
                            try
                            {       
                                string sLine_copy = sLine.Trim();
                                string[] row = sLine_copy.Split(',');

                                // The row has exactly one cell per header column: missing trailing
                                // fields stay empty and extra fields are dropped. With header
                                // A,B,C, the line x,y becomes [x,y,""] and x,y,z,w becomes
                                // [x,y,z].
                                string[] row_copy = new string[lPrimaryDataTypes.Count];
                                for (int i = 0; i < row_copy.Length; i++)
                                {
                                    row_copy[i] = string.Empty;
                                }
                               
                                for (int i = 0; i < row_copy.Length; i++)
                                {
                                    if (i == row.Length)
                                    {
                                        break;
                                    }
                                    row_copy[i] = row[i].Replace("'", ":");
                                }
                                SEPAnalyzerUtils.InsertDataIntoTable(DB, sTableCreationName, lPrimaryDataTypes, row_copy);
                            }
                            catch (Exception ex)
                            {
                                // A bad line is logged and skipped; later lines still load.
                                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.XiIssue, ex.Message).Write(DB);
                            }
                        }

                        sr.Close();
                        sr.Dispose();
                        if (lPrimaryDataTypes != null)
                        {
                            lPrimaryDataTypes = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors outside the per-line handler end up here with the file name, for
                        // example a missing Header attribute.
                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.XiIssue, "File " + fileInfoInput.Name + " copy failed. Message - " + ex.Message).Write(DB);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Turns a header keyword into a column name. Leading whitespace is trimmed, spaces and
        /// slashes become underscores, and # becomes No. Example: " Client #/Name " becomes
        /// "Client_No_Name_", with the trailing space turned into an underscore. Only the exact
        /// name "Group" gets a trailing underscore, which keeps the column from being named the SQL
        /// keyword GROUP.
        /// </summary>
        private string ReplaceSpecialKeywords(string str)
        {
            string sTmp = str.TrimStart();
            sTmp = sTmp.Replace(" ", "_");
            sTmp = sTmp.Replace("/", "_");
            sTmp = sTmp.Replace("#", "No");

            if (sTmp.Equals("Group"))
            {
                sTmp = sTmp + "_";
            }

            return sTmp;
        }
    }
}
