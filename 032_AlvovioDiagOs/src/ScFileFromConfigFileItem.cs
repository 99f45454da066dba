/*
 * Holds the settings for one file whose location is read from a config file. These cover where its
 * content goes, size and recency limits, expansion, view and archive folder. ScBinaryFilesByConfig
 * requires exactly one such item and passes it to ParseLogPath.
 */
using System;
using System.Xml.XPath;

using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    public class ScFileFromConfigFileItem: ScriptItem
    {
        #region Public Instance Properties

        public String ConfigFile { get; set; }
        public String ParseString { get; set; }

        public SystemView SystemView { get; set; }

        public ScExternalCmd.CollectionDestType FileDestination { get; set; }
        public UInt64 SizeLimit { get; set; }
        public Int32 MostRecent { get; set; }
        public ExpandBy ExpandBy { get; set; }

        /// <summary>
        /// Optional viewconfig key which can be passed as array element
        /// </summary>
        public String ViewPath { get; set; }

        #region Sdss Properties
        public String DirInArchive { get; set; }
        #endregion

        #endregion

        #region Constructors

        public ScFileFromConfigFileItem()
            : base()
        {
            // Unlike ScExternalCmd, which defaults to SDB, items default to the binary SDBZ
            // destination.
            FileDestination = ScExternalCmd.CollectionDestType.SDBZ;
        }

        #endregion

    }
}
