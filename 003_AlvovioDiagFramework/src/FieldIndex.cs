using System;

namespace Alvovio.Diag.Framework
{
    public enum FieldIndex
    {
        None,	// Not an Index		    NONE
        Index,	// Normal index			INDEX
        Primary,	// Primary Key			PRIMARY KEY
        PrimaryIntegerKey	// Primary Key Integer	PRIMARY KEY
    };
}
