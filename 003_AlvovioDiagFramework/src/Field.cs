using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Names one column of a table by its enum member, optionally aliased with an SQL AS for
    /// queries and display.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// This suffix is used for objects to be handled by SqlReadyScript.
        /// SqlReadyScript handles C and CLI, both of which have "Tables" denoted by '_X_LTH' and '_LTHD', respectivel.
        /// Add this to the end of any Field name being used for a Table Header/Data.
        /// </summary>
        public const string LT_Header = "_LTH";
        public const string LT_Header_Data = "_LTHD";

        /// <summary>
        /// Alvovio.Diag.SdDb.HitTbl
        /// </summary>
        public string DottedName {
            // The alias form goes straight into SELECT text, e.g. TableName "AP", field ApName,
            // NewName "Counter" gives AP.ApName as 'Counter'.
            get {
                if(String.IsNullOrEmpty(NewName))
                    return TableName + "." + FieldEnum.ToString();
                else
                    return String.Format("{0}.{1} as '{2}'", TableName, FieldEnum.ToString(), NewName);
            }
        }


        /// <summary>
        /// SdDb.HitTbl
        /// </summary>
        public string TableName { get; private set; }
        public Enum FieldEnum { get; private set; }

        /// <summary>
        /// Used to specify an 'AS'.  Example:
        /// AP.ApName as 'Counter'
        /// AP.ApName as 'Counter' = NewName
        /// </summary>
        public string NewName { get; set; }


        /// <summary>
        /// The .NET primitive type used to represent any typed value.   ex: DateTime, Int32, etc..  This value is useful
        /// where a Field is being used for display, and a simple Type is required to set up the display columns.
        /// </summary>
        public string DisplayTypeFullName { get; set; }


        /// <summary>
        /// This field can only be determined display-ability once we have a FieldEnum
        /// </summary>
        public bool IsUsedForDisplay { get { return !String.IsNullOrEmpty(DisplayTypeFullName); } }


        /// <summary>
        /// Copies a field.  If isDisplayType is set, the display type is taken from the field's enum.
        /// </summary>
        public Field(Field field, bool isDisplayType) {
            FieldEnum = field.FieldEnum;
            NewName = field.NewName;
            TableName = field.TableName;

            if(!isDisplayType)
                return;

            // Only copies asked to be display fields pay for the reflection lookup; plain copies
            // leave DisplayTypeFullName null, so IsUsedForDisplay is false.
            DisplayTypeFullName = GetDisplayTypeFullName(field);
        }



        static readonly System.Threading.ReaderWriterLock _RwlDisplayTypes = new System.Threading.ReaderWriterLock();
        /// <summary>
        /// has and must be locked because 'Field' accessed by multiple threads.
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        private string GetDisplayTypeFullName(Field field) {

            // Cache lookup under the shared lock first; the reflection below runs only on a miss.
            _RwlDisplayTypes.AcquireReaderLock(-1);
            Type t;
            try {
                // A cached null is a real answer meaning the enum member has no display type, so
                // it returns without looking again.
                if(_DisplayTypes.TryGetValue(field.DottedName, out t))
                    return t == null ? null : t.FullName;
            } finally { _RwlDisplayTypes.ReleaseReaderLock(); }

            Type ret = null;

            var members = field.FieldEnum.GetType().GetMember(field.FieldEnum.ToString());
            var attrs = (members.Length > 0) ? (members[0].GetCustomAttributes(typeof(FieldEnumAttribute), true) as FieldEnumAttribute[]) : null;

            if(attrs != null && attrs.Length > 0) {
                ret = attrs[0].GetDisplayType();
            }

            // Two threads may both miss and compute the same value; the indexer makes the second
            // write overwrite rather than throw on a duplicate key.
            _RwlDisplayTypes.AcquireWriterLock(-1);
            try {
                _DisplayTypes[field.DottedName] = ret;
            } finally { _RwlDisplayTypes.ReleaseWriterLock(); }

            return ret == null ? null : ret.FullName;
        }// DisplayType


        /// <summary>
        /// dotted name: 
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="fieldEnum"></param>
        public Field(string tableName, Enum fieldEnum) {
            TableName = tableName;
            FieldEnum = fieldEnum;
        }

        /// <summary>
        /// Use this type of constructor if the displayType is not available via enum
        /// </summary>
        public Field(string tableName, Enum fieldEnum, Type displayType) : this(tableName, fieldEnum) {
            DisplayTypeFullName = displayType.FullName;
        }

        public override string ToString() {
            if(String.IsNullOrEmpty(NewName))
                return FieldEnum.ToString();
            else
                return String.Format("{0} as '{1}'", FieldEnum.ToString(), NewName);
        }


        public Type GetDisplayType() {
            return String.IsNullOrEmpty(DisplayTypeFullName) ? null : Type.GetType(DisplayTypeFullName);
        }

        /// <summary>
        /// I know. I hate 'name.EndsWith' like you too, but I believe this is not too 'dangerous'
        /// </summary>
        public static bool IsEitherLT_x(string name) {
            // Suffix test only, so any name ending in _LTH or _LTHD counts, whatever comes before.
            if(!name.EndsWith(LT_Header) && !name.EndsWith(LT_Header_Data))
                return false;

            return true;
        }

        public static bool IsLT_Header(string name) {
            if(!name.EndsWith(LT_Header))
                return false;

            return true;
        }

        public static bool IsLT_Header_Data(string name) {
            if(!name.EndsWith(LT_Header_Data))
                return false;

            return true;
        }

        /// <summary>
        /// Example AsColumnHeader("AvgTimeUs", "Sum(ApName)" = "AvgTimeUsSum(ApName)_LTH"
        /// </summary>
        public static string AddBefore_LTx(string name, string value) {
            // Any name that does not end in _LTH is treated as _LTHD, so the caller must pass a
            // name that IsEitherLT_x accepts.
            var LT_x = Field.IsLT_Header(name) ? LT_Header : LT_Header_Data;

            int endIndex = name.LastIndexOf(LT_x);
            // The value goes just before the suffix, e.g. "AvgTimeUs_LTH" with "Sum(ApName)" gives
            // "AvgTimeUsSum(ApName)_LTH".
            return name.Substring(0, endIndex) + value + LT_x;
        }


        /// <summary>
        /// cache this information.
        /// </summary>
        private static Dictionary<string, Type> _DisplayTypes = new Dictionary<string, Type>();
    }


}
