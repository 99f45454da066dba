/*
 * Flattens per-policy XML files into database rows, following the SQLiteDataLoad elements of the
 * XML configuration. For each enabled element whose Name ends in dbe, XmlDomainAnalysis reads that
 * index file, whose lines give a policy id and name. Before that, ValidateAndReplace strips
 * ObsoleteItem elements from each <id>.xml. Every policy root yields an ID row and one row per
 * configured attribute in a table named after the index file. XmlDomainParsing recurses down to
 * each configured XmlPath and writes either to that table or, for Dynamic properties, to a
 * per-path table.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.SEPAnalyazer.ScriptCmds
{
    class XmlSqliteDataLoad : ISEPAnalyzerScanItem
    {
        SEPAnalyzerConfig Config;
        Db DB;
        XmlDocument xmlConfigDocument;
        /// <summary>
        /// Names of the Dynamic tables this instance has created; entry n pairs with entry n of
        /// lDyPrimaryDataTypes. Neither list is ever cleared, so each table is created once per
        /// instance and later policies append rows to it.
        /// </summary>
        List<string> lSqliteDynamicTable;
        List<List<PrimaryDataTypes>> lDyPrimaryDataTypes;
        /// <summary>
        /// Parallel lists for a non-root property: entry n holds the Attribute, PasName and
        /// DefaultValue of the property's nth field. XmlDomainAnalysis fills them before it calls
        /// XmlDomainParsing, which reads them, and clears them afterwards.
        /// </summary>
        List<string> lXmlAttributes, lXmlSepPasNames, lXmlDefaultValues;
        /// <summary>
        /// The same parallel layout for a property whose XmlPath is the root tag itself. These
        /// lists are filled and cleared within a single policy root.
        /// </summary>
        List<string> lXmlRootAttributes = new List<string>();
        List<string> lXmlRootSepPasNames = new List<string>();
        List<string> lXmlRootDefaultValues = new List<string>();
        
        /// <summary>
        /// Details of the policy being processed. XmlDomainAnalysis sets them for each index line
        /// and root node, and XmlDomainParsing reads them when it builds rows.
        /// </summary>
        string sPolicyName = string.Empty;
        string sPolicyId = string.Empty; 
        string sEnable = string.Empty;


        public XmlSqliteDataLoad(XmlDocument doc)
        {
            xmlConfigDocument = doc;
        }

        public string GetProgressDescription()
        {
            return "LoadClientData_LT";
        }

        // This the actual process that pulls the data
        public bool Execute(SEPAnalyzerConfig config, Db db)
        {
            Config = config;
            DB = db;

            if (xmlConfigDocument == null)
            {
                return false;
            }

            string sXMLTag = "SQLiteDataLoad";
            XmlNodeList SConfigNodes = xmlConfigDocument.GetElementsByTagName(sXMLTag);
            for (int x = 0; x < xmlConfigDocument.GetElementsByTagName(sXMLTag).Count; x++)
            {
                // Enabled is compared case-insensitively, and a disabled element is logged and
                // skipped. An element with no Enabled attribute throws here, outside any try.
                if (!(SConfigNodes[x].Attributes["Enabled"].Value.ToLower().Equals("true")))
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "File " + SConfigNodes[x].Attributes["Name"].Value + " is disabled. Processing being skipped").Write(DB);
                    continue;                
                }

                string sDbQueryOutFile = string.Empty;
                try
                {
                    // A missing Name is caught, so only this element is skipped.
                    sDbQueryOutFile = SConfigNodes[x].Attributes["Name"].Value.ToString();
                }
                catch
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Attribute Name is missing! Processing being skipped").Write(DB);
                    continue;
                }

                // Only names ending in dbe are processed; other names are passed over with no log
                // entry. The result of XmlDomainAnalysis is not used, so Execute returns true
                // whenever it completes.
                if (sDbQueryOutFile.EndsWith("dbe"))
                {
                    //Xml db query extraction             
                    XmlDomainAnalysis(sDbQueryOutFile, SConfigNodes[x]);
                }
            }
            
            return true;
        }

        private bool ValidateAndReplace(string sStartFile)
        {
            bool bret = true;
            string sModifiedFile = null;

            
            StreamReader srIn = null;
            // The index file is opened outside the try, so a failure to open it throws to the
            // caller instead of returning false.
            srIn = new StreamReader(new FileStream(sStartFile, FileMode.Open));
            
            try
            {
                string sDbQueryOutFileLineItem;
                while ((sDbQueryOutFileLineItem = srIn.ReadLine()) != null)
                {
                    if (!(sDbQueryOutFileLineItem.StartsWith("#")))
                    {
                        sDbQueryOutFileLineItem = sDbQueryOutFileLineItem.Replace("'", "");
                        
                        string[] sDbQueryOutFileLineItems = Regex.Split(sDbQueryOutFileLineItem, ",");
                        sModifiedFile = sDbQueryOutFileLineItems[0] + ".xml";
                        sModifiedFile = sModifiedFile.Replace("'", "");
                        sModifiedFile = App.Current.PrivateTempDir + @"\" + sModifiedFile;

                        //read xml files
                        System.Xml.XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver, loading does not fetch external DTDs or entities that
                        // the file references.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(sModifiedFile);
                        // The backup is saved before the removal, so it keeps the content as it
                        // was loaded.
                        xmlDoc.Save(sModifiedFile + ".bck");
                        RemoveChild(xmlDoc, "ObsoleteItem");
                        xmlDoc.Save(sModifiedFile);
                    }
                }
            }
            catch (Exception)
            {
                bret = false;
            }
            finally
            {
                if (srIn != null)
                {
                    srIn.Close();
                    srIn.Dispose();
                }
            }
            return bret;
        }

        /// <summary>
        /// Removes every element whose Name equals tag, at any depth under node; a removed node
        /// takes its subtree with it, and that subtree is not searched. Children are visited from
        /// last to first, so a removal does not shift the indexes still to be visited. The Name
        /// comparison is exact, including case and any prefix.
        /// </summary>
        private void RemoveChild(XmlNode node, string tag)
        {
            if (node == null)
            {
                return;
            }
            for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlNode child = node.ChildNodes[i];
                if (child.Name == tag)
                {
                    node.RemoveChild(child);
                }
                else if (child.HasChildNodes)
                {
                    RemoveChild(child, tag);
                }
            }
        }

        //Insert into SQLite file after loading from xml file
        private bool XmlDomainAnalysis(string sDbQueryOutFile, XmlNode xmlConfigNode)
        {
            // Returns false when FileChecks rejects the index file, when the main table cannot be
            // created, or when any policy XML fails to parse; otherwise it returns true. Rows are
            // still written for every policy that loads.
            string sStartFile = App.Current.PrivateTempDir + @"\" + (sDbQueryOutFile);
            bool bXmlAnalyze = true;

            // Check to see if the db query output file exists
            if (!SEPAnalyzerUtils.FileChecks(sStartFile))
            {
                // Nothing found to analyze
                return false;
            }

            // Runs before any policy file is read, so the files it cleans no longer hold
            // ObsoleteItem elements when they are parsed below. Its result is ignored, so a
            // failure does not stop the analysis.
            ValidateAndReplace(sStartFile);
            
            // Create table with policy and property related information           
            List<PrimaryDataTypes> lSqliteMainTable = new List<PrimaryDataTypes>();
            // Every row written to the main table, here and in XmlDomainParsing, is an eight-item
            // array in this column order.
            lSqliteMainTable.Add(new PrimaryDataTypes("SepPasName", "string"));
            lSqliteMainTable.Add(new PrimaryDataTypes("Name", "string"));
            lSqliteMainTable.Add(new PrimaryDataTypes("ID", "string"));
            lSqliteMainTable.Add(new PrimaryDataTypes("Enable", "string"));
            lSqliteMainTable.Add(new PrimaryDataTypes("Attribute_Name", "string"));
            lSqliteMainTable.Add(new PrimaryDataTypes("Attribute_Value", "string"));
            lSqliteMainTable.Add(new PrimaryDataTypes("InnerText", "string"));
            lSqliteMainTable.Add(new PrimaryDataTypes("XML_FullPath", "string"));
            // Example: the index file Policies.dbe gives the table Policies.
            string sPolicyTable = Path.GetFileNameWithoutExtension(sStartFile);           
            if(!SEPAnalyzerUtils.CreateSDBZTable(DB, sPolicyTable, lSqliteMainTable))
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Failed to create table = " + sPolicyTable).Write(DB);
                return false;
            }

            // Before going into policy files, reset all policy details
            sPolicyName = string.Empty;
            sPolicyId = string.Empty;
            sEnable = string.Empty;

            // Read session contents - after processing the dbe file.  This first file has a line for each policy to be examined.
            StreamReader sr = new StreamReader(new FileStream(sStartFile, FileMode.Open));
            string sLine;
            while ((sLine = sr.ReadLine()) != null)
            {
                // Lines starting with # are comments. Example: the line abc,Default Policy sets
                // the id to abc and the name to Default Policy, and opens abc.xml in the temp
                // directory.
                if (!(sLine.StartsWith("#")))
                {
                    sLine = sLine.Replace("'", "");
                    string[] sLines = Regex.Split(sLine, ",");
                    if (sLines.Length < 2)
                    {
                        continue;
                    }
                    string sModifiedFile = sLines[0] + ".xml";
                    sPolicyId = sLines[0];
                    // Each index line needs at least "id,name"; a line with fewer fields is
                    // skipped.
                    sPolicyName = sLines[1];
                    sModifiedFile = sModifiedFile.Replace("'", "");
                    sModifiedFile = App.Current.PrivateTempDir + @"\" + sModifiedFile;
                    // A policy whose XML file fails FileChecks is skipped without changing the
                    // result.
                    if (SEPAnalyzerUtils.FileChecks(sModifiedFile))
                    {

                        FileStream xmlFs = new FileStream(sModifiedFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        try
                        {
                            xmlDoc.Load(xmlFs);
                        }
                        catch (Exception)
                        {
                            // A file that cannot be parsed is skipped and makes the whole analysis
                            // return false, but the next index line is still processed.
                            bXmlAnalyze = false;
                            continue;
                        }

                        // The root element's name is taken as the policy tag. GetElementsByTagName
                        // also returns nested elements with that same name, and each of them is
                        // handled below as a policy root with this line's id and name.
                        string sXmlChildTag = xmlDoc.DocumentElement.Name.ToString();
                        XmlNodeList rootNodes = xmlDoc.GetElementsByTagName(sXmlChildTag);
                        
                        // We have the policy in doc and can extract the name and id with no need to read entire file   
                        for (int i = 0; i < xmlDoc.GetElementsByTagName(sXmlChildTag).Count; i++)
                        {
                            #region get policy and insert it into table

                            try
                            {
                                // A root without an Enable attribute is recorded as N/A.
                                sEnable = rootNodes[i].Attributes["Enable"].Value.ToString();
                            }
                            catch
                            {
                                sEnable = "N/A";
                            }                            

                            try
                            {
                                string xml_full_path = "<" + sXmlChildTag + ">";
                                string sPASName = sXmlChildTag + "ID";
                                // Example: root tag Policy and id abc give the row PolicyID, the
                                // policy name, abc, the Enable value, Id, abc, "", <Policy>.
                                string[] row = { sPASName, sPolicyName, sPolicyId, sEnable, "Id", sPolicyId, "", xml_full_path };                                
                                SEPAnalyzerUtils.InsertDataIntoTable(DB, sPolicyTable, lSqliteMainTable, row);                             
                            }
                            catch (Exception ex)
                            {
                                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, ex.Message).Write(DB);
                            }

                            #endregion

                            // finding the attributes of current policy/xml tag and insert into a table
                            if (xmlConfigNode.HasChildNodes)
                            {
                                for (int nConfignode = 0; nConfignode < xmlConfigNode.ChildNodes.Count; nConfignode++)
                                {
                                    // Comment children of the config element are skipped. Every
                                    // other child is a property and needs an XmlPath attribute, or
                                    // it is logged and skipped.
                                    if (xmlConfigNode.ChildNodes[nConfignode].NodeType.ToString().Equals("Comment"))
                                    {
                                        continue;
                                    }

                                    string sPropertyXmlPath = string.Empty;
                                    try
                                    {
                                        sPropertyXmlPath = xmlConfigNode.ChildNodes[nConfignode].Attributes["XmlPath"].Value.ToString();
                                    }
                                    catch
                                    {
                                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Property XmlPath is missing! Processing being skipped.").Write(DB);
                                        continue;
                                    }

                                    // Dynamic defaults to "false", and only the exact string
                                    // "true" turns it on.
                                    string sPropertyDynamic = "false";
                                    try
                                    {
                                        sPropertyDynamic = xmlConfigNode.ChildNodes[nConfignode].Attributes["Dynamic"].Value.ToString();
                                    }
                                    catch
                                    {
                                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Property Dynamic is missing! Set to false.").Write(DB);                                        
                                    }

                                    // The dynamic lists are created on first use and then kept for
                                    // the life of the instance.
                                    if (sPropertyDynamic.Equals("true"))
                                    {
                                        // Initializing dynamic table with policy and property related information
                                        if (lSqliteDynamicTable == null)
                                        {
                                            lSqliteDynamicTable = new List<string>();
                                        }
                                        if (lDyPrimaryDataTypes == null)
                                            lDyPrimaryDataTypes = new List<List<PrimaryDataTypes>>();
                                    }
                                    
                                    // A property with no field children writes nothing.
                                    if (xmlConfigNode.ChildNodes[nConfignode].HasChildNodes)
                                    {
                                        #region Dynamic root tag attributes(i.e., immediately next to top level tag) as rows

                                        // An XmlPath equal to the root tag reads attributes of the
                                        // policy root itself. Dynamic has no effect in this
                                        // branch, and every row goes to the main table.
                                        if (sPropertyXmlPath.Equals(sXmlChildTag))
                                        {
                                            for (int i1 = 0; i1 < xmlConfigNode.ChildNodes[nConfignode].ChildNodes.Count; i1++)
                                            {
                                                string sAttribute = string.Empty;
                                                try
                                                {
                                                    // A field whose attribute is missing still adds an
                                                    // empty entry, which keeps the three lists aligned
                                                    // by index.
                                                    sAttribute = xmlConfigNode.ChildNodes[nConfignode].ChildNodes[i1].Attributes["Attribute"].Value.ToString();
                                                }
                                                catch
                                                {
                                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Field Attribute is missing!").Write(DB);
                                                }
                                                lXmlRootAttributes.Add(sAttribute);

                                                string sPasName = string.Empty;
                                                try
                                                {
                                                    sPasName = xmlConfigNode.ChildNodes[nConfignode].ChildNodes[i1].Attributes["PasName"].Value.ToString();
                                                }
                                                catch
                                                {
                                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Field PasName is missing!").Write(DB);
                                                }
                                                lXmlRootSepPasNames.Add(sPasName);

                                                string sDefaultValue = string.Empty;
                                                try
                                                {
                                                    sDefaultValue = xmlConfigNode.ChildNodes[nConfignode].ChildNodes[i1].Attributes["DefaultValue"].Value.ToString();
                                                }
                                                catch
                                                {
                                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Field DefaultValue is missing!").Write(DB);
                                                }
                                                lXmlRootDefaultValues.Add(sDefaultValue);
                                            }

                                            for (int i1 = 0; i1 < lXmlRootAttributes.Count; i1++)
                                            {
                                                string sAttribute = lXmlRootAttributes[i1];
                                                string sValue = "N/A";
                                                try
                                                {
                                                    // A missing attribute falls back to DefaultValue
                                                    // when that is non-empty, and otherwise stays N/A.
                                                    // An empty Attribute name also ends up in this
                                                    // fallback.
                                                    sValue = rootNodes[i].Attributes[lXmlRootAttributes[i1]].Value.ToString();
                                                    if (sValue.Contains("'"))
                                                    {
                                                        sValue = sValue.Replace("'", " ");
                                                    }
                                                }
                                                catch
                                                {
                                                    if (!lXmlRootDefaultValues[i1].Equals(""))
                                                    {
                                                        sValue = lXmlRootDefaultValues[i1];
                                                    }
                                                }
                                                string sSepPasName = lXmlRootSepPasNames[i1];
                                                
                                                // XML path above root tag is not needed as it would be equal to policy name,id
                                                try
                                                {
                                                    // Rows from the root branch record only the root tag
                                                    // as their path, for example <Policy>.
                                                    string xml_full_path = "<" + sXmlChildTag + ">";
                                                    string[] row = { sSepPasName, sPolicyName, sPolicyId, sEnable, sAttribute, sValue, "", xml_full_path };
                                                    SEPAnalyzerUtils.InsertDataIntoTable(DB, sPolicyTable, lSqliteMainTable, row);
                                                }
                                                catch (Exception ex)
                                                {
                                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "XmlDomainAnalysis: " + ex.Message).Write(DB);
                                                }
                                            }
                                            // Cleared for each property, so the next property and
                                            // the next policy root start with empty lists.
                                            lXmlRootAttributes.Clear();
                                            lXmlRootSepPasNames.Clear();
                                            lXmlRootDefaultValues.Clear();
                                        }

                                        #endregion

                                        #region Recursive parsing below root tag

                                        else
                                        {
                                            // Fresh lists for each non-root property.
                                            // XmlDomainParsing reads these fields, so they must be
                                            // filled before the call.
                                            lXmlAttributes = new List<string>();
                                            lXmlSepPasNames = new List<string>();
                                            lXmlDefaultValues = new List<string>();

                                            for (int xmlchild = 0; xmlchild < xmlConfigNode.ChildNodes[nConfignode].ChildNodes.Count; xmlchild++)
                                            {
                                                string sAttribute = string.Empty;
                                                try
                                                {
                                                    sAttribute = xmlConfigNode.ChildNodes[nConfignode].ChildNodes[xmlchild].Attributes["Attribute"].Value.ToString();
                                                }
                                                catch
                                                {
                                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Field Attribute is missing!").Write(DB);
                                                }
                                                lXmlAttributes.Add(sAttribute);

                                                string sPasName = string.Empty;
                                                try
                                                {
                                                    sPasName = xmlConfigNode.ChildNodes[nConfignode].ChildNodes[xmlchild].Attributes["PasName"].Value.ToString();
                                                }
                                                catch
                                                {
                                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Field PasName is missing!").Write(DB);
                                                }
                                                lXmlSepPasNames.Add(sPasName);

                                                string sDefaultValue = string.Empty;
                                                try
                                                {
                                                    sDefaultValue = xmlConfigNode.ChildNodes[nConfignode].ChildNodes[xmlchild].Attributes["DefaultValue"].Value.ToString();
                                                }
                                                catch
                                                {
                                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Field DefaultValue is missing!").Write(DB);
                                                }
                                                lXmlDefaultValues.Add(sDefaultValue);
                                            }
                                           
                                            // XML Parsing by calling method
                                            if (rootNodes[i].HasChildNodes)
                                            {
                                                // Recursion starts at the policy root with the root
                                                // tag as the path prefix. XmlPath must therefore
                                                // begin with the root tag, as in Policy\Rules\Rule.
                                                XmlDomainParsing(rootNodes[i], sPropertyXmlPath, sPropertyDynamic, sXmlChildTag, lSqliteMainTable, sPolicyTable);
                                            }
                                            // Cleared after the call, because XmlDomainParsing
                                            // only reads these lists while it runs.
                                            lXmlAttributes.Clear();
                                            lXmlDefaultValues.Clear();
                                            lXmlSepPasNames.Clear();
                                        }

                                        #endregion
                                    }                                    
                                }                                
                            }                                                        
                        }

                        xmlFs.Close();
                        xmlFs.Dispose();
                    }
                }
            }

            sr.Close();
            sr.Dispose();

            if (lSqliteMainTable != null)
            {
                lSqliteMainTable = null;
            }

            return bXmlAnalyze;
        }

        // Method to parse xml
        private void XmlDomainParsing(XmlNode xmlDomainNode, string sPropertyXmlPath, string sPropertyDynamic, string sXmlTagName, List<PrimaryDataTypes> lPrimaryDataTypes, string sPolicyTable)
        {
            // Walks the children of xmlDomainNode, building each child's path as
            // sXmlTagName\childName, and handles any child whose path equals sPropertyXmlPath. A
            // non-matching child with children of its own is searched with the longer path. For
            // Policy\Rules\Rule, the call on the root tests Policy\Rules, recurses into Rules, and
            // matches Rule there. After a match, bXmlPath stays true, so neither the matching
            // child nor any later sibling is searched further.
            bool bXmlPath = false;
            string[] sXmlPathParts = Regex.Split(sPropertyXmlPath, @"\\");
            // The last path part is the tag being looked for. A configuration that targets
            // ObsoleteItem, which ValidateAndReplace removes from the files, is logged.
            string sChildTagName = sXmlPathParts[sXmlPathParts.Length - 1];
            if (sChildTagName.Equals("ObsoleteItem"))
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "sChildTagName: " + sChildTagName).Write(DB);
            }
            // Display path for the XML_FullPath column: Policy\Rules\Rule becomes
            // Policy><Rules><Rule, and is later wrapped as <Policy><Rules><Rule>.
            string sXmlPath = sPropertyXmlPath.Replace(@"\", "><");
            if (xmlDomainNode.HasChildNodes)
            {
                int nDomainChild = 0;
                for (; nDomainChild < xmlDomainNode.ChildNodes.Count; nDomainChild++)
                {
                    string sChildXmlPath = sXmlTagName + @"\" + xmlDomainNode.ChildNodes[nDomainChild].Name.ToString();
                    if (sChildXmlPath.Equals(sPropertyXmlPath))
                    {
                        bXmlPath = true;
                        if (sPropertyDynamic.Equals("true"))
                        {
                            // The table name joins the main table, the parent tag and the matched
                            // tag; for example, table Policies with path Policy\Rules\Rule gives
                            // Policies_Rules_Rule. A matched path always contains a backslash, so
                            // index Length - 2 is in range.
                            string sSqliteDynamicTable = sPolicyTable + "_" + sXmlPathParts[sXmlPathParts.Length - 2] + "_" + xmlDomainNode.ChildNodes[nDomainChild].Name.ToString();
                            string sSqliteDynamicTableFound = string.Empty;

                            int nSqliteDynamicTable = 0;
                            // Searches the existing dynamic tables. When none matches, the loop
                            // ends with the index at Count, which is where the new name and
                            // columns are appended below, so the index works for both cases.
                            for (nSqliteDynamicTable = 0; nSqliteDynamicTable < lSqliteDynamicTable.Count; nSqliteDynamicTable++)
                            {
                                if (sSqliteDynamicTable.Equals(lSqliteDynamicTable[nSqliteDynamicTable]))
                                {
                                    sSqliteDynamicTableFound = lSqliteDynamicTable[nSqliteDynamicTable];
                                    break;
                                }
                            }

                            if (sSqliteDynamicTableFound.Equals(""))
                            {
                                sSqliteDynamicTableFound = sPolicyTable + "_" + sXmlPathParts[sXmlPathParts.Length - 2] + "_" + xmlDomainNode.ChildNodes[nDomainChild].Name.ToString();
                                lSqliteDynamicTable.Add(sSqliteDynamicTableFound);

                                // Columns are PolicyName, PolicyID, then one per PasName in field
                                // order. A table keeps the columns of the property that created it
                                // first.
                                List<PrimaryDataTypes> lDyphPrimaryDataTypes = new List<PrimaryDataTypes>();
                                lDyphPrimaryDataTypes.Add(new PrimaryDataTypes("PolicyName", "string"));
                                lDyphPrimaryDataTypes.Add(new PrimaryDataTypes("PolicyID", "string"));

                                for (int xmlArttr = 0; xmlArttr < lXmlSepPasNames.Count; xmlArttr++)
                                {
                                    lDyphPrimaryDataTypes.Add(new PrimaryDataTypes(lXmlSepPasNames[xmlArttr], "string"));
                                }
                                lDyPrimaryDataTypes.Add(lDyphPrimaryDataTypes);

                                // Create table in database                                
                                SEPAnalyzerUtils.CreateSDBZTable(DB, sSqliteDynamicTableFound, lDyphPrimaryDataTypes);
                            }

                            // insert policy name and id 
                            List<PrimaryDataTypes> lDyphPrimaryDataTypesFound = lDyPrimaryDataTypes[nSqliteDynamicTable];
                            // val[0] and val[1] hold the policy, and the nth entry of
                            // lXmlAttributes goes to val[n + 2].
                            string[] val = new string[lDyphPrimaryDataTypesFound.Count];
                            val[0] = sPolicyName;
                            val[1] = sPolicyId;

                            // Read attributes               
                            for (int xmlArttr = 0; xmlArttr < lXmlAttributes.Count; xmlArttr++)
                            {
                                string sValue = "N/A";

                                try
                                {
                                    // If the attribute is not on the matched element, it is looked
                                    // up on that element's first child. If that also fails, N/A is
                                    // kept and logged; DefaultValue is not used on this dynamic
                                    // path.
                                    sValue = xmlDomainNode.ChildNodes[nDomainChild].Attributes[lXmlAttributes[xmlArttr]].Value.ToString();
                                }
                                catch
                                {
                                    if (xmlDomainNode.ChildNodes[nDomainChild].HasChildNodes)
                                    {
                                        try
                                        {
                                            sValue = xmlDomainNode.ChildNodes[nDomainChild].ChildNodes[0].Attributes[lXmlAttributes[xmlArttr]].Value.ToString();
                                        }
                                        catch
                                        {
                                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, "Attribute \"" + lXmlAttributes[xmlArttr] + "\" not found!").Write(DB);
                                        }
                                    }
                                }                                
                                val[xmlArttr + 2] = sValue;
                            }

                            // Insert into table                           
                            try
                            {
                                SEPAnalyzerUtils.InsertDataIntoTable(DB, sSqliteDynamicTableFound, lDyphPrimaryDataTypesFound, val);     
                            }
                            catch (Exception ex)
                            {
                                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, ex.Message).Write(DB);
                            }
                            
                        }
                        else
                        {                            
                            // Read the Sys Attributes from the current Xml node            
                            for (int i = 0; i < lXmlAttributes.Count; i++)
                            {
                                string sAttribute = lXmlAttributes[i];
                                string sValue = "N/A";
                                string sInnerText = string.Empty;
                                // An empty Attribute name takes the element's InnerText instead,
                                // with an empty value. A named attribute that is absent falls back
                                // to a non-empty DefaultValue, and otherwise to N/A.
                                if (!sAttribute.Equals(""))
                                {
                                    try
                                    {
                                        sValue = xmlDomainNode.ChildNodes[nDomainChild].Attributes[lXmlAttributes[i]].Value.ToString();
                                    }
                                    catch
                                    {
                                        if (!lXmlDefaultValues[i].Equals(""))
                                        {
                                            sValue = lXmlDefaultValues[i];
                                        }
                                    }                                    
                                }
                                else
                                {
                                    sInnerText = xmlDomainNode.ChildNodes[nDomainChild].InnerText.ToString();
                                    sValue = "";
                                }
                                string sSepPasName = lXmlSepPasNames[i];
                                
                                try
                                {
                                    // Example: Policy\Rules\Rule is written as
                                    // <Policy><Rules><Rule>.
                                    string xml_full_path = "<" + sXmlPath + ">";
                                    string[] row = { sSepPasName, sPolicyName, sPolicyId, sEnable, sAttribute, sValue, sInnerText, xml_full_path };
                                    SEPAnalyzerUtils.InsertDataIntoTable(DB, sPolicyTable, lPrimaryDataTypes, row);
                                }
                                catch (Exception ex)
                                {
                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Info, ex.Message).Write(DB);
                                }
                            }
                        }
                    }

                    // Recursion happens only while no child at this level has matched, and the
                    // child's full path becomes the new prefix.
                    if (!bXmlPath)
                    {
                        if (xmlDomainNode.ChildNodes[nDomainChild].HasChildNodes)
                        {
                            XmlDomainParsing(xmlDomainNode.ChildNodes[nDomainChild], sPropertyXmlPath, sPropertyDynamic, sChildXmlPath, lPrimaryDataTypes, sPolicyTable);
                        }
                    }
                }
            }
        }
    }
}
