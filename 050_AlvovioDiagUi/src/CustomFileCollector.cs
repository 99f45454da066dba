/*
 * Runs a custom file collection. The paths in FinalFileList are submitted as one binary file list
 * command, and the native paths of the resulting items are gathered. These paths are then recorded
 * twice: as lines marked Collected in the text file in the execution directory, and as SdVarClass
 * rows sourced from this type. CollectedFileVar reads both back to build its list. Run calls
 * AddedFile before the two writes because they consume the Fuids it fills.
 */
namespace Alvovio.Diag.Ui
{
    using System.Collections.Generic;
    using Framework;
    using Os;
    using Tables;
    using System.IO;

    public class CustomFileCollector : Collector
    {
        /// <summary>
        /// Native paths gathered by AddedFile, without duplicates, kept for the life of the
        /// instance.
        /// </summary>
        List<string> Fuids = new List<string>();
        string externalFilePath = string.Empty;
        public Db DataBase { get { return App.Current.Sdb.OpenDb(); } }

        /// <summary>
        /// Static, so the command name suffix keeps growing across all instances:
        /// CustomCollection1, CustomCollection2 and so on.
        /// </summary>
        private static int counter;
        public List<string> FinalFileList { get; set; }
        public bool IncludeSubFolders { get; set; }

        public override SdCmdTbl.Status Run()
        {
            externalFilePath = App.Current.ExecutionDir + @"\BrileRoCustomFiles.txt";
            var status = SdCmdTbl.Status.Pass;
            // A null or empty list leaves both stores untouched, and Run still returns Pass.
            if (FinalFileList != null && FinalFileList.Count > 0)
            {
                AddedFile(FinalFileList);
                WriteToExternalInputFile(Fuids);
                WriteToVarClass(Fuids);
            }

            return status;
        }

        SdCmdTbl.Status AddedFile(List<string> filePaths)
        {
            counter++;
            if (filePaths != null && filePaths.Count > 0)
            {
                var files = new ScBinaryFiles();
                ScBinaryFile file;
                foreach (string path in filePaths)
                {
                    file = new ScBinaryFile();
                    file.Path = path;
                    file.ExpandBy = ExpandBy.Explicit;
                    file.SystemView = SystemView.Strict;
                    file.Groups.Add("CustomFileCollection");
                    files.Items.Add(file);
                }

                var view = new ViewBinaryFileList { Path = @"\\CustomFiles_LT" };
                view.Groups.Add("CustomFileCollection");
                files.Views.Add(view);

                files.Name = "FileUpload";
                files.DirectCmd(new ObjectName(this), "CustomCollection" + counter.ToString());
                // Each item id from the list is resolved to a native path, and a path already in
                // Fuids is not added again.
                foreach (long uid in files.ItemUIDs)
                {
                    Alvovio.Help.DC.IFileInfo fileInfo = Os.FileInfo.Lookup(Db, uid);
                    if (!Fuids.Contains(fileInfo.NativePath))
                    {
                        Fuids.Add(fileInfo.NativePath);
                    }
                }
                return SdCmdTbl.Status.Fail;
            }
            return SdCmdTbl.Status.Na;
        }

        public void WriteToExternalInputFile(List<string> _updateList)
        {
            // The file is recreated empty, then WriteAllLines replaces its contents, so earlier
            // lines, including Pending ones, are dropped.
            File.Create(externalFilePath).Close();
            List<string> _fileList = new List<string>();
            string suffex;
            foreach (string s in _updateList)
            {
                suffex = string.Empty;
                // Writes each line as "path [Collected]", the bracket form that
                // ReadExternalInputFile parses.
                suffex = string.Format("{0} [{1}]", s, Alvovio.Help.LtStringEx.Translate("Collected_LT"));
                _fileList.Add(suffex);
            }
            File.WriteAllLines(externalFilePath, _fileList.ToArray());
        }

        public void DeleteVarClassEntries(List<int> RowIds)
        {
            // A null or empty list means every row sourced from this type is deleted; otherwise
            // only the given row ids are deleted.
            if (RowIds != null && RowIds.Count > 0)
            {
                using (var db = DataBase)
                {
                    foreach (int rows in RowIds)
                    {
                        SdVarClass.Delete(db, rows);
                    }
                }
            }
            else
            {
                var varClasses = new SqlWhere()
                    .And(SdVarClassTbl.Source, SqlWhere.Operator.Equal, typeof(CustomFileCollector).FullName);

                using (var db = DataBase)
                {
                    foreach (var item in TableRow<SdVarClass, SdVarClassTbl>.LookupList(db, varClasses))
                    {
                        SdVarClass.Delete(db, item.RowId);
                    }
                }
            }
        }

        public void WriteToVarClass(List<string> _updateList)
        {
            // Clears all earlier rows from this source first, so the table holds just the latest
            // list.
            DeleteVarClassEntries(null);
            foreach (string s in _updateList)
            {
                var File = new CollectedFileVar { FilePath = s, FileSuffix = Alvovio.Help.LtStringEx.Translate("Collected_LT") };
                var varclass = new SdVarClass("SharedUi.dll", File, new ObjectName(this));
                varclass.Write(Db);
            }
        }
    }
}
