using System.Collections.Generic;
using System.Xml.XPath;



using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Collects every file matching FileSpec under FilePath, converts each to text and adds it to
    /// the archive.
    /// </summary>
    public class ScPQHToTxt : Collector
    {
        #region Members

        /// <summary>
        /// Collected items are stored in a class derived from ItemWithName,
        /// which has a Source property. Source is always interesting if the
        /// calling context is searching for items that may have more than
        /// one source to find an item.
        /// </summary>

        protected override bool AddNameToSource { get { return true; } }

        public string DirInArchive { get; set; }

        /// <summary>
        /// Specified path where source files could but stored.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Specified string header for files.
        /// </summary>
        public string Header { get; set; }
        public string FileSpec { get; set; }
        #endregion


        #region FUNCTIONS
        /// <summary>
        /// Returns Nothing when no file matched, otherwise the status of the last file that did not
        /// report Problem.
        /// </summary>
        SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.Nothing;

        public override SdCmdTbl.Status Run()
        {
            Common_PQH_PQJ Common = new Common_PQH_PQJ(Db, App.Current.PrivateTempDir, DirInArchive);
            
           List<string> PQHFiles=Common.GetListofFiles(FilePath, FileSpec);            
           SdCmdTbl.Status tempStatus;
           foreach (string str in PQHFiles) 
           {
               tempStatus = Common.ParseFileToTextAndArchive(Header, str);
               // Problem is the normal result of a parse, so only Stopped replaces the running
               // status.
               if (tempStatus != SdCmdTbl.Status.Problem) { _CmdStatus = tempStatus; }
           }

            return _CmdStatus;
        }

        #endregion
    }
}
