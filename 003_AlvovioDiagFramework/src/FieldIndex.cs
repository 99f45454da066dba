using System;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Index kind of a column. Only None, Index, Primary and PrimaryIntegerKey are distinct values.
    /// </summary>
    public enum FieldIndex
    {
        None,	// Not an Index		    NONE
        Index,	// Normal index			INDEX
        Primary,	// Primary Key			PRIMARY KEY
        PrimaryIntegerKey,	// Primary Key Integer	PRIMARY KEY

        // the names the table classes use, each the same index kind as the one it is set to
        NONE = None, NoIndex = None, Normal = None, Default = None, AllowDups = None, Duplicate = None,
        /// <summary>
        /// Every alias here equals Index, so Unique, NoDups and ForeignKey cannot be told apart
        /// from a plain Index.
        /// </summary>
        Indexed = Index, IndexMin = Index, IndexMiddle = Index, IndexMax = Index, IndexOnly = Index, Secondary = Index, NC = Index, Clustered = Index, IndexClustered = Index, Charting = Index, Lookup = Index, Medium = Index, NONUNIQUE = Index, ForeignKey = Index, Unique = Index, UNIQUE = Index, UniqueIndex = Index, UniqueOnly = Index, UC = Index, NoDups = Index, NoDuplicate = Index, Yes = Index,
        PK = Primary, PrimaryKey = Primary, PART = Primary,
    };
}
