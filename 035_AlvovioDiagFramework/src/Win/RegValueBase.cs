using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>A named registry value: its raw data and its kind; the subclasses in RegValue.cs decode it</summary>
    public abstract class RegValue
    {
        protected RegValue( string name, byte[] data )
        {
            Name = name;
            Data = data ?? new byte[0];
        }

        /// <summary>Make the subclass that decodes data of the given kind</summary>
        internal static RegValue Create( string name, byte[] data, RegValueKind kind )
        {
            switch (kind)
            {
                case RegValueKind.String:         return new RegString(name, data);
                case RegValueKind.ExpandString:   return new RegExpandString(name, data);
                case RegValueKind.Binary:         return new RegBinary(name, data);
                case RegValueKind.Dword:          return new RegDword(name, data);
                case RegValueKind.DwordBigEndian: return new RegDwordBigEndian(name, data);
                case RegValueKind.Link:           return new RegLink(name, data);
                case RegValueKind.MultiString:    return new RegMultiString(name, data);
                case RegValueKind.Qword:          return new RegQword(name, data);
                default:                          return new RegUnknown(name, data, kind);
            }
        }

        /// <summary>Rebuild a value from stored data; an ExpandString keeps the expansion stored with it</summary>
        public static RegValue MakeInstance( byte[] data, RegValueKind kind, string name, string expanded_value )
        {
            if (kind == RegValueKind.ExpandString)
                return new RegExpandString(name, data, expanded_value);
            return Create(name, data, kind);
        }

        public string Name { get; private set; }
        public byte[] Data { get; private set; }
        public abstract RegValueKind Kind { get; }

        public virtual bool BoolValue { get { return false; } }
        public virtual int IntValue { get { return 0; } }
        public virtual uint DwordValue { get { return 0; } }
        public virtual long LongValue { get { return 0; } }
        public virtual ulong QwordValue { get { return 0; } }
        public virtual DateTime FiletimeValue { get { return DateTime.MinValue; } }
        public virtual string StringValue { get { return ToString(); } }
        public virtual string ExpandedValue { get { return StringValue; } }
        public virtual string[] StringValues { get { return new string[] { StringValue }; } }

        public virtual bool GetValue( out DateTime value )
        {
            value = FiletimeValue;
            return false;
        }

        public virtual bool GetBoolValue( ICollection<string> true_tokens ) { return BoolValue; }
        public virtual bool GetBoolValue( string true_token ) { return BoolValue; }

        public virtual bool TryParse( out int value ) { value = IntValue; return Kind.IsNumeric(); }
        public virtual bool TryParse( out uint value ) { value = DwordValue; return Kind.IsNumeric(); }
        public virtual bool TryParse( out long value ) { value = LongValue; return Kind.IsNumeric(); }
        public virtual bool TryParse( out ulong value ) { value = QwordValue; return Kind.IsNumeric(); }

        public virtual string ToString( char delimiter ) { return ToString(); }

        public override string ToString()
        {
            return BitConverter.ToString(Data);
        }
    }
}
