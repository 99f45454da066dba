using System;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>Unknown or generic registry value type</summary>
    public class RegUnknown : RegValue
    {
        RegValueKind m_kind;

        public RegUnknown( string name, byte[] data, RegValueKind type )
        : base(name, data)
        {
            m_kind = type;
        }

        public override RegValueKind Kind
        {
            get { return m_kind; }
        }
    }

    /// <summary>Registry value containing arbitrary information</summary>
    public class RegBinary : RegValue
    {
        public RegBinary( string name, byte[] data )
        : base(name, data)
        {
        }

        public override RegValueKind Kind
        {
            get { return RegValueKind.Binary; }
        }

        /// <summary>Get the data as a file time, if possible</summary>
        /// <returns>The time stored herein, or DateTime.MinValue if no data is present</returns>
        public override DateTime FiletimeValue
        {
            get
            {
                // The bytes are reinterpreted as a little-endian QWORD; fewer than 8 bytes gives
                // 0, which maps to DateTime.MinValue.
                long val = new RegQword(null,Data).LongValue;
                if (val == 0)
                    return DateTime.MinValue;
                // FromFileTime converts to local time and throws for values outside the valid
                // FILETIME range, including negative values.
                return DateTime.FromFileTime( val );
            }
        }

        public override bool GetValue( out DateTime value )
        {
            value = FiletimeValue;
            // This always reports success, even when the data was too short and the result is
            // MinValue.
            return true;
        }
    }

    /// <summary>Registry value containing a 32-bit unsigned number (REG_DWORD)</summary>
    public class RegDword : RegValue
    {
        private uint m_value;

        internal RegDword( string name, byte[] data  )
        : base(name,data)
        {
            // Expectation is that data will always be convertible to a uint.
            if (data.Length < 4)
                m_value = 0;
            else
                m_value = BitConverter.ToUInt32(data,0);
        }

        public RegDword( string name, uint value )
        : base( name, BitConverter.GetBytes(value) )
        {
            m_value = value;
        }

        public override RegValueKind Kind
        { get { return RegValueKind.Dword; } }

        /// <summary>Returns 'false' if value is 0L, 'true' otherwise</summary>
        public override bool BoolValue
        { get { return m_value != 0 ; } }

        /// <summary>
        /// The cast is unchecked, so values of 0x80000000 and above become negative; for example
        /// 0xFFFFFFFF gives -1.
        /// </summary>
        public override int IntValue
        { get { return (int) m_value; } }

        public override uint DwordValue { get { return m_value; } }

        /// <summary>
        /// The value is cast through int, so it is sign-extended: 0xFFFFFFFF gives -1L, not
        /// 4294967295. QwordValue does not sign-extend.
        /// </summary>
        public override long LongValue
        { get { return (int) m_value; } }

        public override ulong QwordValue
        { get { return m_value; } }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }


    /// <summary>Registry value containing a 32-bit unsigned number encoded in a different endian (REG_DWORD_BIG_ENDIAN)</summary>
    public class RegDwordBigEndian : RegValue
    {
        private uint m_value;

        internal RegDwordBigEndian( string name, byte[] data  )
        : base(name,data)
        {
            // Expectation is that data will always be convertible to a uint.
            if (data.Length < 4)
                m_value = 0;
            else
            {
                // The data is cloned before reversing so that the buffer kept by the base class
                // stays in its stored byte order.
                data = (byte[]) data.Clone();
                // Only the first 4 bytes are reversed to turn big-endian into the machine's
                // little-endian order; for example bytes 00 00 01 02 decode as 0x102.
                Array.Reverse( data, 0, 4 );
                m_value = BitConverter.ToUInt32(data,0);
            }
        }

        public RegDwordBigEndian( string name, uint value )
        : base( name, GetBytes(value) )
        {
            m_value = value;
        }

        public override RegValueKind Kind
        { get { return RegValueKind.DwordBigEndian; } }

        private static byte[] GetBytes( uint value )
        {
            byte[] data = BitConverter.GetBytes(value);
            // The bytes are written out most significant first, so that they round-trip through
            // the byte constructor.
            Array.Reverse(data);
            return data;
        }
 
        /// <summary>Returns 'false' if value is 0L, 'true' otherwise</summary>
        public override bool BoolValue
        { get { return m_value != 0 ;} }

        public override int IntValue
        { get { return (int) m_value; } }

        public override uint DwordValue { get { return m_value; } }

        /// <summary>
        /// The value is sign-extended through int, exactly as in RegDword.
        /// </summary>
        public override long LongValue
        { get { return (int) m_value; } }

        public override ulong QwordValue
        { get { return m_value; } }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }


    /// <summary>Registry value containing an unsigned 64-bit number (REG_QWORD)</summary>
    public class RegQword : RegValue
    {
        private ulong m_value;

        internal RegQword( string name, byte[] data )
        : base(name,data)
        {
            // Fewer than 8 bytes decodes as 0.
            if (data.Length < 8)
                m_value = 0;
            else
                m_value = BitConverter.ToUInt64(data,0);
        }

        public RegQword( string name, ulong value )
        : base( name, BitConverter.GetBytes(value) )
        {
            m_value = value;
        }

        public override RegValueKind Kind
        { get { return RegValueKind.Qword; } }

        /// <summary>Returns 'false' if value is 0UL, 'true' otherwise</summary>
        public override bool BoolValue
        { get { return m_value != 0UL; } }

        /// <summary>
        /// Only the low 32 bits are kept; the double cast keeps the conversion unchecked in every
        /// context.
        /// </summary>
        public override int  IntValue
        { get { return (int) (uint) m_value; } }

        public override uint  DwordValue
        { get { return (uint) m_value; } }

        /// <summary>
        /// Values at or above 2^63 become negative, and FromFileTime then throws for them.
        /// </summary>
        public override long LongValue
        { get { return (long) m_value; } }

        public override ulong QwordValue
        { get { return m_value; } }

        public override DateTime FiletimeValue
        {
            get {
                if (m_value == 0UL)
                    return DateTime.MinValue;
                return DateTime.FromFileTime( LongValue );
            }
        }

        public override bool GetValue( out DateTime value )
        {
            value = FiletimeValue;
            return true;
        }

        public override string ToString()
        {
            return m_value.ToString();
        }
    }


    /// <summary>A string value at a registry key</summary>
    /// <remarks>
    /// <para>
    /// The value of a registry RegString may be determined
    /// by the <c>StringValue</c> property, which is
    /// the string portion of the value/name pair
    /// that the RegString object represents.
    /// </para><para>
    /// The <c>BoolValue</c> property attempts to interpret
    /// the StringValue as a boolean, where the tokens "1",
    /// "t", "true", "y", "yes", "enable", "enabled" and "on" are
    /// interpreted as boolean true (ignoring case).
    /// </para>
    /// </remarks>
    public class RegString : RegValue
    {
        private string m_value;

        internal RegString( string name, byte[] data  )
        : base(name, data)
        {
            int len = 0;
            // Find the null terminator
            for( len = 0; len < data.Length-1; len += 2 )
            {
                // An odd length leaves len at Length-1 when no terminator is found, so the decode
                // length is even and the final half-unit is dropped.
                if (data[len] == 0 && data[len+1] == 0)
                    break;
            }
            m_value = new UnicodeEncoding().GetString(data,0,len);
        }

        public RegString( string name, string value )
        : base( name, GetBytes(value) )
        {
            m_value = value;
        }

        public override RegValueKind Kind
        { get { return RegValueKind.String; } }

        public override string StringValue
        { get { return m_value; } }


        protected static byte[] GetBytes( string value )
        {
            // A null or empty value is stored as a lone terminator (2 zero bytes).
            if (string.IsNullOrEmpty(value))
                return new byte[2];

            UnicodeEncoding encoding = new UnicodeEncoding();
            int size = encoding.GetByteCount(value);
            byte[] bytes = new byte[size + 2];
            encoding.GetBytes( value, 0, value.Length, bytes, 0 );
            // The array is already zeroed, so this only spells out the terminator.
            bytes[size] = bytes[size+1] = 0;
            return bytes;
        }

        private static readonly string[] m_trueTokens
            = new string[] {"1","t","true","y","yes","enable","enabled","on"} ;

        public override bool BoolValue
        {
            get { return GetBoolValue(m_trueTokens); }
        }

        public override bool GetBoolValue( ICollection<string> true_tokens )
        {
            // The comparison is case-insensitive on both sides; a null m_value here throws.
            string value = m_value.ToLowerInvariant();
            foreach (string token in true_tokens)
            {
                if (value == token.ToLowerInvariant())
                    return true;
            }
            return false;
        }

        public override bool GetBoolValue( string true_token )
        {
            return m_value.ToLowerInvariant() == true_token.ToLowerInvariant();
        }

        public override string[] StringValues
        {
            get { return new string[] {m_value}; }
        }

        public override string ToString()
        {
            return m_value;
        }

        public override bool TryParse( out int value )
        {
            // Parsing uses ExpandedValue, which in RegExpandString is the expanded text rather
            // than the raw text.
            return int.TryParse( ExpandedValue, out value );
        }

        public override bool TryParse( out uint value )
        {
            return uint.TryParse( ExpandedValue, out value );
        }

        public override bool TryParse( out long value )
        {
            return long.TryParse( ExpandedValue, out value );
        }

        public override bool TryParse( out ulong value )
        {
            return ulong.TryParse( ExpandedValue, out value );
        }
    }

    /// <summary>Variant of RegString that supports expansion of embedded variables (REG_EXPAND_SZ)</summary>
    public class RegExpandString : RegString
    {
        private string m_expanded_value;

        internal RegExpandString( string name, byte[] data, string expanded_value = null )
        : base(name,data)
        {
            // Without a supplied expansion the current process environment is used, which may
            // differ from the environment the value was read from.
            if (expanded_value == null)
                m_expanded_value = Environment.ExpandEnvironmentVariables(StringValue);
            else
                m_expanded_value = expanded_value;
        }

        public RegExpandString( string name, string value )
        : base( name, value )
        {
            // This constructor expands through SdOs instead of Environment, unlike the byte
            // constructor.
            m_expanded_value = SdOs.ExpandNativeEnvironmentVariables(StringValue);
        }

        public override RegValueKind Kind
        { get { return RegValueKind.ExpandString; } }

        public override string ExpandedValue
        {
            get { return m_expanded_value; }
        }

        public override bool GetBoolValue( ICollection<string> true_tokens )
        {
            // A match on either the raw or the expanded text counts as true.
            if (base.GetBoolValue(true_tokens)) // non-expanded value
                return true;
            string value = m_expanded_value.ToLowerInvariant();
            foreach (string token in true_tokens)
            {
                if (value == token.ToLowerInvariant())
                    return true;
            }
            return false;
        }

        public override bool GetBoolValue( string true_token )
        {
            return base.GetBoolValue(true_token)
                || m_expanded_value.ToLowerInvariant() == true_token.ToLowerInvariant();
        }
    }

    /// <summary>Symbolic link value represented as a part of the registry database (REG_LINK)</summary>
    public class RegLink : RegString
    {

        internal RegLink( string name, byte[] data  )
        : base(name, data)
        {
        }

        public RegLink( RegPath target )
        : base( "SymbolicLinkValue", target.ToNtSyntax() )
        {
        }

        public override RegValueKind Kind
        { get { return RegValueKind.Link; } }

        /// <summary>Returns 'false'. A <c>RegLink</c> object can never be boolean true or false.</summary>
        public override bool BoolValue
        { get { return false; } }

        public override bool GetBoolValue( ICollection<string> true_tokens )
        { return false; }

        public override bool GetBoolValue( string true_token )
        { return false; }
    }

    /// <summary>Group of string values contained within a single value/name pair of a single key (REG_MULTI_SZ)</summary>
    public class RegMultiString : RegValue
    {
        // The data comes to us as a sequence of Unicode strings, nul separated,
        // terminated by two nuls in succession.
        //
        // We parse this data into a list of strings.
        //
        // When writing the data back, only Unicode encoding is supported.
        //
        private List<string>  m_values;

        internal RegMultiString( string name, byte[] data )
        : base(name,data)
        {
            m_values = new List<string>();
            int offset = 0;
            int len = 0;
            UnicodeEncoding encoding = new UnicodeEncoding();
            // Each pass consumes one string plus its 2-byte terminator; Length-1 keeps the
            // data[len+1] read in bounds.
            while (offset < data.Length-1)
            {
                // Scan for a terminating nul.
                for( len = offset; len < data.Length-1; len += 2 )
                {
                    if (data[len] == 0 && data[len+1] == 0)
                        break;
                }

                // Data that ends without a double nul simply stops when the bytes run out, and the
                // last string runs up to the end of the data.
                if (len == offset)
                {
                    // We've found a nul at the beginning of this string
                    // This can mean one of two things. If a nul immediately
                    // follows a nul, that's the terminator for the whole
                    // sequence. However, when windows encounters an empty
                    // string in the middle of a multistring, it allows it to
                    // be stored. So, to distinguish these two cases, we check
                    // to see if we're at the end of the data. If so, we stop.
                    // If more data follows, it's an empty string.
                    if (len+2 == data.Length)
                        return;
                    // An interior empty entry is kept, but such a list makes ConvertStrings throw
                    // if it is ever rebuilt through the public constructor.
                    m_values.Add(String.Empty);
                    offset = len + 2;
                }
                else
                {
                    // Take the string and decode it
                    m_values.Add( encoding.GetString(data,offset,len-offset ));

                    // Step over the nul char that we found and continue scanning
                    offset = len + 2;
                }
            }
        }

        public RegMultiString( string name, string[] values )
        : this( name, ImportStrings(values) )
        {
        }

        private RegMultiString( string name, List<string> values )
        : base( name, ConvertStrings( values ) )
        {
            m_values = values;
        }

        private static List<string> ImportStrings( string[] values )
        {
            List<string> result = new List<string>();
            if (values != null)
            {
                foreach (string value in values)
                    result.Add( value == null ? "" : value );
            }
            return result;
        }

        private static byte[] ConvertStrings( List<string> values )
        {
            UnicodeEncoding encoding = new UnicodeEncoding();

            // Two nuls at end, one null after each string.
            int size = 2;
            foreach( string value in values )
            {
                // An empty string would read back as the end of the list or as a split, so empty
                // strings are refused.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("String values in a RegMultiString cannot be null or empty.","values");
                size += encoding.GetByteCount(value) + 2;
            }

            byte[] bytes = new byte[size];
            int dest_pos = 0;

            foreach (string value in values)
            {
                dest_pos += encoding.GetBytes(value,0,value.Length,bytes,dest_pos);
                bytes[dest_pos] = bytes[dest_pos+1] = 0;
                dest_pos += 2;
            }
            // This writes the second, list-ending nul pair into the last 2 bytes; an empty list
            // therefore yields just 00 00.
            bytes[dest_pos] = bytes[dest_pos+1] = 0;
            return bytes;
        }

        public override RegValueKind Kind
        { get { return RegValueKind.MultiString; } }

        public override string[] StringValues
        {
            get { return m_values.ToArray(); }
        }

        /// <summary>Get the values in this key separated by a newline</summary>
        /// <returns>String value; empty string if this object contains no values</returns>
        public override string ToString()
        {
            return ToString('\n');
        }

        /// <summary>Get the values in this key separated by a specific character</summary>
        /// <returns>String value; empty string if this object contains no values</returns>
        public override string ToString( char delimiter )
        {
            if (m_values.Count == 0)
                return "";
            string value = "";
            foreach( string val in m_values )
                value = value + delimiter + val;

            // Remove separator char from the front
            return value.Substring(1);
        }
    }

    /// <summary>Provides conversion of a <c>RegHive</c> to/from string or integer</summary>
    public class RegHiveConverter : TypeConverter
    {
        /// <summary>Constructor</summary>
        public RegHiveConverter() : base() { }

        public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
        {
            if (sourceType == typeof(String))
                return true;
            if (sourceType == typeof(int))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value )
        {
            if (value == null)
                return null;

            if (value.GetType() == typeof(String))
            {
                string hive = (string) value;
                // Matching is ordinal and case-sensitive; any other text yields null instead of an
                // exception.
                if (hive.CompareTo("ClassesRoot") == 0 || hive.CompareTo("HKCR") == 0)
                    return RegHive.ClassesRoot;
                if (hive.CompareTo("CurrentConfig") == 0 || hive.CompareTo("HKCC") == 0)
                    return RegHive.CurrentConfig;
                if (hive.CompareTo("CurrentUser") == 0 || hive.CompareTo("HKCU") == 0)
                    return RegHive.CurrentUser;
                if (hive.CompareTo("LocalMachine") == 0 || hive.CompareTo("HKLM") == 0)
                    return RegHive.LocalMachine;
                if (hive.CompareTo("Users") == 0 || hive.CompareTo("HKU") == 0)
                    return RegHive.Users;
                return null;
            }

            if (value.GetType() == typeof(Int32))
            {
                // Integers are cast first and only defined hive values are accepted; anything else
                // returns null.
                RegHive hive = (RegHive) (int) value;
                switch (hive)
                {
                    case RegHive.ClassesRoot:   return RegHive.ClassesRoot;
                    case RegHive.CurrentConfig: return RegHive.CurrentConfig;
                    case RegHive.CurrentUser:   return RegHive.CurrentUser;
                    case RegHive.LocalMachine:  return RegHive.LocalMachine;
                    case RegHive.Users:         return RegHive.Users;
                    default:                    return null;
                }
            }
            return base.ConvertFrom(context,culture,value);
        }
    }
}
