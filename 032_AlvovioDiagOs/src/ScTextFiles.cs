using Microsoft.Win32;
using System.Collections.Generic;
using System.Collections;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Os
{
    //--------------------------------------------------------------------------------
    /// <summary>Collect items selected for collection (e.g. files)</summary>
    //--------------------------------------------------------------------------------
    public class ScLicenseFiles : ScTextFiles<ScLicenseFile>
    {
        /// <summary>
        /// Resource key for the progress text shown while license files are collected.
        /// </summary>
        protected override string ProgressText { get { return "CollectLicFile_LT"; } }

        public ScLicenseFiles()
            : base()
        { }
    }

    //--------------------------------------------------------------------------------
    /// <summary>Collect items selected for collection (e.g. files)</summary>
    /// <typeparam name="T">A ScTextFile type</typeparam>
    //--------------------------------------------------------------------------------
    public abstract class ScTextFiles<T> : FileCollectorBase<T, ViewTextFileList, ViewTextFile> where T : ScTextFile
    {
        /// <summary>
        /// Resource key for the progress text shown while text files are collected.
        /// </summary>
        protected override string ProgressText { get { return "CollectTextFile_LT"; } }

        protected ScTextFiles()
            : base() { }
    }

    public class ScTextFiles : ScTextFiles<ScTextFile>
    {
        public ScTextFiles() : base() { }

        /// <summary>
        /// Builds the list from items that already exist and does not parse a script.
        /// </summary>
        public ScTextFiles(IEnumerable<ScTextFile> items) : base() {
            Items.AddRange(items); }
    }
}
