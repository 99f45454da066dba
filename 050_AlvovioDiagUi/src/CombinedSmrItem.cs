namespace Alvovio.Diag.Ui
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using Alvovio.Diag.Framework;
   using Alvovio.Diag.Framework.Win.SMR;
   using Alvovio.Diag.Smr;
   using Alvovio.Diag.Tables;
   using Alvovio.Help.DC;
   using SmrSideEffect = Alvovio.Diag.Tables.SmrSideEffect;
   using SmrLpTest = Alvovio.Diag.Tables.SmrLpTest;
 
   /// <summary>
   /// Corresponding entry to data row(s) in E_SMR_LP_FILE/E_SMR_FILE/both
   /// </summary>
   public class CombinedSmrItem : SmrItem
   {
      private long _FileId;
      private string _Name;
      private bool? _IsSigned;
      private long _SmrFileRowId;
      private long _SmrLpFileRowId;

      #region UI display properties

      /// <summary>
      /// UI status icon specifier
      /// </summary>
      public Alvovio.Diag.Tables.SdRptTbl.StatusType IconStatus
      {
         get
         {
            switch (Status)
            {
               case SmrLpFileTbl.StatusType.Remove:
                  return SdRptTbl.StatusType.Virus;
               case SmrLpFileTbl.StatusType.Good:
                  return SdRptTbl.StatusType.Good;
               case SmrLpFileTbl.StatusType.Investigate:
               case SmrLpFileTbl.StatusType.Submit:
                  return SdRptTbl.StatusType.Suspect;
               default:
                  return SdRptTbl.StatusType.Unknown;
            }
         }
      }

      /// <summary>
      /// UI status text string
      /// </summary>
      public string StatusText
      {
         get
         {
            switch (Status)
            {
               case SmrLpFileTbl.StatusType.Remove:
                  return "Remove_LT";
               case SmrLpFileTbl.StatusType.Good:
                  return "Good_LT";
               case SmrLpFileTbl.StatusType.Investigate:
               case SmrLpFileTbl.StatusType.Submit:
                  return "Investigate_LT / Submit_LT";
               default:
                  return "";
            }
         }
      }

      /// <summary>
      /// The lower value wins. With PE status Remove the score is at most -300, while Good, Error
      /// or None give int.MaxValue, so the LP score is used unchanged.
      /// </summary>
      public int Score
      {
         get
         {
            return Math.Min(LpScore, ScorePeStatus());
         }
      }

      public SmrProgram SmrProgram { get; set; }

      #endregion

      #region Properties from SmrItem

      public override long FileId { get { return _FileId; } }
      public override string Name { get { return _Name; } }

      public int LpScore { get; private set; }
      public bool MultipleExtensions { get; private set; }

      public bool IsSigned
      {
         get
         {
            if (_IsSigned.HasValue)
            {
               return _IsSigned.Value;
            }
            // Used only when no LP row set the signed flag, for PE-only or program items.
            return FileInfo != null && FileInfo.SigStatus == Alvovio.Diag.Framework.SigStatusType.Signed;
         }
      }
      public bool IsProtected { get { return FileInfo != null && FileInfo.IsProtected; } }

      public long FileSize
      {
         get
         {
            if (FileInfo == null || !FileInfo.Exists)
            {
               // -1 means no size is known because file info is missing or the file does not
               // exist.
               return -1;
            }
            return (long)(FileInfo.Size);
         }
      }
      public DateTime FileDate
      {
         get
         {
            if (FileInfo == null || !FileInfo.Exists)
            {
               return DateTime.MinValue;
            }
            DateTime tcreated = FileInfo.TimeCreated;
            DateTime tmodified = FileInfo.TimeModified;
            // The later of the creation and modification times; MinValue when the file is absent.
            return (tcreated > tmodified) ? tcreated : tmodified;
         }
      }

      private IEnumerable<SmrLpTest> mLpTests = null;
      public IEnumerable<SmrLpTest> LpTests
      {
         get
         {
            // Loaded once on first access and cached; items with FileId 0 get an empty list
            // without opening the database.
            if (mLpTests == null)
            {
               if (_FileId != 0)
               {
                  using (Db db = App.Current.Sdb.OpenDb())
                     mLpTests = SmrLpTest.LookupList(db, _FileId);
               }
               else
                  mLpTests = new SmrLpTest[0];
            }
            return mLpTests;
         }
      }

      #endregion

      // Status from LP for the file.
      private Alvovio.Diag.Tables.SmrLpFileTbl.StatusType mLpStatus;
      private Alvovio.Diag.Tables.SmrLpFileTbl.StatusType LpStatus
      {
         get { return mLpStatus; }
         // Setting LP status also refreshes Status and Recommend, so assign through this property
         // rather than the field.
         set { mLpStatus = value; Status = InterpretStatus(); Recommend = StatusToRecommend(this.Status); }
      }

      // Status from Pe for the file.
      private Alvovio.Diag.Tables.SmrLpFileTbl.StatusType mPeStatus;
      public Alvovio.Diag.Tables.SmrLpFileTbl.StatusType PeStatus
      {
         get { return mPeStatus; }
         set { mPeStatus = value; Status = InterpretStatus(); Recommend = StatusToRecommend(this.Status); }
      }

      /// <summary>
      /// Program type collected from pe
      /// </summary>
      public ProgramType ItemProgramType { get; set; }

      /// <summary>
      /// SMR_REASON from pe
      /// </summary>
      public string SmrReason { get; set; }

      /// <summary>
      /// SMR_TARGET from pe. Only used for 
      /// actual files.
      /// </summary>
      public string SmrTargetPath { get; set; }

      #region StatusPrecedence
      /// <summary>
      /// Lower index means more severe. InterpretStatus and CompareStatus both rely on this order,
      /// and a status missing from the list gets index -1, which sorts as more severe than Remove.
      /// </summary>
      private static List<SmrLpFileTbl.StatusType> StatusPrecedence = new List<SmrLpFileTbl.StatusType>()
      {
         SmrLpFileTbl.StatusType.Remove,
         SmrLpFileTbl.StatusType.Submit,
         SmrLpFileTbl.StatusType.Investigate,
         SmrLpFileTbl.StatusType.Good,
         SmrLpFileTbl.StatusType.Error,
         SmrLpFileTbl.StatusType.None,
      };
      #endregion

      public static List<CombinedSmrItem> LookupList(Alvovio.Diag.Framework.Db db)
      {
         List<SmrLpFile> lp_files = new List<SmrLpFile>(SmrLpFile.LookupList(db));
         List<SmrFile> pe_files = new List<SmrFile>(SmrFile.LookupList(db));
         List<CombinedSmrItem> combined_list = CombineItems(lp_files, pe_files);
         AssociateFileInfo(combined_list, db);
         return combined_list;
      }

      /// <summary>
      /// Merge join over two lists sorted by FileId: each FileId present in one list yields one
      /// item, and a FileId in both yields a single combined item. Duplicate ids within one list
      /// are not collapsed, and the pairing after them depends on their order.
      /// </summary>
      private static List<CombinedSmrItem> CombineItems(List<SmrLpFile> lp_files, List<SmrFile> pe_files)
      {
         List<CombinedSmrItem> combined_list = new List<CombinedSmrItem>();

         // Sorting both lists is required; the walk below only advances the side with the smaller
         // id, so unsorted input would split matching rows into separate items.
         lp_files.Sort((a, b) => a.FileId.CompareTo(b.FileId));
         pe_files.Sort((a, b) => a.FileId.CompareTo(b.FileId));

         // Iterate through both sets, and combine the results.
         int lp_index = 0;
         int pe_index = 0;
         // Each pass consumes at least one row, so the loop ends after at most lp_files.Count +
         // pe_files.Count passes.
         while (true)
         {
            // Null if we're out of items.
            SmrLpFile lp_file = lp_index < lp_files.Count ? lp_files[lp_index] : null;
            SmrFile pe_file = pe_index < pe_files.Count ? pe_files[pe_index] : null;

            // If there are no more, break.
            if (lp_file == null && pe_file == null) { break; }

            // If lp is null, set combined to the pe data, and continue.
            if (lp_file == null)
            {
               combined_list.Add(new CombinedSmrItem(pe_file)); ;
               pe_index++; continue;
            }

            // If pe is null, set combined to the lp data, and continue.
            if (pe_file == null)
            {
               combined_list.Add(new CombinedSmrItem(lp_file));
               lp_index++; continue;
            }

            // If the lp row is the lower file id, set the combined list to the lp row and continue to the next lp row
            if (lp_file.FileId < pe_file.FileId)
            {
               combined_list.Add(new CombinedSmrItem(lp_file));
               lp_index++; continue;
            }

            // If the pe row is the lower file id, set the combined list to the pe row and continue to the next pe row
            if (lp_file.FileId > pe_file.FileId)
            {
               combined_list.Add(new CombinedSmrItem(pe_file));
               pe_index++; continue;
            }
            // Both files have the same id. Combine and Increment
            combined_list.Add(new CombinedSmrItem(lp_file, pe_file));
            lp_index++; pe_index++; continue;
         }

         return combined_list;
      }

      /// <summary>
      /// Builds an item for a program that is not a file: FileId stays 0, so file info, reputation,
      /// path and hashes are all skipped.
      /// </summary>
      public CombinedSmrItem(Alvovio.Diag.Framework.Win.SMR.SmrProgram program)
      {
         _FileId = 0;
         _Name = program.Target;

         this.Type = LtString.Format(program.Type);

         LpStatus = SmrLpFileTbl.StatusType.None;

         ItemProgramType = program.Type;
         PeStatus = SmrLpFileTbl.StatusType.None;
         SmrProgram = program;
         SmrRep = new SmrRep();
      }

      /// <summary>
      /// Copy Constructor
      /// </summary>
      /// <param name="that"></param>
      private CombinedSmrItem(CombinedSmrItem that)
      {
         _FileId = that._FileId;
         _Name = that.Name;
         this.Type = that.Type;
         // LpStatus is set before PeStatus, so Status is recomputed when PeStatus is assigned and
         // ends up matching the source.
         this.LpStatus = that.LpStatus;
         this.LpScore = that.LpScore;
         _SmrLpFileRowId = that._SmrLpFileRowId;
         _IsSigned = that._IsSigned;
         this.ItemProgramType = that.ItemProgramType;
         this.MultipleExtensions = that.MultipleExtensions;
         this.PeStatus = that.PeStatus;
         this._SmrFileRowId = that._SmrFileRowId;
         this.SmrProgram = that.SmrProgram;
         FileInfo = that.FileInfo;
         this.SmrRep = that.SmrRep;
      }

      /// <summary>
      /// Combinator Constructor
      /// </summary>
      /// <param name="lp"></param>
      /// <param name="pe"></param>
      private CombinedSmrItem(SmrLpFile lp, SmrFile pe)
      {
         // Combining rows of different files would attach one file's PE data to another's LP data.
         if (lp.FileId != pe.FileId)
         {
            throw new System.ArgumentException("Mismatch in building combined SMR item");
         }

         // PE is applied after LP, so PE values for the name, type and program type overwrite the
         // LP ones.
         this.SetProperties(lp);
         this.SetProperties(pe);

         this.SetSmrProgram();
      }

      /// <summary>
      /// LP only constructor
      /// </summary>
      private CombinedSmrItem(SmrLpFile lp)
      {
         this.SetProperties(lp);

         this.SetSmrProgram();
      }

      /// <summary>
      /// PE only constructor
      /// </summary>
      private CombinedSmrItem(SmrFile pe)
      {
         this.SetProperties(pe);

         this.SetSmrProgram();
      }

      /// <summary>
      /// Common set function for LP Tables
      /// </summary>
      /// <param name="lp"></param>
      private void SetProperties(SmrLpFile lp)
      {
         _FileId = lp.FileId;
         _Name = lp.FileName;
         this.Type = LtString.Format(lp.FileType);
         this.LpStatus = lp.Status;
         this.LpScore = lp.Score;
         _SmrLpFileRowId = lp.RowId;
         // Only a digital signature reputation source counts as signed here; false otherwise, so
         // IsSigned never falls back to FileInfo for LP rows.
         _IsSigned = lp.StatusSource == SmrLpFileTbl.StatusSourceType.RepDigiSig;
         ItemProgramType = lp.FileType;
         if (this.FileId != 0)
         {
            this.MultipleExtensions = LpaTests.CountExtensions(this.Name) > 1;
         }
      }

      /// <summary>
      /// Common set function for PE tables
      /// </summary>
      /// <param name="pe"></param>
      private void SetProperties(SmrFile pe)
      {
         _FileId = pe.FileId;
         _Name = pe.Name;
         Type = LtString.Format(pe.SmrType);
         SmrReason = pe.SmrReason;
         SmrTargetPath = pe.SmrTarget;
         // Without a reputation database during the scan, a real file's PE status is forced to
         // Good; non-file entries (id 0) keep their PE status.
         if (Alvovio.Diag.Smr.ThreatScanSettings.Current.WasRepDbAvailableDuringScan || _FileId == 0)
         { 
            PeStatus = pe.Status;
         }
         else
         { 
            PeStatus = SmrLpFileTbl.StatusType.Good;
         }
         _SmrFileRowId = pe.RowId;
         ItemProgramType = pe.SmrType;

         if (this.FileId != 0)
         {
            this.MultipleExtensions = LpaTests.CountExtensions(this.Name) > 1;
         }
      }

      /// <summary>
      /// Set the SmrProgram
      /// </summary>
      private void SetSmrProgram()
      {
         // Check if this is the same session. 
         if (AppUi.Current.IsSameSession() && ThreatScan.Current != null)
         {
            if (this.FileId != 0)
            {
               if (ThreatScan.Current.SmrProgramMap != null)
               {
                  SmrProgram program = null;
                  if (ThreatScan.Current.SmrProgramMap.TryGetValue(FileId, out program))
                  {
                     SmrProgram = program;
                  }
               }
            }
            else
            {
               if (ThreatScan.Current.SmrNonFileProgramMap != null && SmrTargetPath != null)
               {
                  SmrProgram program = null;
                  var key = new KeyValuePair<ProgramType, string>(ItemProgramType, SmrTargetPath);
                  if (ThreatScan.Current.SmrNonFileProgramMap.TryGetValue(key, out program))
                  {
                     SmrProgram = program;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Clone the item.
      /// </summary>
      public CombinedSmrItem Clone()
      {
         return new CombinedSmrItem(this);
      }

      #region Get functions from E_SmrFile_Rep_X_X

      protected override void SetFileInfo()
      {
         // No point if we don't have an id set.
         if (_FileId == 0) { return; }

         this.SetFileInfoFromDb(_FileId);
      }
      #endregion

      #region Get functions from E_SmrReg_Rep_X_X

      protected override void SetSmrRep()
      {
         if (_FileId == 0) { return; }

         SetSmrRep(_FileId);
      }
      #endregion

      #region Populate collection of name/value pairs from Smr tables
      public override void FillInfoList()
      {
         // Empty
      }
      #endregion
      
      #region Recommendations

      /// <summary>
      /// CanLocate
      /// </summary>
      public override bool CanLocate
      {
         get
         {
            return AppUi.Current.IsSameMachine() && _FileId != 0;
         }
      }

      /// <summary>
      /// CanCopy
      /// </summary>
      public override bool CanCopy
      {
         get
         {
            return CanLocate;
         }
      }

      #endregion
      
      #region Properties
      /// <summary>
      /// FilePath
      /// </summary>
      public override string FilePath
      {
         get
         {
            // A FileId other than 0 with no FileInfo attached yields an empty path.
            if (_FileId != 0 && FileInfo != null) 
               return FileInfo.NativePath;

            return "";
         }
      }

      /// <summary>
      /// MD5
      /// </summary>
      public override string MD5
      {
         get
         {
            if (_FileId != 0 && FileInfo != null)
               return FileInfo.MD5;

            return "";
         }
      }

      /// <summary>
      /// SHA256
      /// </summary>
      public override string SHA256
      {
         get
         {
            if (_FileId != 0 && FileInfo != null)
               return FileInfo.SHA256;

            return "";
         }
      }

      #endregion

      #region SideEffect

      #region Get functions from E_SmrReg_Rep_X_X
      protected override IEnumerable<SmrSideEffect> GetSideEffects()
      {
         // Row ids are positive only for items that came from a PE row.
         if (_SmrFileRowId > 0)
         {
            using (Db db = App.Current.Sdb.OpenDb())
               return SmrSideEffect.LookupList(db, _SmrFileRowId);
         }

         return base.GetSideEffects();
      }
      #endregion

      #endregion

      #region CompareStatus

      /// <summary>
      /// Return -1, 0, 1 if a is a greater, same,
      /// or smaller severity than b.
      /// </summary>
      /// <param name="a"></param>
      /// <param name="b"></param>
      /// <returns></returns>
      public static int CompareStatus(SmrLpFileTbl.StatusType a, SmrLpFileTbl.StatusType b)
      {
         // Returns a negative value when a is more severe, following the precedence list.
         int a_ind = StatusPrecedence.IndexOf(a);
         int b_ind = StatusPrecedence.IndexOf(b);
         return a_ind.CompareTo(b_ind);
      }

      #endregion

      #region SetStatus

      /// <summary>
      /// Select the more severe status between the LP, and PE status
      /// </summary>
      /// <returns></returns>
      private SmrLpFileTbl.StatusType InterpretStatus()
      {
         int lp_index = StatusPrecedence.IndexOf(this.LpStatus);
         int pe_index = StatusPrecedence.IndexOf(this.PeStatus);
         // On equal indexes the PE status is returned; the two values are then the same.
         return (lp_index < pe_index) ? this.LpStatus : this.PeStatus;
      }

      #endregion
      #region SetScore

      /// <summary>
      /// Returns a numeric score based upon the PE status of the file.
      /// The item score is the lower of this value and the LP score.
      /// </summary>
      private int ScorePeStatus()
      {
         switch (PeStatus)
         {
               // Remove, lowest score.
            case Alvovio.Diag.Tables.SmrLpFileTbl.StatusType.Remove:
               return -300;
               // Investigate and Submit are equivalently scored.
            case Alvovio.Diag.Tables.SmrLpFileTbl.StatusType.Investigate:
            case Alvovio.Diag.Tables.SmrLpFileTbl.StatusType.Submit:
               return -100;
            case Alvovio.Diag.Tables.SmrLpFileTbl.StatusType.Good:
            case Alvovio.Diag.Tables.SmrLpFileTbl.StatusType.Error:
            case Alvovio.Diag.Tables.SmrLpFileTbl.StatusType.None:
            default:
               return int.MaxValue;
         }
      }

      #endregion

      #region Status to Recommendation

      /// <summary>
      /// Converts the LP status to a SmrItem.RecommendType.
      /// </summary>
      /// <param name="status">The LP status</param>
      /// <returns>An Immediate Action Recommendation enum, 
      /// should reference the SmrItem.RecommendType.</returns>
      private SmrItem.RecommendType StatusToRecommend(Alvovio.Diag.Tables.SmrLpFileTbl.StatusType status)
      {
         // Quick switch on status
         switch (status)
         {
            case SmrLpFileTbl.StatusType.Good:
               return RecommendType.Good;
            case SmrLpFileTbl.StatusType.Remove:
               return RecommendType.Remove;
            case SmrLpFileTbl.StatusType.Submit:
               return RecommendType.Submit;
            // Investigate, Error, None and any other status all map to Investigate.
            default:
               return RecommendType.Investigate;
         }
      }

      #endregion

      #region To Rep Files

      /// <summary>
      /// Converts the item to a threat scan item.
      /// </summary>
      /// <returns>A threat scan item holding the data members</returns>
      public Alvovio.Diag.Smr.ThreatScan.Item ToThreatScanItem()
      {
         var item = new Alvovio.Diag.Smr.ThreatScan.Item(this.FileId, this.ItemProgramType);
         item.NativePath = this.FilePath;
         item.Program = this.SmrProgram;

         item.LPScore = this.LpScore;
         item.LPStatus = this.LpStatus;
         // The status source is always reset to None, whatever the LP row recorded.
         item.LPStatusSource = SmrLpFileTbl.StatusSourceType.None;

         if (this.FileId != 0 && this.FileInfo != null)
         {
            item.sigStatus = this.FileInfo.SigStatus;
            item.MD5 = this.MD5;
            item.SHA256 = this.SHA256;
         }
         else
         {
            item.sigStatus = Alvovio.Diag.Framework.SigStatusType.NOP;
         }

         return item;
      }
      #endregion


      /// <summary>
      /// Builds a lookup of file info referenced from both tables; when both hold the same UID, the
      /// entry from the PE table replaces the LP one.
      /// </summary>
      private static void AssociateFileInfo(List<CombinedSmrItem> items, Db db)
      {
         Dictionary<long, IFileInfo> index = new Dictionary<long, IFileInfo>();
         foreach (var info in Alvovio.Diag.Os.FileInfo.LookupReferenced(db, SmrLpFileTbl.FileIdFK, null))
         {
            index[info.UID] = info;
         }
         foreach (var info in Alvovio.Diag.Os.FileInfo.LookupReferenced(db, SmrFileTbl.FileIdFK, null))
         {
            index[info.UID] = info;
         }
         foreach (var item in items)
         {
            if (item.FileId != 0)
            {
               try
               {
                  // The empty catch leaves FileInfo unset when the id has no entry in the lookup.
                  item.FileInfo = index[item.FileId];
               }
               catch
               {
               }
            }
         }

      }
   }
}
