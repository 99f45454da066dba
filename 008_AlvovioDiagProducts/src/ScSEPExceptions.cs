using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Collects the serdef.dat file that stores the exceptions
    /// and rolls the exceptions up as an XML parsable file
    /// </summary>
    public class ScSEPExceptions : Collector
    {
        /// <summary>
        /// Collects serdef.dat through a temporary script and aggregates it with the
        /// AggregateExceptions transform, then reads the exceptions back through the formatter.
        /// </summary>
        public override Tables.SdCmdTbl.Status Run()
        {

            ScSepDatFile.Xslt xslt = ScSepDatFile.Xslt.AggregateExceptions;
            string directory = "temp";
            ScSepDatFile script = new ScSepDatFile((SystemView)SystemView.CollectedSystemOnly, ExpandBy.Signature, directory,
                @"%EPClient.Folder.ConfigDir%\serdef.dat", xslt);

            /* Collect the serdef.dat master file that hold the master XML tree */
            ScSepDatFiles datFilesScript = new ScSepDatFiles(script);
            // When no Name is set, the class name is used as the command name.
            datFilesScript.DirectCmd(new ObjectName(this), Name == null ? "ScSEPExceptions" : Name);

            // Get the exceptions
            EPClientDataFormatter formatter = new EPClientDataFormatter(Db, ScriptItemList);
            var exceptions = formatter.Exceptions;

            return Tables.SdCmdTbl.Status.Complete;
        }
    }
}
