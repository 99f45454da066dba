using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using System.Collections.Generic;


using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Converts XML job and history files into text files under DestinationDir and adds each one to
    /// the archive under ArchiveDir.
    /// </summary>
    public class Common_PQH_PQJ
    {
        public Common_PQH_PQJ(Db _Db, string TempDestination, string DirInArchive)
        {
            _DB = _Db;
            FileToWriteTo = string.Empty;
            DestinationDir = TempDestination;
            ArchiveDir = DirInArchive;
        }
        /// <summary>
        /// This function obtains a list of files in a folder
        /// based on path and filespec.
        /// </summary>
        /// <param name="FilePath">Specify the path of the files.</param>
        /// <param name="FileSpec">Specify the type of files to get.</param>
        /// <returns>List<string></returns>
        public List<string> GetListofFiles(string FilePath, string FileSpec)
        {
            List<string> Results = new List<string>();
            try
            {
                string p = Expand.Value(_DB, Expand.By.Venv, FilePath);
                // The file spec is lower-cased before matching; on failure the error is logged and
                // an empty or partial list is returned.
                string[] FilePaths = Directory.GetFiles(p, FileSpec.ToLower());
                foreach (string filename in FilePaths)
                {
                    Results.Add(filename);
                }
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Stopped, ("Exception Caught in GetListofFiles(): " + e.ToString())).Write(_DB);
            }
            return Results;
        }
        /// <summary>
        /// This function converts the file to .txt file and adds it to the archive.
        /// </summary>
        /// <param name="Header">Must specify a non-blank string.</param>
        /// <param name="ParseFileName">Must specify a pqh or pqj file. 
        /// If you specify some other kind of file, the file will be saved as a .txt file, but
        /// if the file is of a diffferent XML format the formating will not be as accurate.</param>
        /// <returns>SdCmdTbl.Status.</returns>
        public SdCmdTbl.Status ParseFileToTextAndArchive(string Header, string ParseFileName)
        {
            // Results stays Problem on success and only becomes Stopped on an exception, so
            // callers cannot tell success from an empty file name.
            SdCmdTbl.Status Results = SdCmdTbl.Status.Problem;
            XmlDocument xdom = new XmlDocument();
            // A null resolver keeps Load from fetching external DTDs or entities named in the
            // file.
            xdom.XmlResolver = null;

            try
            {
                FileToWriteTo = SetFileToWriteTo(ParseFileName);
                if (!string.IsNullOrEmpty(FileToWriteTo))
                {
                    // The header is written before the XML loads, so a file that fails to parse
                    // still leaves a header-only text file, which is not archived.
                    WriteToFile(Header + " File Information from: " + ParseFileName);
                    WriteToFile("\n");
                    xdom.Load(ParseFileName);
                    //Start parsing for values and attributes.
                    ParseNode(xdom.FirstChild);
                    AddFileToArchive(FileToWriteTo);
                }
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Stopped, ("Exception Caught in ParseFileToTextAndArchive(): " + e.ToString())).Write(_DB);
                Results = SdCmdTbl.Status.Stopped;
            }
            return Results;
        }
        /// <summary>
        /// This function parses a xml node attribute values;
        /// and writes an element to the specified files in a key=value format.
        /// It first obtains Attributes, then writes the values.
        /// It then goes to the Nodes child and parses the information
        /// in the children and then moves to the next sibling and repeats
        /// the loop.
        /// </summary>
        /// <param name="CurrNode"></param>
        internal void ParseNode(XmlNode CurrNode)
        {
            try
            {
                // Walks this node and all its following siblings, recursing into children.
                for (; CurrNode != null; CurrNode = CurrNode.NextSibling)
                {
                    #region Node level Attributes
                    if (CurrNode.Attributes != null)
                    {
                        
                        foreach (XmlAttribute Attr in CurrNode.Attributes)
                        {
                            System.Type VariantType = typeof(bool);
                            // Attributes whose name contains "vt" in any case are treated as a
                            // variant type code and the element value is printed instead of the
                            // attribute.
                            if (!Attr.Name.ToLower().Contains("vt".ToLower()))
                            { //if it doesn't contain the string vt. Do not translate
                                WriteToFile(Attr.Name + " = " + Attr.Value);
                            }
                            else
                            {//it contains the type string VT.
                                // A non-numeric attribute value throws here and ends parsing of
                                // the remaining siblings at this level, which is logged.
                                VariantType = FromVtType(Convert.ToInt32(Attr.Value));
                                string str = string.Empty;
                                str = CurrNode.Name + " = ";
                                // A single child is usually the text node, so the element's inner
                                // content is its value.
                                if (CurrNode.ChildNodes.Count == 1)
                                {//if the node has 1 child, it means that the description is going to be directly under the node.
                                    if (VariantType == typeof(bool))
                                    {
                                        // Boolean values print as True for any nonzero content and
                                        // False for zero; a value outside Int16 range throws.
                                        str += Convert.ToBoolean(Convert.ToInt16(CurrNode.InnerText));
                                    }
                                    else
                                    {
                                        str += CurrNode.InnerXml;
                                    }
                                }
                                else
                                {//else let main loop take care of inner nodes.
                                    str += "\n";
                                }
                                WriteToFile(str);
                            }

                        }
                    }
                    #endregion

                    #region Node elements
                    // Children are written after the attributes, giving a depth-first listing.
                    if (CurrNode.ChildNodes.Count > 0) { ParseNode(CurrNode.FirstChild); }
                    #endregion
                }
            }
            catch (Exception e1)
            {
                new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Stopped, ("Exception Caught in ParseNode(): " + e1.ToString())).Write(_DB);
            }
        }
        /// <summary>
        /// This function sets the file to write to with the a unique
        /// file name taken from the InFileName string variable passed in.
        /// </summary>
        /// <param name="InFileName">Must pass in a valid file name.</param>
        /// <returns>returns the file that will be written to.</returns>
        internal string SetFileToWriteTo(string InFileName)
        {
            string Results = System.String.Empty;
            if (!string.IsNullOrEmpty(InFileName))
            {
                // Keeps the part from the last backslash, so the leading separator joins
                // DestinationDir directly; a name without a backslash or a dot throws.
                string TempFile = InFileName.Remove(0, InFileName.LastIndexOf("\\"));
                InFileName = DestinationDir + TempFile.Remove(TempFile.LastIndexOf(".")) + ".txt";
                int i = 0;
                // An existing output is never overwritten; suffixes stack, for example a.txt
                // becomes a_0.txt, then a_0_1.txt.
                while (File.Exists(InFileName))
                {
                    string TempFileName = InFileName;
                    TempFileName = TempFileName.Insert(TempFileName.LastIndexOf("."), "_" + i.ToString());
                    InFileName = TempFileName;
                    i++;
                }
                Results = InFileName;
            }
            return Results;
        }
        /// <summary>
        /// This function writes one line to the desired file.
        /// </summary>
        /// <param name="LineToWrite">Line of string information to write</param>
        internal void WriteToFile(string LineToWrite)
        {

            // Nothing is written until SetFileToWriteTo has produced a name.
            if (!string.IsNullOrEmpty(FileToWriteTo))
            {
                try
                {
                    // The file is opened and closed for every line, so each line is flushed before
                    // the next write.
                    using (StreamWriter sw = File.AppendText(FileToWriteTo))
                    {
                        sw.WriteLine(LineToWrite);
                    }
                    
                }
                catch (Exception e)
                {
                    new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Stopped, ("Exception Caught in WriteToFile(): " + e.ToString())).Write(_DB);
                }
            }
        }
        /// <summary>
        /// This function adds a file to archive.
        /// </summary>
        /// <param name="fileInTemp">file path into temp.
        ///  The files will be added to the report rptResults folder.</param>
        private void AddFileToArchive(string fileInTemp)
        {
            // Errors while archiving are suppressed, and the path is used as given without
            // variable expansion.
            ScBinaryFile File = new ScBinaryFile
            {
                AutoError = ScriptItem.ErrorHandling.Suppress,
                SystemView = SystemView.Current,
                ExpandBy = Expand.By.None,
                DirInArchive = ArchiveDir,
                Path = fileInTemp
            };
            ScBinaryFiles Script = new ScBinaryFiles();
            Script.Items.Add(File);
            Script.DirectCmd(new ObjectName(this), fileInTemp, null);
        }
        /// <summary>
        /// Translates VartType to a types.
        /// </summary>
        /// <param name="vartype">The VARTYPE to translate.</param>
        /// <returns>The type corresponding to the VARTYPE or typeof(object) if vartype is not matched.</returns>
        internal System.Type FromVtType(Int32 vartype)
        {
            switch (vartype)
            {
                // Unmatched codes map to object; VT_EMPTY maps to null, which never equals
                // typeof(bool) in ParseNode.
                default:
                    return typeof(object);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_EMPTY:
                    return null;
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_NULL:
                    return typeof(DBNull);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_I2:
                    return typeof(Int16);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_I4:
                    return typeof(Int32);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_R4:
                    return typeof(float);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_R8:
                    return typeof(Double);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_CY:
                    return typeof(decimal);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_DATE:
                    return typeof(DateTime);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_BSTR:
                    return typeof(string);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_DISPATCH:
                    return typeof(object);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_ERROR:
                    return typeof(Int32);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_BOOL:
                    return typeof(bool);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_VARIANT:
                    return typeof(object);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_UNKNOWN:
                    return typeof(object);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_DECIMAL:
                    return typeof(decimal);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_I1:
                    return typeof(SByte);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_UI1:
                    return typeof(byte);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_UI2:
                    return typeof(UInt16);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_UI4:
                    return typeof(UInt32);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_I8:
                    return typeof(Int64);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_UI8:
                    return typeof(UInt64);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_INT:
                    return typeof(Int32);
                case (Int32)System.Runtime.InteropServices.VarEnum.VT_UINT:
                    return typeof(UInt32);
            }
        }


        #region Members
        public string DestinationDir;    //directory into temp where files go.
        public string ArchiveDir;         //directory into archive where files are added.
        internal Db _DB;
        internal string FileToWriteTo;
        #endregion
    }
}
