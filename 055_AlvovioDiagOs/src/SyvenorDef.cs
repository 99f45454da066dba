using System;
using System.Collections.Generic;
using System.Data;

using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
   /// <summary>
   /// This class is used to define a Syvenor Def File. Holds the syvenor def information and logic to parse the sym def and associated file folders in to the system.
   /// </summary>
   public class SyvenorDef
   {
      /// <summary>
      /// This will determines how many timess the hawking def needs to iterate the CatalogBaseDir folder. If this value is equal
      /// to the OS architecture, it will iterate one time to process the root install location. If its grater it will iterate for
      /// more catalog_base_dir_path location to process different attributes of one def.
      /// </summary>
      public enum CatalogType
      {
          /// <summary>
          /// PerOs resolves to the architecture of the analysed system, while Win32 and Win64 force
          /// x86 or x64.
          /// </summary>
          PerOs,
          Win32,
          Win64
      }

      /// <summary>
      /// Identify the type of definition
      /// </summary>
      public SyvenorDefTbl.Type Type
      {
         get;
         set;
      }

      public IDirectoryInfo Dir
      {
         get;
         set;
      }

      /// <summary>
      /// Points to a file which defines the recent and last run usage paths of the def Dir.
      /// </summary>
      public IFileInfo UsageFile
      {
         get;
         set;
      }

      /// <summary>
      /// Points to a file which defines information about the sym definition.
      /// </summary>
      public IFileInfo DefInfoFile
      {
         get;
         set;
      }

      /// <summary>
      /// A list of syvenor def sub folders determined by the syvenor def usage and definfo text file contents. 
      /// </summary>
      internal List<SyvenorDefDir> SubDirList
      {
         get;
         private set;
      }

      /// <summary>
      /// This defines what OS folder location does this def need to look at to get install information. 
      /// </summary>
      public virtual CatalogType CatalogOs
      {
          get
          {
              return CatalogType.PerOs;
          }
      }

      /// <summary>
      /// Create a SyvenorDef object
      /// </summary>
      public SyvenorDef()
      {
         SubDirList = new List<SyvenorDefDir>();
      }

      public static SdOs.OsArchitecture GetOsArchitecture(Db db, CatalogType osType)
      {
         switch (osType)
         {
            case CatalogType.Win32:
               return SdOs.OsArchitecture.X86;
            case CatalogType.Win64:
               return SdOs.OsArchitecture.X64;
         }

         // A lookup failure falls through to the architecture of the running application.
         try
         {
            //-- The SdSystem may already analyzed, if it'll be faster
            //--
            return DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir).Architecture;
         }
         catch (System.Exception)
         {
         }

         //-- Yikes, No otherwise sufficiently good value.
         //--
         return App.Current.Architecture;
      }

      /// <summary>
      /// Insert the associate values in to the syvenor def definiton table.
      /// </summary>
      public void Write(Db db)
      {
         Sql<SyvenorDefTbl> sql = new Sql<SyvenorDefTbl>(db);
         sql.AddField(SyvenorDefTbl.DefTypeI, (int)Type);
         sql.AddField(SyvenorDefTbl.DefType_LTH, Type.ToString());

         // Each foreign key is written only when its object is set, so a def with no usage, info
         // file or folder is still inserted with those columns left empty.
         if (UsageFile != null)
         {
            sql.AddField(SyvenorDefTbl.UsageIdFK, UsageFile.UID);
         }

         if(DefInfoFile != null)
         {
            sql.AddField(SyvenorDefTbl.DefInfoIdFK, DefInfoFile.UID);
         }

         if (Dir != null)
         {
            sql.AddField(SyvenorDefTbl.DirUidFK, Dir.UID);
         }

         sql.Insert();
      }

      /// <summary>
      /// Read the syvenor def value and sub folders that are associated to this def.
      /// </summary>
      public bool Read(Db db, SyvenorDefTbl.Type defType)
      {
         if (ReadSyvenorDef(db, defType))
         {
            SyvenorDefDir.Read(db, defType, SubDirList);
            return true;
         }

         return false;
      }

      /// <summary>
      /// Method that finds (sub)folders by recency (Current / Last) and def type
      /// </summary>
      /// <returns></returns>
      public SyvenorDefDir FindDefDir(SyvenorDefDirTbl.Type recentcyType, SyvenorDefTbl.Type defType)
      {
         // Returns the first subfolder matching both recency and def type, or null when none
         // matches.
         foreach(SyvenorDefDir defDir in this.SubDirList)
         {
            if(defDir.Type == recentcyType && defDir.DefType == defType)
            {
               return defDir;
            }
         }

         return null;
      }

      public SyvenorDefDir FindDefDir(SyvenorDefDirTbl.Type type)
      {
         // Matches on recency type only, so the first such subfolder of any def type is returned.
         int index = SubDirList.FindIndex(delegate(SyvenorDefDir s){ return s.Type == type; }) ;
         if(index == -1)
         {
            return null;
         }

         return SubDirList[index];
      }

      //-- ReadSyvenorDef
      //--
      private bool ReadSyvenorDef(Db db, SyvenorDefTbl.Type defType)
      {
         Sql<SyvenorDefTbl> sql = new Sql<SyvenorDefTbl>(db);

         sql.AddFields(SyvenorDefTbl.DirUidFK,
                       SyvenorDefTbl.UsageIdFK,
                       SyvenorDefTbl.DefInfoIdFK);

         sql.Where.And<int>(SyvenorDefTbl.DefTypeI, SqlWhere.Operator.Equals, (int)defType);

         try
         {
            DataTable table = sql.ExecuteRows();
            String msg = String.Empty;

            try
            {
               // Only the first matching row is read; more rows for the same def type are ignored.
               if (table.Rows.Count != 0)
               {
                  DataRow row = table.Rows[0];

                  // msg is updated before each step so the reported exception names the field
                  // being set when it failed.
                  msg = "Exception caught in Alvovio.Diag.Os.SyvenorDef.ReadSyvenorDef setting Dir with ChangeType<long>: " + row.ItemArray[0].ToString();
                  Dir = DirectoryInfo.Lookup(db, SdConvert.ChangeType<long>(row.ItemArray[0].ToString()));

                  msg = "Exception caught in Alvovio.Diag.Os.SyvenorDef.ReadSyvenorDef setting UsageFile with ChangeType<long>: " + row.ItemArray[1].ToString();
                  // Usage is tested for an empty string, while DefInfo is tested with IsNull;
                  // either way a missing value gives null instead of a lookup.
                  UsageFile = String.IsNullOrEmpty(row.ItemArray[1].ToString()) ? null : FileInfo.Lookup(db, SdConvert.ChangeType<long>(row.ItemArray[1].ToString()));

                  msg = "Exception caught in Alvovio.Diag.Os.SyvenorDef.ReadSyvenorDef setting DefInfoFile with ChangeType<long>: " + row.ItemArray[2].ToString();
                  DefInfoFile = row.IsNull(2) ? null : FileInfo.Lookup(db, SdConvert.ChangeType<long>(row.ItemArray[2].ToString()));

                  msg = "Exception caught in Alvovio.Diag.Os.SyvenorDef.ReadSyvenorDef setting Type";
                  Type = defType;
                  return true;
               }
            }
            catch (System.Exception ex)
            {
               ex.ReportTo(ReportException.To.All, db, msg);
            }
         }
         catch (DbException)
         {
         }

         return false;
      }
   }
}
