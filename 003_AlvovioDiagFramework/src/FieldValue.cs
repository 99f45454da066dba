/*
 * Wraps one typed value for the SQL builder, recording its kind, its byte size and whether it also
 * serves as a display column. The typed public constructors all go through one private
 * constructor, and ValueOf picks a constructor from an object's runtime type.
 */
using System;

namespace Alvovio.Diag.Framework
{
    public class FieldValue
    {

        public enum ValueType
        {
            Bool = 0,
            DateTime = 1,
            Int32 = 2,
            Int64 = 3,
            String = 4,
            Blob = 5,
        }

        [Flags]
        public enum UsedForType
        {
            Value = (1 << 0),
            DisplayType = (1 << 1),
        }


        public ValueType Type { get; private set; }

        /// <summary>
        /// The actual one that is used for queries
        /// </summary>
        public object Value { get; private set; } // mutable in constructor

        /// <summary>
        /// For SQL - SQLite parameters must start with ':'
        /// </summary>
        public string ParamName { get; internal set; }


        /// <summary>
        /// Set only for fixed-size and blob values: 4 for Int32, 8 for Int64 and the array length
        /// for a non-null blob; otherwise it is -1.
        /// </summary>
        public int SizeBytes { get; private set; }

        /// <summary>
        /// Sometimes certain fields must be used in display columns while keeping the typesafe
        /// nature of the SQL builder methods.
        /// </summary>
        public UsedForType UsedFor { get; private set; }
        public bool IsUsedForDisplay { get { return (UsedFor & UsedForType.DisplayType) == UsedForType.DisplayType; } }


        /// <summary>
        /// An empty value is a String kind holding null, not used for display, with size -1.
        /// </summary>
        public FieldValue() : this(ValueType.String, null, false, -1) {

        }

        [Obsolete("Slow method - try to use constructors instead")]
        public static FieldValue ValueOf(Object obj) {
            if(obj == null)
                return new FieldValue();

            Type t = obj.GetType();

            // Enums and ints both become Int32 values, so an enum is stored as its number.
            if(t.IsEnum || typeof(int).Equals(t))
                return new FieldValue((int) obj, false);

            if(typeof(Int64).Equals(t))
                return new FieldValue((Int64) obj, false);

            if(typeof(bool).Equals(t))
                return new FieldValue((bool) obj, false);

            if(typeof(DateTime).Equals(t))
                return new FieldValue((DateTime) obj, false);

            if(typeof(Byte[]).Equals(t))
                return new FieldValue((Byte[]) obj, false);


            // In the default unchecked context, unsigned values are reinterpreted as signed, so a
            // uint of 4294967295 is stored as -1 and a ulong above long.MaxValue turns negative.
            if(typeof(uint).Equals(t))
                return new FieldValue((int) (uint) obj, false);


            if(typeof(ulong).Equals(t))
                return new FieldValue((long) (ulong) obj, false);

            // Any other type, decimal or double included, is kept as its ToString text in a String
            // value.
            return new FieldValue(obj.ToString(), false);

        }


        public FieldValue(bool value, bool isUsedForDisplay = false) : this(ValueType.Bool, value, isUsedForDisplay) {

        }


        public FieldValue(DateTime value, bool isUsedForDisplay = false) : this(ValueType.DateTime, value, isUsedForDisplay) {

        }

        public FieldValue(int value, bool isUsedForDisplay = false) : this(ValueType.Int32, value, isUsedForDisplay, 4) {

        }

        public FieldValue(Int64 value, bool isUsedForDisplay = false) : this(ValueType.Int64, value, isUsedForDisplay, 8) {

        }

        public FieldValue(String value, bool isUsedForDisplay = false) : this(ValueType.String, value, isUsedForDisplay) {

        }

        /// <summary>
        /// A null array is still accepted, with size -1.
        /// </summary>
        public FieldValue(Byte[] value, bool isUsedForDisplay = false) : this(ValueType.Blob, value, isUsedForDisplay, value == null ? -1 : value.Length) {

        }

        /// <summary>
        /// Blob has no display type and yields null; the default branch is reached only for a value
        /// outside the enum.
        /// </summary>
        public Type GetDisplayType() {

            switch(Type) {
                case ValueType.Blob: return null;
                case ValueType.Bool: return typeof(bool);
                case ValueType.DateTime: return typeof(DateTime);
                case ValueType.Int32: return typeof(int);
                case ValueType.Int64: return typeof(Int64);
                case ValueType.String: return typeof(string);
                default: break;
            }

            return null;
        }


        private FieldValue(ValueType type, object value, bool isUsedForDisplay, int size = -1) {

            Type = type;

            Value = value;
            SizeBytes = size;

            // Value is always set, so UsedFor is either Value alone or Value with DisplayType, and
            // IsUsedForDisplay tests for the latter.
            UsedFor = isUsedForDisplay ? (UsedForType.DisplayType | UsedForType.Value) : UsedForType.Value;
        }


    } // FieldValue

}
