using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Stores an HTML file that has already been written at FileNameWithPath as a collected file,
    /// adds an HTML view for it under ViewPath, and then deletes the file.
    /// </summary>
    public class ScHtmlCollector : Collector
    {
        #region Public Properties
        //
        // File Name
        public String FileNameWithPath
        {
            get;
            set;
        }
        // ViewPath
        public String ViewPath
        {
            get;
            set;
        }
        protected override bool AddNameToSource
        {
            get { return true; }
        }
        #endregion
        #region Public Functions
        //
        // Collect Data
        public override Tables.SdCmdTbl.Status Run()
        {
            Tables.SdCmdTbl.Status status = Tables.SdCmdTbl.Status.Completed;
            try
            {
                //
                // If the filename and path is not empty collect file
                if( !String.IsNullOrEmpty( FileNameWithPath ) )
                {
                    //
                    // Create the directory collector for the new file
                    Os.FileInfoCollector directory = new Os.FileInfoCollector( Db );
                    //
                    // Create the File collector  for our HTML Doc
                    Os.TextFileCollector file = new Os.TextFileCollector( FileNameWithPath, SystemView.Collected, FormatType.Html );
                    //
                    // Collect the file, the function will return the id the file was stored
                    Int64 fileID = file.Collect( Db, directory );
                    //
                    // If the fileID is not 0 then it was collected, so view it
                    if( fileID != 0 )
                    {
                        // Create the view
                        Os.ViewTextFile fileView = new Os.ViewTextFile();
                        //
                        // Set the fileId
                        fileView.FileId = fileID;
                        //
                        // Make sure it is set as a HTML
                        fileView.Format = FormatType.Html;
                        // Set the path
                        fileView.Path = ViewPath;
                        //
                        // Clear out the source
                        fileView.Source = new Framework.ObjectName();
                        //
                        // Write the view to the database
                        fileView.Write( Db );
                    }
                    // 
                    // Finished so remove the file
                    File.Delete( FileNameWithPath );
                }

                status = Tables.SdCmdTbl.Status.Completed;
            }
            catch( Exception e )
            {
                status = Tables.SdCmdTbl.Status.Failed;
                //
                // Write out error
                ( new Tables.CmdLogEntry( new ObjectName( this ), Tables.SdCmdLogTbl.EntryType.Error, e.Message + e.StackTrace ) ).Write( Db );
            }
            return status;
        }

        private void CreateHTMLDoc()
        {
            HtmlTable _table = new HtmlTable();
        }
        #endregion
    }
}
