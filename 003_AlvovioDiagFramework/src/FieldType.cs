using System;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// fblob is 0, so default(FieldType) is fblob. A new base member added before UNUSED renumbers
    /// every member after it.
    /// </summary>
    public enum FieldType
    {
        fblob,             // binary blob
        fbool,             // bool
        fdatetime,         // DateTime
        fint32,            // 32 bit integer
        fint64,            // 64 bit integer
        fintegerPrimaryKey,// Integer primaray key
	    frowid,            // The implicit rowid field
	    fstring,           // A string
	    ftimestamp,        // DATETIME (date and time to the second)
        ffloat,            // double
        /// <summary>
        /// UNUSED is 10 and marks a field with no column type.
        /// </summary>
        UNUSED,            // no column type

        // the names the table classes use, each the same column type as the one it is set to
        String = fstring, VarChar = fstring, Text = fstring, STRING = fstring, Varchar = fstring, Char = fstring, Ascii = fstring, Str = fstring, LongText = fstring, StringHuge = fstring, ShortTextNoPrimaryKey = fstring, TEXT = fstring, LongTextHash = fstring, ddLCString = fstring, Data = fstring, VersionType = fstring, Character = fstring, NormalString = fstring, DateString = fstring, VARCHAR = fstring, SpecifiedByEnum = fstring, DateLT = fstring,
        /// <summary>
        /// Unsigned, small and byte aliases all share the 32 bit type, so their range is not kept
        /// apart.
        /// </summary>
        Int = fint32, Int32 = fint32, Integer4 = fint32, UInt32 = fint32, Integer = fint32, UInt = fint32, INT = fint32, Integral = fint32, ORDINAL = fint32, Number = fint32, Num = fint32, Numeric = fint32, ddInteger = fint32, SmallInt = fint32, INTEGER = fint32, ddByte = fint32,
        /// <summary>
        /// ForeignKey here is a 64 bit column type, while FieldIndex.ForeignKey is an index kind.
        /// </summary>
        Long = fint64, Int64 = fint64, NONUNIQUE_INT = fint64, Integer8 = fint64, UInt64 = fint64, Time1970 = fint64, BigInt = fint64, LongInt = fint64, LongFK = fint64, ForeignKey = fint64,
        Boolean = fbool, Bool = fbool, BOOLEAN = fbool, BOOL = fbool, ddBool = fbool, Bit = fbool,
        DateTime = fdatetime, DATETIME = fdatetime, Date = fdatetime,
        Binary = fblob, Blob = fblob,
        /// <summary>
        /// PrimaryKey maps to fintegerPrimaryKey, not fint64, so its column type differs from
        /// LongFK.
        /// </summary>
        LongPK = fintegerPrimaryKey, PrimaryLong = fintegerPrimaryKey, PrimaryKey = fintegerPrimaryKey, RowIdPrimaryKey = fintegerPrimaryKey, Autonum = fintegerPrimaryKey, AutoInc = fintegerPrimaryKey, Identity = fintegerPrimaryKey,
        RowId = frowid,
    }
}
