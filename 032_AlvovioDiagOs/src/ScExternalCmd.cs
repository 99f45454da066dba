/*
 * Runs an external program named by a script element and collects its output file, either into the
 * session database as text or into the archive as a binary file. The public Collect first calls
 * Init, which registers the command and expands ExePath through the registry or general expansion.
 * Init also builds a quoted output path in the private temp folder and a quoted executable path,
 * and may substitute the output path into the options. The virtual Collect then launches the
 * program through RunExternalCmd and records CmdStatus and log entries. On success it hands
 * OutFilePath to ScTextFiles or ScBinaryFiles according to FileDestination. Init must run first
 * because _ScriptCmd, Product and the expanded paths are only set there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml.XPath;

using Alvovio.Help;
using Alvovio.Help.Globals;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Class to support the ScExternalCmd element in the script.
    /// </summary>
    public class ScExternalCmd : ScriptItem
    {
        /// <summary>
        /// Several names are aliases: DatabaseDest, Private and ReportOnly equal SDB; SdbzDest
        /// equals SDBZ; COLLECTION_FILENAME_DIRECT and None equal TempDir. Collect therefore treats
        /// each alias exactly like its base value.
        /// </summary>
        public enum CollectionDestType
        {
            SDB,
            SDBZ,
            TempDir, // left in the temp folder, not collected
            DatabaseDest = SDB, SdbzDest = SDBZ,
            // NBU's license tool: its output file in the private temp folder, collected as text into the session database
            Private = SDB,
            // PELVEZO's performance monitor: the query's report goes into the database, a trace file stays where it is written
            ReportOnly = SDB, COLLECTION_FILENAME_DIRECT = TempDir,
            None = TempDir
        }

        /// <summary>
        /// Passed to the child process wait in RunExternalCmd; the constructor sets it to 300000.
        /// </summary>
        public int ProcessTimeOut { get; set; }

        /// <summary>
        /// Optional viewconfig key which can be passed as array element
        /// </summary>
        public string ViewPath { get; set; }

        /// <summary>
        /// This object stores the pattern that is used to build the final filename.
        /// If this element's value is not set, the default value is used.
        /// </summary>
        public string OutputFilename
        {
            get { return _outputFilename; }
            set { _outputFilename = value; }
        }
        /// <summary>
        /// A single space is the sentinel for no output file: Init then leaves OutFilePath empty,
        /// so nothing is appended to the command line.
        /// </summary>
        private string _outputFilename = " ";
        public String ExeName { get; set; }
        public String ExePath { get; set; }
        public String ExeOptions { get; set; }
        /// <summary>
        /// True selects RunExternalCmd.ExecuteApp, which counts success only when the process exits
        /// in time; false selects ExecuteApp_S.
        /// </summary>
        public bool RunUnrestricted { get; set; }
        /// <summary>
        /// Chooses how ExpandFilename expands ExePath: NativeRegValue and Wow64RegValue go through
        /// ExpandFromReg, every other value through Expand.Value.
        /// </summary>
        public ExpandBy ExpandBy { get; set; }
        public CollectionDestType FileDestination { get; set; }
        /// <summary>
        /// Only the first font is used, and only when ViewPath is set for an SDB destination.
        /// </summary>
        public List<DisplayFont> DisplayFonts { get; set; }
        public SystemView SystemView { get; set; }


        public String Product { get; private set; }
        /// <summary>
        /// Set by ExpandFilename, then replaced in Init by the quoted path joined with ExeName.
        /// </summary>
        public String ExePathExpanded { get; private set; }
        public String OutFilePath { get; private set; }
        /// <summary>
        /// Copied to the binary file only for the SDBZ destination and only when non-empty.
        /// </summary>
        public String DirInArchive { get; set; }

        public List<String> Groups { get; set; }
        /// <summary>
        /// Handed to Register in IsRegistered and updated to RanOk or RanError as Init and Collect
        /// proceed.
        /// </summary>
        public SdCmdTbl.Status CmdStatus = SdCmdTbl.Status.NotRan;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScExternalCmd"/> class.
        /// </summary>
        public ScExternalCmd()
        {
            RunUnrestricted = false;
            FileDestination = CollectionDestType.SDB;
            ExePath = App.Current.ExecutionDir;
            Groups = new List<string>();
            DisplayFonts = new List<DisplayFont>();
            SystemView = SystemView.Specific;
            ProcessTimeOut = 300000;
        }

        /// <summary>
        /// This function is called by a Script Object. It is a Script Object that has an Run element.
        /// </summary>
        public void Collect(Collector scriptCmd)
        {
            // Init returns false when registration fails or the executable path does not expand;
            // in that case the program is not launched.
            if (this.Init(scriptCmd))
            {
                this.Collect();
            }
        }


        [SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected virtual void Collect()
        {
            bool ExCmdRanOk = false;
            if (RunUnrestricted)
            {
                //Runs the process outside of the whole app
                if (!RunExternalCmd.ExecuteApp(this.ExePathExpanded, this.OutFilePath, this.ExeOptions, this.SystemView, this.ProcessTimeOut))
                {
                    //failed.
                    DebugLog.Current.Write(DebugLog.EntryType.Message, "Error with RunExternalCmd.ExecuteApp()");
                    CmdLogEntry log = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                        string.Format("Error with RunExternalCmd.ExecuteApp(): {0} {1}",
                        this.ExePathExpanded, this.ExeOptions));
                    this._ScriptCmd.Log(log);
                    CmdStatus = SdCmdTbl.Status.RanError;
                }
                else
                {
                    ExCmdRanOk = true;
                    DebugLog.Current.Write(DebugLog.EntryType.Message, "Success with RunExternalCmd.ExecuteApp()");
                    this._ScriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                        string.Format("Success with RunExternalCmd.ExecuteApp(): {0} {1}",
                            this.ExePathExpanded, this.ExeOptions)));

                    CmdStatus = SdCmdTbl.Status.RanOk;
                }
            }
            else if (!RunExternalCmd.ExecuteApp_S(this.ExePathExpanded, this.OutFilePath, this.ExeOptions, this.SystemView, this.ProcessTimeOut))
            {
                //failed.
                CmdLogEntry log = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                        string.Format("Error with RunExternalCmd.ExecuteApp_S(): {0} {1}",
                            this.ExePathExpanded, this.ExeOptions));
                this._ScriptCmd.Log(log);
                DebugLog.Current.Write(DebugLog.EntryType.Message, "Error with RunExternalCmd.ExecuteApp_S()");
                CmdStatus = SdCmdTbl.Status.RanError;
            }
            else
            {
                ExCmdRanOk = true;
                DebugLog.Current.Write(DebugLog.EntryType.Message, "Success with RunExternalCmd.ExecuteApp_S()");
                this._ScriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                     string.Format("Success with RunExternalCmd.ExecuteApp_S(): {0} {1}",
                           this.ExePathExpanded, this.ExeOptions)));

                CmdStatus = SdCmdTbl.Status.RanOk;
            }

            // Collection happens only after a successful run; on failure the log entry and
            // RanError status are the only outcome.
            if (ExCmdRanOk)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Message, "ExCmdRanOk==true");


                //if the filepath is not specified, set it to the default value
                if (String.IsNullOrEmpty(this.OutFilePath))
                {
                    // OutFilePath is empty either when OutputFilename was the space sentinel or
                    // when Init moved the path into ExeOptions. _Finaloutputfilepath keeps the
                    // path computed before that move, so in the sentinel case it is still empty.
                    this.OutFilePath = this._Finaloutputfilepath;
                }

                // Logging file path
                this._ScriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                                "OutFilePath: " + this.OutFilePath));

                //Depending on destination type (SDB, SDBZ), make downstream calls to collect Files
                switch (this.FileDestination)
                {
                    // Text destination: quotes added by SetFilePath are stripped first. The file
                    // is then read as a ScTextFile and collected through ScTextFiles.DirectCmd
                    // under this command's name plus OutputFilename.
                    case CollectionDestType.SDB:
                        {
                            DebugLog.Current.Write(DebugLog.EntryType.Message, "CollectionDestType.SDB");
                            ScTextFile scFileTxt = new ScTextFile
                            {
                                Path = this.OutFilePath.Replace("\"", ""), 
                                ExpandBy=ExpandBy.Unspecified, 
                                SystemView=SystemView.Current,
                            };
                            
                            if (string.IsNullOrEmpty(this.ViewPath) == false)
                            {
                                ViewTextFile vtf = new ViewTextFile
                                {
                                    Path=this.ViewPath
                                };

                                if (this.DisplayFonts.Count > 0)
                                {
                                    vtf.DisplayFont = this.DisplayFonts[0];
                                }

                                scFileTxt.Views.Add(vtf);
                            }
                            ScTextFiles scFilesTxt = new ScTextFiles { Items = {scFileTxt}, Name = _ScriptCmd.Name };
                            scFilesTxt.DirectCmd(new ObjectName(this), this.Name + "." + OutputFilename, this._ScriptCmd);
                            break;
                        }
                    // Binary destination: the file goes through ScBinaryFiles with this command's
                    // Groups and optional DirInArchive, named after the collector rather than this
                    // command. TempDir and its aliases match no case, so the file is left
                    // uncollected.
                    case CollectionDestType.SDBZ:
                        {
                            DebugLog.Current.Write(DebugLog.EntryType.Message, "CollectionDestType.SDBZ");

                            ScBinaryFile scFileBin = new ScBinaryFile();
                            scFileBin.Path = this.OutFilePath.Replace("\"", "");
                            scFileBin.ExpandBy =  ExpandBy.Unspecified;
                            scFileBin.SystemView =  SystemView.Current;
                            
                            scFileBin.Groups = this.Groups;

                            if (string.IsNullOrEmpty(this.DirInArchive) == false)
                            {
                                scFileBin.DirInArchive = this.DirInArchive;
                            }
                          
                            ScBinaryFiles scFilesBin = new ScBinaryFiles {Items = {scFileBin}, Name = _ScriptCmd.Name};

                            scFilesBin.DirectCmd(new ObjectName(this), this._ScriptCmd.Name + "." + OutputFilename, this._ScriptCmd);
                            break;
                        }
                }
            }


        }

        /// <summary>
        /// Expands filePath against db using this command's ExpandBy setting.
        /// </summary>
        public String GetFilePath(Db db, String filePath)
        {
            return Expand.Value(db, ExpandBy, filePath);
        }

        /// <summary>
        /// Wraps instPath and inFileName in double quotes with one backslash between them. For
        /// example, C:\Tools and C:\Tools\ with app.exe both give "C:\Tools\app.exe" including the
        /// quotes. An empty instPath gives "\app.exe".
        /// </summary>
        public String SetFilePath(String instPath, String inFileName)
        {
            String a = @"""";
            a = a + instPath;
            if (a[a.Length - 1] == @"\"[0])
            {
                a = a + inFileName;
            }
            else
            {
                a = a + @"\" + inFileName;
            }
            a = a + @"""";
            // Collapses doubled backslashes, keeping a leading UNC "\\\\" prefix intact.
            bool isUnc = a.StartsWith(@"""\\");
            a = a.Replace(@"\\", @"\");
            if (isUnc)
            {
                // Example: \\srv\share and a.exe become "\srv\share\a.exe" after the replace, and
                // this step puts the second backslash back after the opening quote.
                a = @"""\" + a.Substring(1);
            }
            return a;
        }
        //Private Instance variables

        private String _Finaloutputfilepath;
        /// <summary>
        /// Set by Init and used afterwards for logging, expansion through its Db and RowId, and
        /// collection; it is null until Init runs.
        /// </summary>
        private Collector _ScriptCmd;

        #region Private Helper methods (with Null Argument Checks))

        /// <summary>
        /// The steps run in a fixed order. _ScriptCmd must be set before the first log entry, and
        /// registration must succeed before anything is expanded. ExpandFilename must fill
        /// ExePathExpanded before it is checked and quoted.
        /// </summary>
        private Boolean Init(Collector scriptCmd)
        {
            this._ScriptCmd = scriptCmd;
            
            #region 09/05/2013 - Debug code
            DebugLog.Current.Write(DebugLog.EntryType.Message, "Collect() - exepath: " + this.ExePath + " | sCmdLine: " + this.ExeOptions + " | Dump Path: " + this.OutputFilename);
            this._ScriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                                                "Collect() - exepath: " + this.ExePath + " | sCmdLine: " + this.ExeOptions + " | Dump Path: " + this.OutputFilename));
            #endregion

            if (!this.IsRegistered()) return false;

            // Set the product short name that is used to archive files
            this.Product = this._ScriptCmd.ShortName;
            
            #region DEBUG
            DebugLog.Current.Write(DebugLog.EntryType.Message, "Product : " + this.Product);
            #endregion
            this.ExpandFilename();
            
            //Either removed the filename if set to " " or use it
            this.OutFilePath = (this.OutputFilename != " ") ? SetFilePath(App.Current.PrivateTempDir, ((this.OutputFilename == " ") ? "" : this.OutputFilename)) : "";
            // Saved before the placeholder substitution below may clear OutFilePath, so Collect
            // can still find the output file.
            this._Finaloutputfilepath = this.OutFilePath;
            
            #region DEBUG
            DebugLog.Current.Write(DebugLog.EntryType.Message, "OutFilePath : " + this.OutFilePath);
            #endregion
            
            // Logging path
            this._ScriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                            "OutFilePath : " + this.OutFilePath));
            
            // When the options mention OUTPUTFILENAME, the whole option string is upper-cased and
            // %OUTPUTFILENAME% is replaced by the quoted output path; for example, -o
            // %outputfilename% becomes -O followed by that path. OutFilePath is then cleared so
            // RunExternalCmd does not append the path a second time.
            if (!string.IsNullOrEmpty(this.ExeOptions) && this.ExeOptions.ToUpper().Contains("OUTPUTFILENAME"))
            {
                this.ExeOptions = this.ExeOptions.ToUpper().Replace("%OUTPUTFILENAME%", this.OutFilePath);
                this.OutFilePath = "";
            }

            // An empty expansion result marks the command RanError and stops before anything is
            // launched.
            if (string.IsNullOrEmpty(this.ExePathExpanded))
            {
                #region DEBUG
                DebugLog.Current.Write(DebugLog.EntryType.Message, "ExePathExpand failed." + this.ExePathExpanded);
                #endregion
                CmdLogEntry log = new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                    "ExePathExpand Failed: " + this.ExePathExpanded);
                this._ScriptCmd.Log(log);
                CmdStatus = SdCmdTbl.Status.RanError;
                return false;
            }
            else
            {
                // Quoting with SetFilePath is why RunExternalCmd strips double quotes from the
                // executable path.
                this.ExePathExpanded = this.SetFilePath(this.ExePathExpanded, this.ExeName);
            }
            #region DEBUG
            DebugLog.Current.Write(DebugLog.EntryType.Message, "ExePathExpanded with quotations & filename : " + this.ExePathExpanded);
            #endregion


            return true;
        }

        private void ExpandFilename()
        {

            // Both branches expand against the collector's Db and RowId; only the registry branch
            // uses ExpandFromReg.
            if (this.ExpandBy == ExpandBy.NativeRegValue || this.ExpandBy == ExpandBy.Wow64RegValue)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Message,
                    "(ExpandBy == Expand.ExpandBy.NativeRegValue || ExpandBy == Expand.By.Wow64RegValue) - ExePath : " +
                    this.ExePath);

                this.ExePathExpanded = ExpandFromReg.Value(this._ScriptCmd.Db, this.ExpandBy, this.ExePath,
                    this._ScriptCmd.RowId, new ObjectName(this));

                this._ScriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                    "(ExpandBy == Expand.By.NativeRegValue || ExpandBy == Expand.By.Wow64RegValue) - ExePath : " +
                    this.ExePath));
            }
            else
            {
                DebugLog.Current.Write(DebugLog.EntryType.Message, "ELSE - ExePath : " + this.ExePath);
                this._ScriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                    "ELSE - ExePath : " + this.ExePath));
                this.ExePathExpanded = Expand.Value(this._ScriptCmd.Db, this.ExpandBy, this.ExePath, this._ScriptCmd.RowId,
                    new ObjectName(this));
            }
        }

        private bool IsRegistered()
        {
            // Register receives the current CmdStatus; only a RanError result stops Init, and any
            // other status lets the command continue.
            if (this.Register(this._ScriptCmd, new ObjectName(this), CmdStatus) == SdCmdTbl.Status.RanError)
            {
                this._ScriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.DetailedInfo,
                    "this.Register(scriptCmd, new ObjectName(this), _CmdStatus) == SdCmdTbl.Status.RanError)"));
                #region Debug
                DebugLog.Current.Write(DebugLog.EntryType.Message, "this.Register(scriptCmd, new ObjectName(this), _CmdStatus) == SdCmdTbl.Status.RanError)");
                #endregion
                CmdStatus = SdCmdTbl.Status.RanError;
                return false;
            }
            return true;
        }
      

        #endregion
    }
}
