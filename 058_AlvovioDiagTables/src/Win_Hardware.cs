/*
 * Describes the Win_Hardware table as a set of typed columns and a row class whose properties
 * carry those columns' values. Win_HardwareTbl lists each column once in its Fields enum, with a
 * FieldEnum attribute giving its storage type, and exposes one static Field per member so queries
 * can name columns without strings. Win_Hardware pairs each of its properties with one Fields
 * member through a FieldProperty attribute, so the enum is the one list both classes refer to. The
 * two classes share only the table name constant and the enum, and no call order is needed.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables {
   /// <summary>
   /// Its table name comes from ToString below, not from the class name. FsRegMap.GetPath passes
   /// FsRegMapTbl.ToString() to Sql as the table name in the same way.
   /// </summary>
   public class Win_HardwareTbl : Table {
      /// <summary>
      /// Members take implicit values 0, 1, 2 in declaration order, so RowId is 0 and
      /// HW_DeviceAddress is 1. Inserting or reordering a member shifts the value of every member
      /// after it. No member here carries a FieldIndex argument, so unlike FsRegMapTbl.Name none is
      /// declared unique.
      /// </summary>
      public enum Fields {
         /// <summary>
         /// RowId is the only column given a second argument after its type. Every other column
         /// here uses the type alone.
         /// </summary>
         [FieldEnum(FieldType.VARCHAR, 40)]
         RowId,
         [FieldEnum(FieldType.STRING)]
         HW_DeviceAddress,
         [FieldEnum(FieldType.STRING)]
         HW_BusNumber,
         [FieldEnum(FieldType.STRING)]
         HW_BusTypeGUID,
         [FieldEnum(FieldType.STRING)]
         HW_Capabilties,
         [FieldEnum(FieldType.STRING)]
         HW_Characteristics,
         [FieldEnum(FieldType.STRING)]
         HW_SetupClass,
         [FieldEnum(FieldType.STRING)]
         HW_ClassGUID,
         [FieldEnum(FieldType.STRING)]
         HW_CompatibleIDs,
         [FieldEnum(FieldType.STRING)]
         HW_ConfigFlags,
         [FieldEnum(FieldType.STRING)]
         HW_PowerData,
         [FieldEnum(FieldType.STRING)]
         HW_Description,
         /// <summary>
         /// HW_TypeInt and HW_TypeStr are separate columns, as are the later Int/Str pairs for
         /// LegacyBusType, RemovalPolicy, DfltRemovalPolicy and RemovalPolicyOverRide.
         /// FsRegMap.LinkType binds LinkTypeI and LinkTypeStr in one attribute, but here each half
         /// has its own row property, so setting one leaves the other unchanged.
         /// </summary>
         [FieldEnum(FieldType.INT)]
         HW_TypeInt,
         [FieldEnum(FieldType.STRING)]
         HW_TypeStr,
         [FieldEnum(FieldType.STRING)]
         HW_Driver,
         [FieldEnum(FieldType.STRING)]
         HW_EnumName,
         /// <summary>
         /// HW_Exclusive is the one BOOL column, and its row property Exclusive is a bool, so it
         /// reads false until a value is set.
         /// </summary>
         [FieldEnum(FieldType.BOOL)]
         HW_Exclusive,
         [FieldEnum(FieldType.STRING)]
         HW_FriendlyName,
         [FieldEnum(FieldType.STRING)]
         HW_HardwareIDs,
         [FieldEnum(FieldType.STRING)]
         HW_InstallState,
         [FieldEnum(FieldType.INT)]
         HW_LegacyBusTypeInt,
         [FieldEnum(FieldType.STRING)]
         HW_LegacyBusTypeStr,
         [FieldEnum(FieldType.STRING)]
         HW_LocationInfo,
         [FieldEnum(FieldType.STRING)]
         HW_LocationPath,
         [FieldEnum(FieldType.STRING)]
         HW_LowerFilters,
         [FieldEnum(FieldType.STRING)]
         HW_Manufacturer,
         [FieldEnum(FieldType.STRING)]
         HW_PhysicalName,
         [FieldEnum(FieldType.INT)]
         HW_RemovalPolicyInt,
         [FieldEnum(FieldType.STRING)]
         HW_RemovalPolicyStr,
         [FieldEnum(FieldType.INT)]
         HW_DfltRemovalPolicyInt,
         [FieldEnum(FieldType.STRING)]
         HW_DfltRemovalPolicyStr,
         [FieldEnum(FieldType.INT)]
         HW_RemovalPolicyOverRideInt,
         [FieldEnum(FieldType.STRING)]
         HW_RemovalPolicyOverRideStr,
         [FieldEnum(FieldType.STRING)]
         HW_SecurityStr,
         [FieldEnum(FieldType.STRING)]
         HW_ServiceName,
         [FieldEnum(FieldType.INT)]
         HW_UINumberInt,
         [FieldEnum(FieldType.STRING)]
         HW_UpperFilters,
         /// <summary>
         /// HW_DeviceID is the last member, so appending a new column after it leaves the value of
         /// every existing member unchanged, unlike an insertion earlier in the enum.
         /// </summary>
         [FieldEnum(FieldType.STRING)]
         HW_DeviceID
      }
      /// <summary>
      /// The stored name is "Win_Hardware" without the Tbl suffix, while FsRegMapTbl's name matches
      /// its class name. Every Field getter below passes this constant, so changing it moves all of
      /// them to the new name at once.
      /// </summary>
      const string _tableName = "Win_Hardware";
      /// <summary>
      /// Called through the type name, as Win_HardwareTbl.ToString(), it returns the table name
      /// rather than a type name.
      /// </summary>
      public new static string ToString() { return _tableName; }

      /// <summary>
      /// Its value is a single Fields member, and only this class can assign it. Until assigned it
      /// holds default(Fields), which is RowId, the member with value 0.
      /// </summary>
      public Fields Columns { get; private set; }
      /// <summary>
      /// Each getter builds a new Field from the table name and its own enum member on every
      /// access. Win_HardwareTbl.HW_DeviceID is the Field form used in Sql calls, the way FsRegMap
      /// passes FsRegMapTbl.Name, while Win_HardwareTbl.Fields.HW_DeviceID is the raw enum value
      /// for the same column.
      /// </summary>
      public static Field RowId { get { return new Field(_tableName, Fields.RowId); } }
      public static Field HW_DeviceAddress { get { return new Field(_tableName, Fields.HW_DeviceAddress); } }
      public static Field HW_BusNumber { get { return new Field(_tableName, Fields.HW_BusNumber); } }
      public static Field HW_BusTypeGUID { get { return new Field(_tableName, Fields.HW_BusTypeGUID); } }
      public static Field HW_Capabilties { get { return new Field(_tableName, Fields.HW_Capabilties); } }
      public static Field HW_Characteristics { get { return new Field(_tableName, Fields.HW_Characteristics); } }
      public static Field HW_SetupClass { get { return new Field(_tableName, Fields.HW_SetupClass); } }
      public static Field HW_ClassGUID { get { return new Field(_tableName, Fields.HW_ClassGUID); } }
      public static Field HW_CompatibleIDs { get { return new Field(_tableName, Fields.HW_CompatibleIDs); } }
      public static Field HW_ConfigFlags { get { return new Field(_tableName, Fields.HW_ConfigFlags); } }
      public static Field HW_PowerData { get { return new Field(_tableName, Fields.HW_PowerData); } }
      public static Field HW_Description { get { return new Field(_tableName, Fields.HW_Description); } }
      public static Field HW_TypeInt { get { return new Field(_tableName, Fields.HW_TypeInt); } }
      public static Field HW_TypeStr { get { return new Field(_tableName, Fields.HW_TypeStr); } }
      public static Field HW_Driver { get { return new Field(_tableName, Fields.HW_Driver); } }
      public static Field HW_EnumName { get { return new Field(_tableName, Fields.HW_EnumName); } }
      public static Field HW_Exclusive { get { return new Field(_tableName, Fields.HW_Exclusive); } }
      public static Field HW_FriendlyName { get { return new Field(_tableName, Fields.HW_FriendlyName); } }
      public static Field HW_HardwareIDs { get { return new Field(_tableName, Fields.HW_HardwareIDs); } }
      public static Field HW_InstallState { get { return new Field(_tableName, Fields.HW_InstallState); } }
      public static Field HW_LegacyBusTypeInt { get { return new Field(_tableName, Fields.HW_LegacyBusTypeInt); } }
      public static Field HW_LegacyBusTypeStr { get { return new Field(_tableName, Fields.HW_LegacyBusTypeStr); } }
      public static Field HW_LocationInfo { get { return new Field(_tableName, Fields.HW_LocationInfo); } }
      public static Field HW_LocationPath { get { return new Field(_tableName, Fields.HW_LocationPath); } }
      public static Field HW_LowerFilters { get { return new Field(_tableName, Fields.HW_LowerFilters); } }
      public static Field HW_Manufacturer { get { return new Field(_tableName, Fields.HW_Manufacturer); } }
      public static Field HW_PhysicalName { get { return new Field(_tableName, Fields.HW_PhysicalName); } }
      public static Field HW_RemovalPolicyInt { get { return new Field(_tableName, Fields.HW_RemovalPolicyInt); } }
      public static Field HW_RemovalPolicyStr { get { return new Field(_tableName, Fields.HW_RemovalPolicyStr); } }
      public static Field HW_DfltRemovalPolicyInt { get { return new Field(_tableName, Fields.HW_DfltRemovalPolicyInt); } }
      public static Field HW_DfltRemovalPolicyStr { get { return new Field(_tableName, Fields.HW_DfltRemovalPolicyStr); } }
      public static Field HW_RemovalPolicyOverRideInt { get { return new Field(_tableName, Fields.HW_RemovalPolicyOverRideInt); } }
      public static Field HW_RemovalPolicyOverRideStr { get { return new Field(_tableName, Fields.HW_RemovalPolicyOverRideStr); } }
      public static Field HW_SecurityStr { get { return new Field(_tableName, Fields.HW_SecurityStr); } }
      public static Field HW_ServiceName { get { return new Field(_tableName, Fields.HW_ServiceName); } }
      public static Field HW_UINumberInt { get { return new Field(_tableName, Fields.HW_UINumberInt); } }
      public static Field HW_UpperFilters { get { return new Field(_tableName, Fields.HW_UpperFilters); } }
      public static Field HW_DeviceID { get { return new Field(_tableName, Fields.HW_DeviceID); } }
   }

   /// <summary>
   /// Row class for the Win_Hardware table, tied to Win_HardwareTbl by the second type argument.
   /// Unlike FsRegMap, it declares no constructors or lookup helpers, only properties.
   /// </summary>
   public class Win_Hardware : TableRow<Win_Hardware, Win_HardwareTbl> {
      /// <summary>
      /// Property names drop the HW_ prefix of the column they pair with, as DeviceAddress does
      /// with HW_DeviceAddress. The column is the one named in each attribute, so search the
      /// attributes rather than the names when tracing a column.
      /// </summary>
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.RowId)]
      public long RowId { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_DeviceAddress)]
      public string DeviceAddress { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_BusNumber)]
      public string BusNumber { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_BusTypeGUID)]
      public string BusTypeGUID { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_Capabilties)]
      public string Capabilties { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_Characteristics)]
      public string Characteristics { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_SetupClass)]
      public string SetupClass { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_ClassGUID)]
      public string ClassGUID { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_CompatibleIDs)]
      public string CompatibleIDs { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_ConfigFlags)]
      public string ConfigFlags { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_PowerData)]
      public string PowerData { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_Description)]
      public string Description { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_TypeInt)]
      public int TypeInt { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_TypeStr)]
      public string TypeStr { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_Driver)]
      public string Driver { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_EnumName)]
      public string EnumName { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_Exclusive)]
      public bool Exclusive { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_FriendlyName)]
      public string FriendlyName { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_HardwareIDs)]
      public string HardwareIDs { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_InstallState)]
      public string InstallState { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_LegacyBusTypeInt)]
      public int LegacyBusTypeInt { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_LegacyBusTypeStr)]
      public string LegacyBusTypeStr { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_LocationInfo)]
      public string LocationInfo { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_LocationPath)]
      public string LocationPath { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_LowerFilters)]
      public string LowerFilters { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_Manufacturer)]
      public string Manufacturer { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_PhysicalName)]
      public string PhysicalName { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_RemovalPolicyInt)]
      public int RemovalPolicyInt { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_RemovalPolicyStr)]
      public string RemovalPolicyStr { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_DfltRemovalPolicyInt)]
      public int DfltRemovalPolicyInt { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_DfltRemovalPolicyStr)]
      public string DfltRemovalPolicyStr { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_RemovalPolicyOverRideInt)]
      public int RemovalPolicyOverRideInt { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_RemovalPolicyOverRideStr)]
      public string RemovalPolicyOverRideStr { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_SecurityStr)]
      public string SecurityStr { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_ServiceName)]
      public string ServiceName { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_UINumberInt)]
      public int UINumberInt { get; set; }
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_UpperFilters)]
      public string UpperFilters { get; set; }
      /// <summary>
      /// Adding a column needs a Fields member and a static Field getter. If rows should carry it,
      /// it also needs a property here whose attribute names that member. The enum, the getters and
      /// these properties all follow the same order.
      /// </summary>
      [FieldProperty(typeof(Win_HardwareTbl), Win_HardwareTbl.Fields.HW_DeviceID)]
      public string DeviceID { get; set; }
   }
}
