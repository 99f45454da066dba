/*
 * Models one entry in a custom file collection list: a path, a localized status suffix, a database
 * row id and whether the file looks executable. It also builds the combined list a UI shows.
 * Getobjects first parses the text file in the execution directory into pending entries held in
 * _fileCollected. It then loads the stored rows whose Source is CustomFileCollector, and appends
 * pending entries whose path is not already stored. OpenDialog adds user-picked files to the same
 * pending list, and DeleteObject removes them from it.
 */
namespace Alvovio.Diag.Ui
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using System.IO;
    using Alvovio.Diag.Tables;
    using Alvovio.Help;

    [Localize]
    public class CollectedFileVar
    {
        /// <summary>
        /// Opens a new database handle on every access, so callers dispose it with using.
        /// </summary>
        public Db DataBase { get { return App.Current.Sdb.OpenDb();}}

        private string externalFilePath = string.Empty;
        /// <summary>
        /// Maps each path read from the text file to the text between its brackets, or to empty
        /// when a line has none; it is rebuilt on every read.
        /// </summary>
        private Dictionary<string, string> _txtFileLst;

        /// <summary>
        /// Pending entries from the dialog and the text file, kept across calls and merged into the
        /// result of Getobjects.
        /// </summary>
        private List<CollectedFileVar> _fileCollected;
        public string FilePath { get; set; }
        public LtString FileSuffix { get; set; }
        public long RowId { get; set; }
        public bool IsExecutable { get; set; }
        public bool IsNotCollected { get; set;}

        public CollectedFileVar()
        {
            FileSuffix = LtStringEx.Translate("Pending_LT");
            _fileCollected = new List<CollectedFileVar>();
            // Same path that CustomFileCollector.Run writes to, so the two classes share state
            // through this file.
            externalFilePath = App.Current.ExecutionDir + @"\BrileRoCustomFiles.txt";
        }

        public void OpenDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = LtString.Format("CollectedFileVar_AllFiles_LT", "(*.*)|*.*");
            try
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    foreach (string file in openFileDialog.FileNames)
                    { 
                        // An empty suffix makes the entry Pending, with IsNotCollected true.
                        _fileCollected.Add(CreateBinaryObject(file, string.Empty)); 
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ReadExternalInputFile()
        {
            string fileLine;
            _txtFileLst = new Dictionary<string, string>();
            if (File.Exists(externalFilePath))
            {
                StreamReader txtInputFile = new StreamReader(externalFilePath);
                while ((fileLine = txtInputFile.ReadLine()) != null)
                {
                    // A line "C:\a.txt [Collected]" splits into "C:\a.txt ", "Collected" and "",
                    // giving key "C:\a.txt" and value "Collected". The value is not trimmed, and
                    // the first line for a path wins.
                    string[] split = fileLine.Split(new[] { "[", "]" }, StringSplitOptions.None);
                    if (split.Length > 1)
                    {
                        if (!_txtFileLst.ContainsKey(split[0].Trim()))
                        {
                            _txtFileLst.Add(split[0].Trim(), split[1]);
                        }
                    }
                    // A line with no brackets yields one part, stored as a path with an empty
                    // suffix, which later shows as Pending.
                    if (split.Length == 1)
                    {
                        if (!_txtFileLst.ContainsKey(split[0].Trim()))
                        {
                            _txtFileLst.Add(split[0].Trim(), string.Empty);
                        }
                    }
                }
                txtInputFile.Close();
                string Suffix;
                foreach (string keyval in _txtFileLst.Keys)
                {
                    Suffix = string.Empty;
                    _txtFileLst.TryGetValue(keyval, out Suffix);
                    // Lines already marked Collected, compared case-insensitively, are skipped
                    // because Run also stores those paths as database rows; blank paths are
                    // skipped too.
                    if (!Alvovio.Help.LtStringEx.Translate("Collected_LT").ToLower().Equals(Suffix.ToLower()) && !string.IsNullOrEmpty(keyval))
                    {
                        _fileCollected.Add(CreateBinaryObject(keyval, Suffix));
                    }
                }
            }
        }

        public CollectedFileVar CreateBinaryObject(string filepath, string Suffix)
        {
            if (string.IsNullOrEmpty(filepath))
            {
                return new CollectedFileVar();
            }
            FileInfo fileInfo = new FileInfo(filepath);

            // The extension check ignores case: "C:\tools\run.BAT" gives ".bat" and counts as
            // executable.
            if (fileInfo.Extension.ToLower().Equals(".exe") || fileInfo.Extension.ToLower().Equals(".dll") || fileInfo.Extension.ToLower().Equals(".bat"))
            {
                IsExecutable = true;
            }
            else
            {
                IsExecutable = false;
            }

            // A non-empty suffix is kept as given, else Pending is used. IsNotCollected compares
            // the raw suffix case-sensitively, so an empty suffix gives true.
            return new CollectedFileVar
            {
                FilePath = fileInfo.FullName,
                FileSuffix = !string.IsNullOrEmpty(Suffix) ? Suffix : Alvovio.Help.LtStringEx.Translate("Pending_LT"),
                IsExecutable = IsExecutable,
                IsNotCollected = !string.Equals(Suffix, Alvovio.Help.LtStringEx.Translate("Collected_LT"))
            };
        }

        public List<CollectedFileVar> Getobjects()
        {
            ReadExternalInputFile();
            List<CollectedFileVar> appFiles = new List<CollectedFileVar>();
            // Selects only rows stored by CustomFileCollector, matched on its full type name.
            var varClasses = new SqlWhere()
                .And(SdVarClassTbl.Source, SqlWhere.Operator.Equal, typeof(CustomFileCollector).FullName);
            using (var db = DataBase)
            {
                foreach (var item in TableRow<SdVarClass, SdVarClassTbl>.LookupList(db, varClasses))
                {
                    // Each stored row is turned back into a CollectedFileVar, and IsNotCollected
                    // is recomputed from the stored suffix.
                    CollectedFileVar  file = (CollectedFileVar)item.GetObject(App.Current.ExecutionDir);
                    file.RowId = item.RowId;
                    file.IsNotCollected = !file.FileSuffix.Text.Equals(Alvovio.Help.LtStringEx.Translate("Collected_LT")) ? true : false;
                    appFiles.Add(file);
                }
            }
            foreach (CollectedFileVar item in _fileCollected)
            {
                // Stored rows take precedence: a pending entry is added only when no stored entry
                // has the same path, compared case-sensitively.
                CollectedFileVar fileObj = appFiles.Find(s => s.FilePath.Equals(item.FilePath));
                if (fileObj == null)
                {
                    appFiles.Add(item);
                }
            }
            return appFiles;
        }

        public void DeleteObject(CollectedFileVar cfv)
        {
            // Only the in-memory pending list changes, and stored rows are untouched. Removal uses
            // reference equality, as this class does not override Equals.
            _fileCollected.Remove(cfv);
        }
    }
}
