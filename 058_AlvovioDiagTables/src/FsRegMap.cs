using System.IO;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Tables {
   /// <summary>
   /// These classes allow us to setup references to other classes in our code so we're not referencing too
   /// many fields as strings.  It also allows intellisense to help us write scripts.
   /// </summary>
   public class FsRegMap : TableRow<FsRegMap, FsRegMapTbl>, IGetMissingDirXRef<FsRegMap>, IGetMissingXRef<FsRegMap> {
      /// <summary>
      /// Row object for FsRegMapTbl. Each property is bound to its column through FieldProperty, so
      /// renaming an enum member changes how the column is mapped.
      /// </summary>
      [FieldProperty(typeof(FsRegMapTbl), FsRegMapTbl.Fields.Name)]
      public string Name { get; set; }
      [FieldProperty(typeof(FsRegMapTbl), FsRegMapTbl.Fields.IdFK)]
      public long IdFK { get; set; }
      /// <summary>
      /// Only directory links carry a directory id. For example, a File link with IdFK 42 gives
      /// DirId 0, while a Dir link with IdFK 42 gives 42.
      /// </summary>
      public long DirId { get { return (LinkType == FsRegMapTbl.LinkType.Dir) ? IdFK : 0; } }
      /// <summary>
      /// LinkType is mapped to two columns, the integer LinkTypeI and the text LinkTypeStr. Queries
      /// filter on LinkTypeI, so the enum order in FsRegMapTbl must not change.
      /// </summary>
      [FieldProperty(typeof(FsRegMapTbl), FsRegMapTbl.Fields.LinkTypeI, FsRegMapTbl.Fields.LinkTypeStr)]
      public FsRegMapTbl.LinkType LinkType { get; set; }
      [FieldProperty(typeof(FsRegMapTbl), FsRegMapTbl.Fields.ViewI)]
      public SystemView SystemView { get; set; }
      [FieldProperty(typeof(FsRegMapTbl), FsRegMapTbl.Fields.ShortNameFK)]
      public string ProdShortName { get; set; }

      /// <summary>
      /// Creates a new empty FsRegMap object.
      /// </summary>
      public FsRegMap() {}
    
      /// <summary>
      /// Creates a new FsRegMap object populating all it's fields with provided data.
      /// </summary>
      /// <param name="name"></param>
      /// <param name="idFK"></param>
      /// <param name="linkType"></param>
      /// <param name="systemView"></param>
      /// <param name="prodShortName"></param>
      public FsRegMap(string name, long idFK, FsRegMapTbl.LinkType linkType, SystemView systemView, string prodShortName) {
         this.Name = name;
         this.IdFK = idFK;
         this.LinkType = linkType;
         this.SystemView = systemView;
         this.ProdShortName = prodShortName;
      }

      /// <summary>
      /// Given a Key name, this attempts to calculate the full path to that key name.
      /// </summary>
      /// <param name="db"></param>
      /// <param name="lookupName"></param>
      /// <returns>Empty string if the key name wasn't found.  The full key name if it was found.</returns>
      public static string GetPath(Db db, string lookupName) {
         // Looks up the first row whose Name matches lookupName and reads its IdFK and link type.
         // Any DbException, or a name with no row, gives string.Empty.
         Sql sqlSelect = new Sql(db, FsRegMapTbl.ToString());
         sqlSelect.AddFields(FsRegMapTbl.IdFK, FsRegMapTbl.LinkTypeI);
         sqlSelect.Where.And(FsRegMapTbl.Name, SqlWhere.Operator.IS_EQUAL_TO, lookupName);
         try {
            var datatable = sqlSelect.ExecuteRows(0);
            if (datatable.Rows.Count > 0) {
               // Values are read by position, so the order of AddFields above must stay IdFK then
               // LinkTypeI. A value that does not convert becomes id 0 or LinkType.Dir.
               var uid = datatable.Rows[0].ItemArray[0].ToString().ChangeType<long>(0);
               var link_type = datatable.Rows[0].ItemArray[1].ToString().ChangeType<FsRegMapTbl.LinkType>(FsRegMapTbl.LinkType.Dir);
               // Only Dir is resolved to a path. Any other link type gives string.Empty.
               switch (link_type) {
                  case FsRegMapTbl.LinkType.Dir:
                     sqlSelect = new Sql(db, FsDirectories.ToString());
                     sqlSelect.AddField(FsDirectories.Path_LTH);
                     sqlSelect.Where.And(FsDirectories.UID, SqlWhere.Operator.IS_EQUAL_TO, uid);
                     break;
                  default:
                     return string.Empty;
               }
               // Runs the query left in sqlSelect by the switch, which is the path lookup on
               // FsDirectories only for Dir links.
               return sqlSelect.ExecuteScalar<string>();
            }
         } catch (DbException) { }
         return string.Empty;
      }

      /// <summary>
      /// Returns a list of entries in the FsRegMap table that couldn't finged their destinations.
      /// </summary>
      /// <param name="db"></param>
      /// <returns></returns>
      public ICollection<FsRegMap> LookupMissingDirXRefList(Db db) {
         // Inner join keeps only map rows that have a matching directory. Of those, it returns Dir
         // links whose directory Error_LTHD is nonzero, so map rows whose directory is absent are
         // not included.
         Sql<FsRegMapTbl> sql = new Sql<FsRegMapTbl>(db);
         sql.Join(SqlInst.JoinType.INNER_JOIN, FsDirectories.UID, FsRegMapTbl.IdFK);
         sql.Where.And(FsRegMapTbl.LinkTypeI, SqlWhere.Operator.IS_EQUAL_TO, (int)FsRegMapTbl.LinkType.Dir);
         sql.Where.And(FsDirectories.Error_LTHD, SqlWhere.Operator.IS_NOT_EQUAL_TO, 0);
         return LookupList(sql);
      }

      /// <summary>
      /// Finds an FsRegMap object in the database that matches the provided parameters.
      /// </summary>
      /// <param name="db"></param>
      /// <param name="name"></param>
      /// <param name="type"></param>
      /// <param name="return_if_not_found"></param>
      /// <returns>Found or not found object.</returns>
      /// <summary>
      /// The map entry of that name (names are unique), or null.
      /// </summary>
      public static FsRegMap Lookup(Db db, string name) {
         return TableRow<FsRegMap, FsRegMapTbl>.Lookup(db, new SqlWhere().And(FsRegMapTbl.Name, SqlWhere.Operator.IS_EQUAL_TO, name), null);
      }

      public static FsRegMap Lookup(Db db, string name, FsRegMapTbl.LinkType type, FsRegMap return_if_not_found) {
         // A lookup needs both the name and the link type to match. return_if_not_found is handed
         // to the base Lookup as the result to use when no row matches.
         return TableRow<FsRegMap, FsRegMapTbl>.Lookup(db,
                                        new SqlWhere().And(FsRegMapTbl.Name, SqlWhere.Operator.IS_EQUAL_TO, name)
                                           .And(FsRegMapTbl.LinkTypeI, SqlWhere.Operator.IS_EQUAL_TO, (int)type),
                                        return_if_not_found);
      }
   }

   /// <summary>
   /// Table schema for the name map. Name has a unique index, and IdFK points to a row in another
   /// table, chosen by the link type.
   /// </summary>
   public class FsRegMapTbl : Table {
      /// <summary>
      /// Stored as an int in LinkTypeI, so the position of each member is part of the stored data.
      /// Dir must stay at 0 because parse failures fall back to it.
      /// </summary>
      public enum LinkType { Dir, File, Key, Value, FileInfo = Dir, Reg = Dir, DIR = Dir };

      public enum Fields {
         [FieldEnum(FieldType.STRING, FieldIndex.UNIQUE)]
         Name,
         /// <summary>
         /// Not unique, since several names may point to the same id.
         /// </summary>
         [FieldEnum(FieldType.NONUNIQUE_INT, FieldIndex.NONUNIQUE)]
         IdFK,
         [FieldEnum(FieldType.INT)]
         LinkTypeI,
         [FieldEnum(FieldType.STRING)]
         LinkTypeStr,
         [FieldEnum(FieldType.INT)]
         ViewI,
         [FieldEnum(FieldType.STRING)]
         ShortNameFK
      }
      const string _tableName = "FsRegMapTbl";
      public new static string ToString() { return _tableName; }

      public Fields Columns { get; private set; }
      public static Field Name { get { return new Field(_tableName, Fields.Name); } }
      public static Field IdFK { get { return new Field(_tableName, Fields.IdFK); } }
      public static Field LinkTypeI { get { return new Field(_tableName, Fields.LinkTypeI); } }
      public static Field LinkTypeStr { get { return new Field(_tableName, Fields.LinkTypeStr); } }
      public static Field ViewI { get { return new Field(_tableName, Fields.ViewI); } }
      public static Field ShortNameFK { get { return new Field(_tableName, Fields.ShortNameFK); } }
   }
}
