/*
 * Maps product version rows to and from a version table: SdProdVersionTbl declares the columns,
 * and SdProdVersion is the row type whose attributed properties bind each property to one of those
 * columns. Rows are built with the constructors or read back through Lookup, which selects every
 * version recorded for one product short name. The VersionStatus enum gives each product family
 * its own names for a small set of status values, so many names share one number. Columns added
 * after the first schema carry a MinDbVersion on their property attribute.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdProdVersion : TableRow<SdProdVersion, SdProdVersionTbl>
    {
        public SdProdVersion() : base () {}

        /// <summary>
        /// Leaves RowId at 0 and sets DisplayVersionString to an empty string rather than null.
        /// </summary>
        public SdProdVersion(string shortname, string version, string name, SdProdVersionTbl.VersionStatus status)
        {
            this.ShortName = shortname;
            this.VersionString = version;
            this.Name = name;
            this.Status = status;
            this.DisplayVersionString = String.Empty;
        }

        /// <summary>
        /// Same as the four-argument constructor, but stores the given display string as it is,
        /// null included.
        /// </summary>
        public SdProdVersion(string shortname, string version, string name, SdProdVersionTbl.VersionStatus status, string DisplayVersionAs)
        {
            this.ShortName = shortname;
            this.VersionString = version;
            this.Name = name;
            this.Status = status;
            this.DisplayVersionString = DisplayVersionAs;
        }

        [FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.Name)]
        public string Name { get; set; }

        [FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.ShortName)]
        public string ShortName { get; set; }

        [FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.Status)]
        public SdProdVersionTbl.VersionStatus Status { get; set; }

        /// <summary>
        /// Holds the raw text of the Version column; the Version property below wraps it.
        /// </summary>
        [FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.Version)]
        public string VersionString { get; set; }
        /// <summary>
        /// Parses VersionString afresh on every read as a Dotted1 SdVersion, so changing
        /// VersionString changes what Version returns; nothing is cached.
        /// </summary>
        public SdVersion Version { get { return new SdVersion(SdVersion.Type.Dotted1, VersionString); } }

        [FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.DisplayVersionString)]
        public string DisplayVersionString { get; set; }

        /// <summary>
        /// Nullable int, so a row with no RVersion or RId value keeps null instead of 0.
        /// </summary>
        [FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.RVersion, MinDbVersion="2.1.22")]
        public int? RVersion { get; set; }

		[FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.RId, MinDbVersion="2.1.22")]
		public int? RId {get;set;}

		[FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.SfdcProduct, MinDbVersion="2.1.35")]
        public string SfdcProduct { get; set; }

		[FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.SfdcVersion, MinDbVersion="2.1.35")]
        public string SfdcVersion { get; set; }

		[FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.HasSfdcEntry, MinDbVersion="2.1.35")]
        public bool HasSfdcEntry { get; set; }

		[FieldProperty(typeof(SdProdVersionTbl), SdProdVersionTbl.Fields.SfdcVersionMatch, MinDbVersion="2.1.37")]
        public SdProdVersionTbl.SfdcVersionMatchType SfdcVersionMatch { get; set; }

        /// <summary>
        /// Filters on an exact ShortName match and hands the condition to the inherited LookupList,
        /// so the result holds every version row for that product. ShortName is not declared unique
        /// in Fields, so the collection can hold several rows.
        /// </summary>
        public static ICollection<SdProdVersion> Lookup(Db db, string shortName)
        {
            SqlWhere w = new SqlWhere();
            w.And(SdProdVersionTbl.ShortName, SqlWhere.Operator.Equal, shortName);
            return LookupList(db, w);
        }

        #region enums
        private enum GetField
        {
            Version,
            Name,
        }


        [Obsolete("Use SdProd.ProductShortName.  Do not remove as needed for backwards compatibility.")]
        public enum ProductShortName
        {
            EPClient,
            EPConsole,
            MsftExchange,
            MsftIIS,
            MsftPowerShell,
            PELVEZO,
            MsftSQL,
            BESR,
            SSR,
            BE_MS,
            BE_RA,
            Enforce,
            Detection,
            EDPA,
            EV,
            NIS,
            N360,
            NS,
            NSBU,
            DCSServer,
            SCS,
        }
        

        #endregion enums
    }

    public class SdProdVersionTbl : Table
    {
        #region name and columns

        private const string _tableName = "SdProdVersionTbl";
        /// <summary>
        /// Static and marked new, so SdProdVersionTbl.ToString() returns the table name, while
        /// calling ToString on an instance still reaches the inherited virtual method.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        } // ToString

        public Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.LongPK)]
            RowId,

            [FieldEnum(FieldType.String)]
            ShortName,

            [FieldEnum(FieldType.String)]
            Version,

            [FieldEnum(FieldType.String)]
            Name,

            [FieldEnum(FieldType.Long)]
            Status,

            [FieldEnum(FieldType.String)]
            RVersion,

            [FieldEnum(FieldType.String)]
            RId,

            [FieldEnum(FieldType.String)]
            DisplayVersionString,

            [FieldEnum(FieldType.String)]
            SfdcProduct,

            [FieldEnum(FieldType.String)]
            SfdcVersion,

            [FieldEnum(FieldType.Bool)]
            HasSfdcEntry,

            [FieldEnum(FieldType.Long)]
            SfdcVersionMatch,
        }

        public enum SfdcVersionMatchType
        {
            /// <summary>
            /// Full is an alias of Exact, both 0, so Dotted1 is 1, Dotted2 is 2 and Dotted3 is 3; a
            /// stored 0 reads back as either name.
            /// </summary>
            Exact, Full = Exact,
            Dotted1,
            Dotted2,
            Dotted3
        }

        /// <summary>
        /// Each getter builds a new Field from the table name and the column's enum member on every
        /// read, so no Field instance is shared.
        /// </summary>
        public static Field RowId                  { get { return new Field(_tableName, Fields.RowId);                  }}
        public static Field ShortName              { get { return new Field(_tableName, Fields.ShortName);              }}
        public static Field Version                { get { return new Field(_tableName, Fields.Version);                }}
        public static Field Name                   { get { return new Field(_tableName, Fields.Name);                   }}
        public static Field Status                 { get { return new Field(_tableName, Fields.Status);                 }}
        public static Field DisplayVersionString   { get { return new Field(_tableName, Fields.DisplayVersionString);   }}
        public static Field RVersion               { get { return new Field(_tableName, Fields.RVersion);               }}
        public static Field RId                    { get { return new Field(_tableName, Fields.RId);                    }}
        public static Field SfdcProduct            { get { return new Field(_tableName, Fields.SfdcProduct);            }}
        public static Field SfdcVersion            { get { return new Field(_tableName, Fields.SfdcVersion);            }}
        public static Field HasSfdcEntry           { get { return new Field(_tableName, Fields.HasSfdcEntry);           }}
        public static Field SfdcVersionMatch       { get { return new Field(_tableName, Fields.SfdcVersionMatch);       }}
        #endregion name and columns

        public SdProdVersionTbl() { } // constructor

        /// <summary>
        /// Only seven distinct numbers exist: Current 0, Supported 1, EndOfLife 2, NotSupported 3,
        /// Unknown 4, EndOfLimitedSupport 5, ExtendedSupport 6. Every other name is an alias, so
        /// Stale, Deprecated and Eol all equal EndOfLife, 2. Because aliases share a value, turning
        /// a status back into text can yield any of its names. A new member without an explicit
        /// value placed after Eol would get 3 and collide with NotSupported.
        /// </summary>
        public enum VersionStatus
        {
            Current,
            // a release the EPConsole recognized versions list as the latest build
            Known = Current,
            Supported,
            EndOfLife,
            NotSupported,
            Unknown,
            EndOfLimitedSupport,
            ExtendedSupport,
            // the names the EPClient recognized versions use
            NeedsUpdate = Supported, OutOfService = EndOfLife,
            // the EPMP (Stale: end of support, Recent: supported) and Selsarex recognized versions
            Stale = EndOfLife, Recent = Supported, Latest = Current, Recommended = Current,
            // the names the DCS server recognized versions use: a release out of support, an older deprecated one
            OutOfSupport = NotSupported, Deprecated = EndOfLife,
            // the SSR recognized versions: an older release still supported
            Prior = Supported,
            // the NBU recognized versions: releases with answers, releases without
            GoodAnswers = Supported, NoAnswers = NotSupported,
            // the BackupExec recognized versions: the supported releases and the newest one
            bash = Supported, dash = Current, Tracked = Current,
            // the names the EV, CA and DA recognized versions use: a release out of support, one before the listed ones
            Valid = Supported, Discontinued = EndOfLife, Legacy = EndOfLife, Unrecognized = Unknown, DocOnly = Unknown,
            // PELVEZO's recognized versions
            Eol = EndOfLife,
        }

    } // class SdProdVersionTbl
}
