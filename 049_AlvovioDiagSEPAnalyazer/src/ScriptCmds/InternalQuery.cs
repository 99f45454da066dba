/*
 * Runs SQL queries kept in the XML configuration against the analysis database and stores what
 * they return in tables. Execute keeps the config and database handle in fields, then runs two
 * passes in order. InternalDBQueries copies the result rows of each enabled InternalQuery element
 * into a table named after it. SqliteFindings treats each enabled WordSqliteFinding query as a
 * pass/fail check and writes one row per check to the FindingsOverview table. Both passes read the
 * XmlDocument given to the constructor and do nothing when it is null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Xml;
using System.Text.RegularExpressions;


namespace Alvovio.Diag.SEPAnalyazer.ScriptCmds
{
    /// <summary>
    /// The private passes use the DB and Config fields, so they may only run after Execute has
    /// assigned them.
    /// </summary>
    class InternalQuery : ISEPAnalyzerScanItem
    {
        SEPAnalyzerConfig Config;
        Db DB;
        XmlDocument xmlConfigDocument;

        public InternalQuery(XmlDocument doc)
        {
            xmlConfigDocument = doc;
        }

        public string GetProgressDescription()
        {
            return "Analyzing_LT";
        }

        /// <summary>
        /// Returns true once both passes finish, because errors inside a pass are logged or dropped
        /// there. A missing Enabled, Name or Header attribute on an InternalQuery element is read
        /// outside any try block and throws out of this method instead.
        /// </summary>
        public bool Execute(SEPAnalyzerConfig config, Db db)
        {
            Config = config;
            DB = db;

            InternalDBQueries();                        
            SqliteFindings();
            return true;
        }

        private void InternalDBQueries()
        {
            string sDynamicTableName = "InternalQueries";
            string sInternalXMLTag = "InternalQuery";

            if (xmlConfigDocument != null)
            {
                XmlNodeList SConfigNodes = xmlConfigDocument.GetElementsByTagName(sInternalXMLTag);

                for (int x = 0; x < xmlConfigDocument.GetElementsByTagName(sInternalXMLTag).Count; x++)
                {
                    // Enabled is trimmed but compared case-sensitively, so " true " runs and
                    // "True" is skipped.
                    if (SConfigNodes[x].Attributes["Enabled"].Value.ToString().Trim().Equals("true"))
                    {
                        string sQuery = SConfigNodes[x].InnerText.ToString().Trim();
                        // Example: Name="Hosts" and Header="Id,Host" give the table
                        // InternalQueries_Hosts with string columns Id and Host. Regex.Split on a
                        // plain comma keeps spaces, so "Id, Host" passes " Host" with its leading
                        // space.
                        string sTableName = sDynamicTableName + "_" + SConfigNodes[x].Attributes["Name"].Value.ToString();
                        string sHeader = SConfigNodes[x].Attributes["Header"].Value.ToString();
                        string[] fields = Regex.Split(sHeader, ",");
                        List<PrimaryDataTypes> lPrimaryDataTypes = new List<PrimaryDataTypes>();
                        foreach (string field in fields)
                        {
                            lPrimaryDataTypes.Add(new PrimaryDataTypes(field, "string"));
                        }
                        SEPAnalyzerUtils.CreateSDBZTable(DB, sTableName, lPrimaryDataTypes);
                        try
                        {
                            // Throw.Yes lets a failing query raise. The empty catch below then
                            // drops that query without a log entry, and its table, already
                            // created, gets no rows from this run.
                            using (DataTable dt = Sql.ExecuteRows(DB, sQuery, DbException.Throw.Yes))
                            {
                                foreach (DataRow dataRow in dt.Rows)
                                {
                                    try
                                    {
                                        // Each cell is converted to a string and trimmed, with
                                        // single quotes turned into spaces, so O'Neil becomes "O
                                        // Neil" and DBNull becomes an empty string. Cells are
                                        // passed by position against the header columns.
                                        string[] row = new string[dataRow.ItemArray.Length];
                                        for (int i = 0; i < dataRow.ItemArray.Length; i++)
                                        {
                                            row[i] = dataRow.ItemArray[i].ToString().Trim().Replace("'", " ");
                                        }
                                        SEPAnalyzerUtils.InsertDataIntoTable(DB, sTableName, lPrimaryDataTypes, row);
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failing insert is logged and loses only that row;
                                        // later rows still load.
                                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.XiIssue, ex.Message).Write(DB);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            if (lPrimaryDataTypes != null)
                            {
                                lPrimaryDataTypes = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each finding query is expected to return the offending rows: any row marks the check
        /// Failed, none marks it Ok.
        /// </summary>
        private void SqliteFindings()
        {
            string sInternalXMLTag = "WordSqliteFinding";
            string[] row;
            List<PrimaryDataTypes> lPrimaryDataTypes;

            if (xmlConfigDocument != null)
            {
                try
                {
                    // The nine columns are in the same order as row indexes 0 to 8 filled below.
                    lPrimaryDataTypes = new List<PrimaryDataTypes>();
                    lPrimaryDataTypes.Add(new PrimaryDataTypes("FindingId", "string"));
                    lPrimaryDataTypes.Add(new PrimaryDataTypes("Section", "string"));
                    lPrimaryDataTypes.Add(new PrimaryDataTypes("Title", "string"));
                    lPrimaryDataTypes.Add(new PrimaryDataTypes("Finding", "string"));
                    lPrimaryDataTypes.Add(new PrimaryDataTypes("PotentialImpact", "string"));
                    lPrimaryDataTypes.Add(new PrimaryDataTypes("Recommendation", "string"));
                    lPrimaryDataTypes.Add(new PrimaryDataTypes("SqlQuery", "string"));
                    lPrimaryDataTypes.Add(new PrimaryDataTypes("Status", "string"));
                    lPrimaryDataTypes.Add(new PrimaryDataTypes("CheckType", "string"));
                    SEPAnalyzerUtils.CreateSDBZTable(DB, "FindingsOverview", lPrimaryDataTypes);

                    XmlNodeList SConfigNodes = xmlConfigDocument.GetElementsByTagName(sInternalXMLTag);
                    for (int x = 0; x < xmlConfigDocument.GetElementsByTagName(sInternalXMLTag).Count; x++)
                    {
                        // Unlike InternalDBQueries, Enabled is lower-cased here, so "True" also
                        // runs, but it is not trimmed.
                        if ((SConfigNodes[x].Attributes["Enabled"].Value.ToString().ToLower().Equals("true")))
                        {
                            row = new string[lPrimaryDataTypes.Count];

                            string attribute = SConfigNodes[x].Attributes["FindingId"].Value;
                            row[0] = SConfigNodes[x].Attributes["FindingId"].Value.ToString();
                            row[1] = SConfigNodes[x].Attributes["Section"].Value.ToString();
                            row[2] = SConfigNodes[x].Attributes["Title"].Value.ToString();
                            row[3] = SConfigNodes[x].Attributes["Finding"].Value.ToString();
                            row[4] = SConfigNodes[x].Attributes["PotentialImpact"].Value.ToString();
                            row[5] = SConfigNodes[x].Attributes["Recommendation"].Value.ToString();                            
                            // The stored copy of the query keeps its whitespace and doubles single
                            // quotes, as SQL string literals require. The copy that is executed
                            // below is trimmed and not escaped.
                            row[6] = SConfigNodes[x].InnerText.ToString().Replace("'", "''");
                            
                            string sQuery = SConfigNodes[x].InnerText.ToString().Trim();
                            // Throw.No stops a bad query from raising, and a null result is
                            // recorded as Ok, just like an empty one.
                            DataTable dt = Sql.ExecuteRows(DB, sQuery, DbException.Throw.No);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                row[7] = "Failed";
                            }
                            else
                            {
                                row[7] = "Ok";
                            }
                            row[8] = "Automated";

                            SEPAnalyzerUtils.InsertDataIntoTable(DB, "FindingsOverview", lPrimaryDataTypes, row);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The try covers table creation and the whole loop, so one failing finding,
                    // such as one with a missing attribute, is logged once and stops every finding
                    // after it.
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.XiIssue, ex.Message).Write(DB);
                }
            }
        }
    }
}
