/*
 * Row describing a definition file, located by DirId and FileId. It records whether the file was
 * found in a directory, a catalog and a VGrd source, along with a SHA-1 string, its status,
 * catalog sections and a source text. It implements both missing-cross-reference interfaces. The
 * two methods mirror each other: files are checked through FsFiles on the FileUidFK column, and
 * directories through FsDirectories on the DirUidFK column.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SyvenorDefFile : TableRow<SyvenorDefFile, SyvenorDefFileTbl>, IGetMissingDirXRef<SyvenorDefFile>, IGetMissingFileXRef<SyvenorDefFile>
    {
        [FieldProperty(typeof(SyvenorDefFileTbl), SyvenorDefFileTbl.Fields.DirUidFK)]
        public Int64 DirId { get; set; }

        [FieldProperty(typeof(SyvenorDefFileTbl), SyvenorDefFileTbl.Fields.FileUidFK)]
        public Int64 FileId { get; set; }

        [FieldProperty(typeof(SyvenorDefFileTbl), SyvenorDefFileTbl.Fields.InDir)]
        public Boolean InDir { get; set; }

        [FieldProperty(typeof(SyvenorDefFileTbl), SyvenorDefFileTbl.Fields.InCat)]
        public Boolean InCat { get; set; }

        [FieldProperty(typeof(SyvenorDefFileTbl), SyvenorDefFileTbl.Fields.InVGrd)]
        public Boolean InVGrd { get; set; }

        [FieldProperty(typeof(SyvenorDefFileTbl), SyvenorDefFileTbl.Fields.VGrdSha1)]
        public string VGrdSha1 { get; set; }

        [FieldProperty(typeof(SyvenorDefFileTbl), SyvenorDefFileTbl.Fields.Sha1StatusI, SyvenorDefFileTbl.Fields.Sha1Status_LTH)]
        public SyvenorDefFileTbl.Sha1Status Sha1Status { get; set; }

        [FieldProperty(typeof(SyvenorDefFileTbl), SyvenorDefFileTbl.Fields.CatSections)]
        public string CatSections { get; set; }

        [FieldProperty(typeof(SyvenorDefFileTbl), SyvenorDefFileTbl.Fields.Source)]
        public String Source { get; set; }

        /// <summary>
        /// Uses only the db argument and the static column, so it gives the same result whichever
        /// instance it is called on.
        /// </summary>
        public ICollection<SyvenorDefFile> LookupMissingFileXRefList(Db db)
        {
            return FsFiles.GetMissingFileXRefs<SyvenorDefFile, SyvenorDefFileTbl>(db, SyvenorDefFileTbl.FileUidFK);
        }
        /// <summary>
        /// Same pattern as the file check above, applied to the directory foreign key.
        /// </summary>
        public ICollection<SyvenorDefFile> LookupMissingDirXRefList(Db db)
        {
            return FsDirectories.GetMissingDirXRefs<SyvenorDefFile, SyvenorDefFileTbl>(db, SyvenorDefFileTbl.DirUidFK);
        }
    }
}
