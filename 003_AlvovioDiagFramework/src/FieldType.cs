using System;

namespace Alvovio.Diag.Framework
{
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
        ffloat             // double
    }
}
