/*
 * Wraps a value to be bound as a command parameter, together with its kind, a byte size and a
 * parameter name. The typed constructors fix the kind and size, ValueOf picks a constructor from
 * the runtime type, and DbSql.MakeDbParameter turns the result into a DbParameter.
 */
using System;
namespace Alvovio.Help
{

    public class FieldValue
    {

        public enum ValueType
        {
            Bool,
            DateTime,
            Int32,
            Int64,
            String,
            Blob,
        }


        public ValueType Type
        {
            get;
            private set;
        }

        public Object Value
        {
            get;
            private set;
        }

        /// <summary>
        /// No constructor sets the name; it stays null until code in this assembly assigns it.
        /// </summary>
        public String ParamName
        {
            get;
            internal set;
        }

        /// <summary>
        /// A value of -1 means no size. The Bool, DateTime and String constructors, the default
        /// constructor and a null blob all leave it at -1.
        /// </summary>
        public int SizeBytes
        {
            get;
            private set;
        }

        /// <summary>
        /// Represents a null value of kind String with no size.
        /// </summary>
        public FieldValue()
            : this(ValueType.String, null, -1)
        {
        }

        /// <summary>
        /// This function is slow. Do not use this method if there are concerns regarding performance
        /// e.g. in a longer loop etc. Use the available constructors instead.
        /// </summary>
        [Obsolete("Slow method - try to use constructors instead")]
        public static FieldValue ValueOf(Object obj)
        {
            if (obj == null)
                return new FieldValue();

            var objType = obj.GetType();

            // Enums are unboxed as Int32.
            if (objType.IsEnum || typeof(Int32).Equals(objType))
                return new FieldValue((Int32)obj);
            if (typeof(Int64).Equals(objType))
                return new FieldValue((Int64)obj);
            if (typeof(Boolean).Equals(objType))
                return new FieldValue((Boolean)obj);
            if (typeof(DateTime).Equals(objType))
                return new FieldValue((DateTime)obj);
            if (typeof(Byte[]).Equals(objType))
                return new FieldValue((Byte[])obj);
            // Unsigned values are cast to the signed type of the same width; in an unchecked
            // context UInt32 4294967295 becomes Int32 -1.
            if (typeof(UInt32).Equals(objType))
                return new FieldValue((Int32)(UInt32)obj);
            if (typeof(UInt64).Equals(objType))
                return new FieldValue((Int64)(UInt64)obj);

            // Any other type, such as decimal or double, is stored as its ToString text with kind
            // String.
            return new FieldValue(obj.ToString());
        }

        public FieldValue(Boolean value)
            : this(ValueType.Bool, value)
        {
        }


        public FieldValue(DateTime value)
            : this(ValueType.DateTime, value)
        {
        }


        public FieldValue(Int32 value)
            : this(ValueType.Int32, value, 4)
        {
        }


        public FieldValue(Int64 value)
            : this(ValueType.Int64, value, 8)
        {
        }


        public FieldValue(String value)
            : this(ValueType.String, value)
        {
        }

        /// <summary>
        /// A blob's size is its length, such as 16 for a 16-byte array; a null array gets -1.
        /// </summary>
        public FieldValue(Byte[] value)
            : this(ValueType.Blob, value, value == null ? -1 : value.Length)
        {
        }


        private FieldValue(ValueType type, Object value, int size = -1)
        {
            this.Type = type;
            this.Value = value;
            this.SizeBytes = size;
        }


    }
}
