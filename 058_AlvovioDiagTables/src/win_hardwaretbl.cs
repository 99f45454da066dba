using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class Win_HardwareTbl : Table
	{
		const string _tableName = "Win_HardwareTbl";
		public static new String ToString() { return _tableName; }

		public enum Fields
		{
			[FieldEnum(FieldType.Autonum)]               RowId,
			[FieldEnum(FieldType.Ascii, FieldIndex.NC )] HW_DeviceAddress,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_BusNumber,
			[FieldEnum(FieldType.Ascii, FieldIndex.NC )] HW_BusTypeGUID,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_Capabilties,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_Characteristics,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_SetupClass,
			[FieldEnum(FieldType.Ascii, FieldIndex.NC )] HW_ClassGUID,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_CompatibleIDs,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_ConfigFlags,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_PowerData,
			[FieldEnum(FieldType.Ascii, FieldIndex.NC )] HW_Description,
			[FieldEnum(FieldType.Int  , FieldIndex.NC )] HW_TypeInt,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_TypeStr,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_Driver,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_EnumName,
			[FieldEnum(FieldType.Bool , FieldIndex.C  )] HW_Exclusive,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_FriendlyName,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_HardwareIDs,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_InstallState,
			[FieldEnum(FieldType.Int  , FieldIndex.C  )] HW_LegacyBusTypeInt,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_LegacyBusTypeStr,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_LocationInfo,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_LocationPath,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_LowerFilters,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_Manufacturer,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_PhysicalName,
			[FieldEnum(FieldType.Int  , FieldIndex.C  )] HW_RemovalPolicyInt,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_RemovalPolicyStr,
			[FieldEnum(FieldType.Int  , FieldIndex.C  )] HW_DfltRemovalPolicyInt,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_DfltRemovalPolicyStr,
			[FieldEnum(FieldType.Int  , FieldIndex.C  )] HW_RemovalPolicyOverRideInt,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_RemovalPolicyOverRideStr,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_SecurityStr,
			[FieldEnum(FieldType.Ascii, FieldIndex.NC )] HW_ServiceName,
			[FieldEnum(FieldType.Int  , FieldIndex.C  )] HW_UINumberInt,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_UpperFilters,
			[FieldEnum(FieldType.Ascii, FieldIndex.C  )] HW_DeviceID
		}
		public Fields Columns { get; private set; }

		/* Table Constructor - DO NOT EDIT */
		public static Field RowId            { get { return new Field(_tableName, Fields.RowId            ); } }
		public static Field HW_DeviceAddress { get { return new Field(_tableName, Fields.HW_DeviceAddress ); } }
		public static Field HW_BusNumber      { get { return new Field(_tableName, Fields.HW_BusNumber      ); } }
		public static Field HW_BusTypeGUID    { get { return new Field(_tableName, Fields.HW_BusTypeGUID    ); } }
		public static Field HW_Capabilties    { get { return new Field(_tableName, Fields.HW_Capabilties    ); } }
		public static Field HW_Characteristics { get { return new Field(_tableName, Fields.HW_Characteristics ); } }
		public static Field HW_SetupClass     { get { return new Field(_tableName, Fields.HW_SetupClass     ); } }
		public static Field HW_ClassGUID       { get { return new Field(_tableName, Fields.HW_ClassGUID       ); } }
		public static Field HW_CompatibleIDs   { get { return new Field(_tableName, Fields.HW_CompatibleIDs   ); } }
		public static Field HW_ConfigFlags     { get { return new Field(_tableName, Fields.HW_ConfigFlags     ); } }
		public static Field HW_PowerData       { get { return new Field(_tableName, Fields.HW_PowerData       ); } }
		public static Field HW_Description     { get { return new Field(_tableName, Fields.HW_Description     ); } }
		public static Field HW_TypeInt         { get { return new Field(_tableName, Fields.HW_TypeInt         ); } }
		public static Field HW_TypeStr         { get { return new Field(_tableName, Fields.HW_TypeStr         ); } }
		public static Field HW_Driver          { get { return new Field(_tableName, Fields.HW_Driver          ); } }
		public static Field HW_EnumName        { get { return new Field(_tableName, Fields.HW_EnumName        ); } }
		public static Field HW_Exclusive       { get { return new Field(_tableName, Fields.HW_Exclusive       ); } }
		public static Field HW_FriendlyName    { get { return new Field(_tableName, Fields.HW_FriendlyName    ); } }
		public static Field HW_HardwareIDs     { get { return new Field(_tableName, Fields.HW_HardwareIDs     ); } }
		public static Field HW_InstallState    { get { return new Field(_tableName, Fields.HW_InstallState    ); } }
		public static Field HW_LegacyBusTypeInt { get { return new Field(_tableName, Fields.HW_LegacyBusTypeInt ); } }
		public static Field HW_LegacyBusTypeStr { get { return new Field(_tableName, Fields.HW_LegacyBusTypeStr ); } }
		public static Field HW_LocationInfo    { get { return new Field(_tableName, Fields.HW_LocationInfo    ); } }
		public static Field HW_LocationPath    { get { return new Field(_tableName, Fields.HW_LocationPath    ); } }
		public static Field HW_LowerFilters    { get { return new Field(_tableName, Fields.HW_LowerFilters    ); } }
		public static Field HW_Manufacturer    { get { return new Field(_tableName, Fields.HW_Manufacturer    ); } }
		public static Field HW_PhysicalName    { get { return new Field(_tableName, Fields.HW_PhysicalName    ); } }
		public static Field HW_RemovalPolicyInt { get { return new Field(_tableName, Fields.HW_RemovalPolicyInt ); } }
		public static Field HW_RemovalPolicyStr { get { return new Field(_tableName, Fields.HW_RemovalPolicyStr ); } }
		public static Field HW_DfltRemovalPolicyInt { get { return new Field(_tableName, Fields.HW_DfltRemovalPolicyInt ); } }
		public static Field HW_DfltRemovalPolicyStr { get { return new Field(_tableName, Fields.HW_DfltRemovalPolicyStr ); } }
		public static Field HW_RemovalPolicyOverRideInt { get { return new Field(_tableName, Fields.HW_RemovalPolicyOverRideInt ); } }
		public static Field HW_RemovalPolicyOverRideStr { get { return new Field(_tableName, Fields.HW_RemovalPolicyOverRideStr ); } }
		public static Field HW_SecurityStr     { get { return new Field(_tableName, Fields.HW_SecurityStr     ); } }
		public static Field HW_ServiceName     { get { return new Field(_tableName, Fields.HW_ServiceName     ); } }
		public static Field HW_UINumberInt     { get { return new Field(_tableName, Fields.HW_UINumberInt     ); } }
		public static Field HW_UpperFilters    { get { return new Field(_tableName, Fields.HW_UpperFilters    ); } }
		public static Field HW_DeviceID        { get { return new Field(_tableName, Fields.HW_DeviceID        ); } }
	}
}
