/*
 * SdSecurityAdvisory is a row of SdSecurityAdvisoryTbl. Each row ties a product to an advisory and
 * to since, until and patched version strings. AppliesToVersion and IsVersionPatchable parse a
 * given version with SdVersion and compare it against those stored bounds. Lookup returns every
 * advisory stored for a product.
 */
namespace Alvovio.Diag.Tables
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Alvovio.Diag.Framework;

    public class SdSecurityAdvisory : TableRow<SdSecurityAdvisory, SdSecurityAdvisoryTbl>
    {
        public SdSecurityAdvisory ()
        {
        }

        /// <summary>
        /// Sets everything except RowId and PatchedVersion, so PatchedVersion stays null and
        /// IsVersionPatchable returns false until it is assigned.
        /// </summary>
        public SdSecurityAdvisory (string product, string version_since, string version_until, string advisory_id, int advisory_guid, string url)
        {
            this.Product = product;
            this.SinceVersion = version_since;
            this.UntilVersion = version_until;
            this.AdvisoryId = advisory_id;
            this.AdvisoryGuid = advisory_guid;
            this.AdvisoryUrl = url;
        }

        [FieldProperty(typeof(SdSecurityAdvisoryTbl), SdSecurityAdvisoryTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdSecurityAdvisoryTbl), SdSecurityAdvisoryTbl.Fields.Product)]
        public string Product { get; set; }

        [FieldProperty(typeof(SdSecurityAdvisoryTbl), SdSecurityAdvisoryTbl.Fields.SinceVersion)]
        public string SinceVersion { get; set; }

        [FieldProperty(typeof(SdSecurityAdvisoryTbl), SdSecurityAdvisoryTbl.Fields.UntilVersion)]
        public string UntilVersion { get; set; }

        [FieldProperty(typeof(SdSecurityAdvisoryTbl), SdSecurityAdvisoryTbl.Fields.AdvisoryId)]
        public string AdvisoryId { get; set; }

        [FieldProperty(typeof(SdSecurityAdvisoryTbl), SdSecurityAdvisoryTbl.Fields.AdvisoryGuid)]
        public int AdvisoryGuid { get; set; }

        [FieldProperty(typeof(SdSecurityAdvisoryTbl), SdSecurityAdvisoryTbl.Fields.AdvisoryUrl)]
        public string AdvisoryUrl { get; set; }

        [FieldProperty(typeof(SdSecurityAdvisoryTbl), SdSecurityAdvisoryTbl.Fields.PatchedVersion)]
        public string PatchedVersion { get; set; }

        /// <summary>
        /// Parses the given version as SdVersion.Type.Normal. Both tests must pass. Because
        /// &amp;&amp; short-circuits, a version that compares Older against SinceVersion fails at
        /// once and UntilVersion is never compared.
        /// </summary>
        public bool AppliesToVersion (string version)
        {
            SdVersion productVersion = new SdVersion(SdVersion.Type.Normal, version);
            
            return productVersion.CompareTo(this.SinceVersion) != SdVersion.Result.Older &&
                productVersion.CompareTo(this.UntilVersion) == SdVersion.Result.Older;
        }

        /// <summary>
        /// Uses the same shape of test as AppliesToVersion, with PatchedVersion as the lower bound
        /// in place of SinceVersion.
        /// </summary>
        public bool IsVersionPatchable(string version)
        {
            // If PatchedVersion is null, it means there is no 
            // specific patch to this vulnerability
            if (this.PatchedVersion == null)
            {
                return false;
            }

            SdVersion productVersion = new SdVersion(SdVersion.Type.Normal, version);
            
            return productVersion.CompareTo(this.PatchedVersion) != SdVersion.Result.Older &&
                productVersion.CompareTo(this.UntilVersion) == SdVersion.Result.Older;
        }

        /// <summary>
        /// Gets the Advisories that are common to a specified ProductName
        /// </summary>
        public static ICollection<SdSecurityAdvisory> Lookup (Db db, string shortName)
        {
            // Filters the Product column by the given short name with an exact equality match.
            SqlWhere sqlWhere = new SqlWhere();
            sqlWhere.And<string> (SdSecurityAdvisoryTbl.Product, SqlWhere.Operator.EQ, shortName);

            return SdSecurityAdvisory.LookupList(db, sqlWhere);
        }
    }
}
