using System;
using System.Collections.Generic;
using System.IO;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
   /// <summary>
   /// This hides the details about how Syvenor def data are stored and how to look up Syvenor def file.
   /// </summary>
   public class HawkingDef : SyvenorDef
   {
      List<HawkingDefUsage> _HawkingDefUsageList = new List<HawkingDefUsage>();
      
      #region Speed

      /// <summary>
      /// Currently two levels of scan.
      /// Consider : As it goes, we'll learn more things, share it, clean it. Later.
      /// scanSpeed is just used for equal, rather than less by magnitude, for this moment.
      /// </summary>
      public enum Speed
      {
         Quick = 0,
         ForSupport = 1
      };
      #endregion

      internal Db Db
      {
         get;
         set;
      }

      /// <summary>
      /// The directory returned from GetCurrentDefsLocation
      /// </summary>
      internal IDirectoryInfo CurDefsDir;

      /// <summary>
      /// The directory returned from GetLastDefsLocation
      /// </summary>
      internal IDirectoryInfo LastDefsDir; // Content of files not read.

      /// <summary>
      /// The name of the product to which this def applies, derived from the def type.
      /// </summary>
      internal String HawkingDefProduct
      {
         get
         {
            // For example, a Type of EPClientIPSDefs gives the product name "Def.EPClientIPSDefs".
            return "Def." + Type.ToString();
         }
      }

      internal FileInfoCollector FileCollect
      {
         get;
         set;
      }

      /// <summary>
      /// Returns null for any def type with no case below, so callers must check for null.
      /// </summary>
      internal static HawkingDef Create(SyvenorDefTbl.Type defType)
      {
         switch (defType)
         {
            case SyvenorDefTbl.Type.SepDataVirusDefs32:
               return new SyvenorDataVirusDefs32();

            case SyvenorDefTbl.Type.EPClientAvengeDefs32:
               return new EPClientAvengeDefs();

            case SyvenorDefTbl.Type.EPClientVirusDefs32:
               return new EPClientVirusDefs();

            case SyvenorDefTbl.Type.EPClientBASHDefs32:
               return new EPClientBASHDefs();

            case SyvenorDefTbl.Type.EPClientSCDDefs32:
               return new EPClientSCDDefs();

            case SyvenorDefTbl.Type.EPClientIPSDefs32:
               return new EPClientIPSDefs();

            case SyvenorDefTbl.Type.EPClientIronRevocationDefs32:
               return new EPClientIronRevocationDefs();

            case SyvenorDefTbl.Type.EPClientIronSettingsDefs32:
               return new EPClientIronSettingsDefs();

            case SyvenorDefTbl.Type.EPClientIronWhiteListDefs32:
               return new EPClientIronWhiteListDefs();

            case SyvenorDefTbl.Type.EPClientEFAVTDefs:
               return new EPClientEFAVTDefs();

            case SyvenorDefTbl.Type.EPClientSRTSPSettingsDefs:
               return new EPClientSRTSPSettingsDefs();

            case SyvenorDefTbl.Type.EPClientNTPDefs:
               return new EPClientNTPDefs();

            case SyvenorDefTbl.Type.EPClientSMRDefs:
               return new EPClientSMRDefs();

            case SyvenorDefTbl.Type.EPClientHIDefs:
               return new EPClientHIDefs();

             case SyvenorDefTbl.Type.EPClientEDRDefs:
               return new EPClientEDRDefs();

             case SyvenorDefTbl.Type.EPClientSDSDefs:
                return new EPClientSDSDefs();

             case SyvenorDefTbl.Type.EPClientSTICDefs:
                return new EPClientSTICDefs();

             case SyvenorDefTbl.Type.SelsarexAntispamDefs32:
                return new SelsarexAntispamDefs();

             case SyvenorDefTbl.Type.SelsarexBASHDefs32:
                return new SelsarexBASHDefs();

             case SyvenorDefTbl.Type.SelsarexIPSDefs32:
                return new SelsarexIPSDefs();

             case SyvenorDefTbl.Type.SelsarexIronRevoDefs32:
                return new SelsarexIronRevoDefs();

             case SyvenorDefTbl.Type.SelsarexIronWhtDefs32:
                return new SelsarexIronWhtDefs();

             case SyvenorDefTbl.Type.SelsarexSCDDefs32:
                return new SelsarexSCDDefs();

             case SyvenorDefTbl.Type.SelsarexVirusDefs32:
                return new SelsarexVirusDefs();

             case SyvenorDefTbl.Type.SelsarexWebProtectionDefs:
                return new SelsarexWebProtectionDefs();

             case SyvenorDefTbl.Type.SelsarexEfaVTDefs:
                return new SelsarexEfaVTDefs();

             case SyvenorDefTbl.Type.SelsarexSRTSPSettingsDefs:
                return new SelsarexSRTSPSettingsDefs();
            
            default:
               return null;
         }
      }

      #region AbstractMethods
      /// <summary>
      /// Determine if the def product is installed on the system.
      /// </summary>
      /// <returns></returns>
      internal virtual bool IsDefInstalled()
      {
         // The base class reports not installed, so a def type counts as present only when its
         // subclass overrides this.
         return false;
      }

      /// <summary>
      /// Have the reg key info collect all the registry data it needs.
      /// </summary>
      /// <param name="hawkingDefReg"></param>
      virtual internal void CollectDefReg(HawkingDefReg hawkingDefReg)
      {
      }
      #endregion

      #region Internal methods

      /// <summary>
      /// This method is used to determine if something is installed by looking at a registry value and 
      /// collect its value and verify that it exists.
      /// </summary>
      /// <param name="regPath"></param>
      /// <param name="regValue"></param>
      /// <returns></returns>
      internal bool IsDefInstalled(String regPath, String regValue)
      {
         try
         {
            // Dir is set as a side effect even when the folder turns out to be missing.
            Dir = DirectoryInfo.LookupFromRegistryValue(Db, regPath, regValue, SystemView.Current);

            return FsObject.IsPresent(Dir);
         }
         catch (System.Exception)
         {
         }

         return false;
      }

      /// <summary>
      /// This method is mostly use in the 12.1 client. This is a special case for a few definitions to look at a registry path with subpath and use the PathExpansionMap to expand the return value
      /// mostly used for new DefWatch.
      /// </summary>
      internal bool IsDefInstalledPEM(string regValue, string additionalPath)
      {
          try
          {
              // The map value may itself hold further %name% tokens, which FromPathExpansionMap
              // resolves before the sub path is appended.
              string def_dir = FromPathExpansionMap(regValue, SystemView.Current);

              Dir = DirectoryInfo.LookupByPath(Db, def_dir + additionalPath, SystemView.Current);

              return FsObject.IsPresent(Dir);
          }
          catch (System.Exception)
          {
          }

          return false;
      }

      /// <summary>
      /// Determines if a Syvenor def file folder contains a usage text file and def info text file
      /// </summary>
      /// <returns></returns>
      internal bool IsUsageAndDefInfoPresent()
      {
          return FsObject.IsPresent(UsageFile) && FsObject.IsPresent(DefInfoFile);
      }

      /// <summary>
      /// Collect all the info about the SyvenorDef Dir, mostly used to look at Last Def Update file folder.
      /// </summary>
      internal void CollectBaseDefFolder()
      {
         // ParseDefInfo and ParseUsage need Dir to be set first, since both read files under
         // Dir.UID and build paths from Dir.NativePath.
         FileCollect.CollectAllFilesInDirectory(Dir.NativePath, SystemView.Native);
         ParseDefInfo();
         ParseUsage();
      }

      /// <summary>
      /// Collect the Syvenor def folder info and its sub folders determined by usage and def info text files found from the local system. 
      /// </summary>
      /// <param name="progress"></param>
      internal void CollectCurrentDefs(ProgressController progress)
      {
         // The usage folders are only visited when definfo.dat named a current defs folder.
         if (CurDefsDir != null)
         {
            // Each folder is collected once per def type; a folder already in the database is
            // skipped.
            if (!SyvenorDefDir.IsCollected(Db, Type, CurDefsDir))
            {
               new HawkingDefDir(this, CatalogOs).Collect(CurDefsDir, SyvenorDefDirTbl.Type.CurrentDefs, progress);
            }

            foreach (HawkingDefUsage usage in _HawkingDefUsageList)
            {
               if (!SyvenorDefDir.IsCollected(Db, Type, usage.Dir))
               {
                  new HawkingDefDir(this, CatalogOs).Collect(usage.Dir, SyvenorDefDirTbl.Type.RecentAlvovioDefs, progress);
               }
            }
         }

         // The def row and its registry data are written only once per def type and folder.
         if (!IsCollected())
         {
            Write(Db);

            HawkingDefReg.Collect(this);
         }
      }

      internal void CollectAllDefs()
      {
      }
      #endregion

      #region Methods for Defs that need it
      /// <summary>
      /// Parse info from definfo.dat to assign folder locations to SyvenorDefDir class .
      /// </summary>
      private void ParseDefInfo()
      {
         IFileInfo file;

         if (GetDefTextFile(Dir.UID, "definfo.dat", out file))
         {
            DefInfoFile = file;

            try
            {
               String fileData = TextFileCollector.GetFile(Db, DefInfoFile.UID, FormatType.Product);

               // Both CRLF and LF endings are accepted, and blank lines are dropped.
               string[] arr = fileData.Split(new string[] { "\r\n", "\n" }, 
                  StringSplitOptions.RemoveEmptyEntries);

               foreach (String line in arr)
               {
                  // Only key=value lines are used, where the key must name a SyvenorDefDirTbl.Type
                  // item.
                  if(line.Contains("="))
                     SetDefDir(line);
               }
            }
            catch (System.Exception)
            {
            }
         }
      }

      /// <summary>
      /// Get the file contents by going through Db to look at file contents and create a new temp directory for it.
      /// </summary>
      /// <param name="dirUid"></param>
      /// <param name="fileName"></param>
      /// <param name="fileInfo"></param>
      /// <returns></returns>
      private bool GetDefTextFile(long dirUid, string fileName, out IFileInfo fileInfo)
      {
         var file = new TextFileCollector(fileName);
         file.Product = HawkingDefProduct;

         var uid = file.Collect(Db, FileCollect, dirUid);
         fileInfo = FileInfo.Lookup(Db, uid);
         // Counts as found only when the file exists and its contents were collected, since
         // callers read those contents next.
         return FsObject.IsPresent(fileInfo) && fileInfo.AreContentsCollected;
      }

      /// <summary>
      /// Collect data and set it to the SyvenorDefDir object.
      /// </summary>
      /// <param name="line"></param>
      private void SetDefDir(string line)
      {
         string[] strArr = line.Split(new char[] { '=' });
         try
         {
            // A key that is not an enum item, or a line with no value after '=', throws and the
            // line is skipped.
            SyvenorDefDirTbl.Type type = SdConvert.GetEnumItem<SyvenorDefDirTbl.Type>(strArr[0]);
            String path = Path.Combine(Dir.NativePath, strArr[1]);

            if (type == SyvenorDefDirTbl.Type.CurrentDefs)
            {
               CurDefsDir = DirectoryInfo.LookupByPath(Db, path, SystemView.Native);
            }
            else if (type == SyvenorDefDirTbl.Type.LastUpdatedDefs)
            {
               LastDefsDir = DirectoryInfo.LookupByPath(Db, path, SystemView.Native);
            }
         }
         catch (System.Exception)
         {
         }
      }

      /// <summary>
      /// Parse info from usage.dat to assign folder locations to SyvenorDefDir class .
      /// </summary>
      private void ParseUsage()
      {
         IDirectoryInfo defDirInfo = null;
         IFileInfo fileInfo = null;

         if (GetDefTextFile(Dir.UID, "usage.dat", out fileInfo))
         {
            UsageFile = fileInfo;

            try
            {
               String fileData = TextFileCollector.GetFile(Db, UsageFile.UID, FormatType.Product);

               string[] arr = fileData.Split(new string[] { "\r\n", "\n" }, 
                  StringSplitOptions.RemoveEmptyEntries);

               foreach (String line in arr)
               {
                  // A line such as "[20240101.003]" starts a section; its folder, relative to Dir,
                  // applies to every key=value line after it until the next section.
                  if(line.StartsWith("["))
                  {
                     String dirLine = line.Replace("[", String.Empty);
                     dirLine = dirLine.Replace("]", String.Empty);

                     defDirInfo = DirectoryInfo.LookupByPath(Db, Path.Combine(Dir.NativePath, dirLine), SystemView.Native); 
                  }
                  else if(line.Contains("="))
                     SetUsageDir(defDirInfo, line);
               }
            }
            catch (System.Exception)
            {
            }
         }
      }

      /// <summary>
      /// Collect usage data and add it to the List <HawkingDefUsage>.
      /// </summary>
      /// <param name="defDir"></param>
      /// <param name="line"></param>
      private void SetUsageDir(IDirectoryInfo defDir, string line)
      {
         String[] lineData = line.Split(new char[] { '=' });
         // Only the key is kept; the value after '=' is dropped.
         String name = lineData.Length > 0 ? lineData[0] : line;

         _HawkingDefUsageList.Add(new HawkingDefUsage(this, defDir, name));
      }

      /// <summary>
      /// Determines if a Alvovio definition is collected already by checking SyvenorDefTbl and determine the folder location uid
      /// </summary>
      /// <returns></returns>
      private bool IsCollected()
      {
         Sql<SyvenorDefTbl> sql = new Sql<SyvenorDefTbl>(Db);
         sql.Where.And<int>(SyvenorDefTbl.DefTypeI, SqlWhere.Operator.Equals, (int)Type);
         sql.Where.And<long>(SyvenorDefTbl.DirUidFK, SqlWhere.Operator.Equals, Dir.UID);
         return sql.IsRowsReturned();
      }
      #endregion

      #region Virtual Methods
      /// <summary>
      /// Method helps to expand definition install folder based on registry values w/ PathExpansionMap.
      /// Needed when registry values look like %EPClient.RegKey.CurrentBaseDefs%
      ///       Alvovio Endpoint Protection\12.1.0.536.3100\Defs\VirusDefs
      /// PathExpansionMap can be found : 
      ///  HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\CurrentVersion\Common Client\PathExpansionMap
      /// </summary>
      /// <param name="regValue"></param>
      /// <param name="view"></param>
      /// <returns></returns>
      protected  virtual string FromPathExpansionMap(string regValue, SystemView view)
      {
          string sRegPathExpansionBase = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\Common Client\\PathExpansionMap";

          String sRegPath = string.Empty; ;
          String sRegValue;
          //Normalize to catch malformed token values
          try
          {
              StRegValue regPathExpansionValue = StRegValue.CollectValueOf(Db, sRegPathExpansionBase, regValue, view);
              sRegPath = regPathExpansionValue.ExpandedValue;

              // Each pass replaces the first %name% pair with its map value, for example
              // "%A%\Defs" with A set to "C:\P" gives "C:\P\Defs". A single unpaired '%' ends the
              // loop, and a value that refers back to its own token keeps the loop running.
              while (sRegPath.Contains("%"))
              {
                  int iPos = 0;
                  int iPos0;

                  iPos = sRegPath.IndexOf('%');
                  iPos0 = sRegPath.IndexOf('%', iPos + 1);

                  if (iPos0 == -1)
                  {
                      break;
                  }

                  sRegValue = sRegPath.Substring(iPos, iPos0 - iPos + 1);
                  regPathExpansionValue = StRegValue.CollectValueOf(Db, sRegPathExpansionBase, sRegValue.Trim('%'), view);
                  sRegPath = sRegPath.Replace(sRegValue, regPathExpansionValue.ExpandedValue);
              }
          }
          catch (Exception)
          {
          }

          return sRegPath;
      }

      #endregion

      public HawkingDef()
      {
      }

   }//--- HawkingDef

   //------------------------------------------------------------------------------------------------
   #region AvengeDef
   //-
   internal class EPClientAvengeDefs : HawkingDef
   {
      internal override bool IsDefInstalled()
      {
         return IsDefInstalled("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\InstalledApps", "AVENGEDEFS");
      }

      internal override void CollectDefReg(HawkingDefReg hawkingDefReg)
      {
         hawkingDefReg.CollectFromRegKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\SharedDefs");
      }
   }
   #endregion

   #region BASHDef
   internal class EPClientBASHDefs : HawkingDef
   {
      internal override bool IsDefInstalled()
      {
         return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\BASHDefs");
      }

      internal override void CollectDefReg(HawkingDefReg hawkingDefReg)
      {
         hawkingDefReg.CollectFromRegKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\SharedDefs\\BASHDefs");
      }
   }
   #endregion

   #region EDRDef
   internal class EPClientEDRDefs : HawkingDef
   {
      internal override bool IsDefInstalled()
      {
         return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\EDRDefs");
      }

      internal override void CollectDefReg(HawkingDefReg hawkingDefReg)
      {
         hawkingDefReg.CollectFromRegKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\SharedDefs\\EDRDefs");
      }
   }
   #endregion

   #region EFAVTDef
   internal class EPClientEFAVTDefs : HawkingDef
   {
      internal override bool IsDefInstalled()
      {
         return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\EfaVTDefs");
      }

      internal override void CollectDefReg(HawkingDefReg hawkingDefReg)
      {
         hawkingDefReg.CollectFromRegKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\SharedDefs\\EfaVTDefs");
      }
   }
   #endregion


   #region EPClientHIDefs
   internal class EPClientHIDefs : HawkingDef
   {
      internal override bool IsDefInstalled()
      {
         return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\HIDefs");
      }

      internal override void CollectDefReg(HawkingDefReg hawkingDefReg)
      {
         hawkingDefReg.CollectFromRegKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\SharedDefs\\HIDefs");
      }
   }
   #endregion

    #region IPSDefs
    internal class EPClientIPSDefs : HawkingDef
   {
      internal override bool IsDefInstalled()
      {
          return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\IPSDefs");
      }
      internal override void CollectDefReg(HawkingDefReg hawkingDefReg)
      {
         hawkingDefReg.CollectFromRegKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\SharedDefs\\IPSDefs");
      }
   }
    #endregion
    #region IronRevocationDefs
    internal class EPClientIronRevocationDefs : HawkingDef
    {
        internal override bool IsDefInstalled()
        {
            return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\IronRevocationDefs");
        }
        internal override void CollectDefReg(HawkingDefReg hawkingDefReg)
        {
            hawkingDefReg.CollectFromRegKey("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\SharedDefs\\IronRevocationDefs");
        }
    }
    #endregion


}//--- namespace
