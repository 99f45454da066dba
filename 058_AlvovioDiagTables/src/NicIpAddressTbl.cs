/*
 * Defines the NicIpAddressTbl schema. The Fields enum lists its columns in order, and a FieldEnum
 * attribute gives each column's type. A static property per column returns a Field built from the
 * table name and that enum member. NicIpAddress names these members in its FieldProperty
 * attributes, so renaming or removing one here breaks that mapping at compile time. ToString and
 * every Field share the single _tableName constant.
 */
using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// The table name is intentionally left out of each list so
    /// it can be reused in the future without breaking backwards
    /// compatibility...  It must be in each Field-type-definition 
    /// so we can clarify which table the fields belong to but
    /// leave the file names the same (with different _tableName strings)
    /// so the various dialogs can reference <TableObj>.Name and <TableObj>.Fields...
    /// </summary>
    public class NicIpAddressTbl : Table
    {
        /// <summary>
        /// Changing this string changes the table name returned by ToString and carried by every
        /// Field created below.
        /// </summary>
        const string _tableName = "NicIpAddressTbl";

        #region Fields Enum

        /// <summary>
        /// Members take implicit int values in declaration order, so Id_LTH is 0 and
        /// SuffixOrigin_LTH is 16. Inserting a member anywhere but the end shifts every later
        /// value.
        /// </summary>
        public enum Fields : int
        {
            [FieldEnum(FieldType.VarChar)]
            Id_LTH,
            [FieldEnum(FieldType.VarChar)]
            NicIpIdFK_LTH,
            /// <summary>
            /// Each lifetime column is BigInt so it can hold a long, and each is followed by a
            /// DateTime column for the matching date.
            /// </summary>
            [FieldEnum(FieldType.BigInt)]
            AddressPreferredLifetime_LTH,
            [FieldEnum(FieldType.DateTime)]
            AddressPreferredDate_LTH,
            [FieldEnum(FieldType.BigInt)]
            AddressValidLifetime_LTH,
            [FieldEnum(FieldType.DateTime)]
            AddressValidDate_LTH,
            [FieldEnum(FieldType.BigInt)]
            DhcpLeaseLifetime_LTH,
            [FieldEnum(FieldType.DateTime)]
            DhcpLeaseDate_LTH,
            /// <summary>
            /// This VarChar and Integer pair keeps one value in both text and numeric form.
            /// </summary>
            [FieldEnum(FieldType.VarChar)]
            DuplicateAddressDetectionState_LTHD, 
            [FieldEnum(FieldType.Integer)]
            DuplicateAddressDetectionStateI, 
            [FieldEnum(FieldType.VarChar)]
            IPv4Mask_LTH,
            [FieldEnum(FieldType.Boolean)]
            IsDnsEligible_LTH,
            [FieldEnum(FieldType.Boolean)]
            IsTransient_LTH,
            /// <summary>
            /// Each origin has an Integer column followed by a VarChar column. NicIpAddress passes
            /// them to its attribute in the same order, numeric first.
            /// </summary>
            [FieldEnum(FieldType.Integer)]
            PrefixOriginI,
            [FieldEnum(FieldType.VarChar)]
            PrefixOrigin_LTH,
            [FieldEnum(FieldType.Integer)]
            SuffixOriginI,
            [FieldEnum(FieldType.VarChar)]
            SuffixOrigin_LTH,
        }

        #endregion Fields Enum
        // ------------------------------------------------------------------------
        #region Helpers

        public static new string ToString()
        {
            // The method is static and declared with new, so NicIpAddressTbl.ToString() returns
            // the table name. It hides rather than overrides the inherited ToString, so a
            // reference typed as a base class still gets the inherited result.
            return _tableName;
        }

        public Fields Columns { get; private set; }
        /// <summary>
        /// Each column getter builds a new Field from _tableName and its enum member on every read.
        /// Nothing is cached, so callers get a fresh object each time.
        /// </summary>
        public static Field Id_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Id_LTH);
            }
        }

        public static Field NicIpIdFK_LTH
        {
            get
            {
                return new Field(_tableName, Fields.NicIpIdFK_LTH);
            }
        }

        public static Field AddressPreferredLifetime_LTH
        {
            get
            {
                return new Field(_tableName, Fields.AddressPreferredLifetime_LTH);
            }
        }

        public static Field AddressPreferredDate_LTH
        {
            get
            {
                return new Field(_tableName, Fields.AddressPreferredDate_LTH);
            }
        }

        public static Field AddressValidLifetime_LTH
        {
            get
            {
                return new Field(_tableName, Fields.AddressValidLifetime_LTH);
            }
        }

        public static Field AddressValidDate_LTH
        {
            get
            {
                return new Field(_tableName, Fields.AddressValidDate_LTH);
            }
        }

        public static Field DhcpLeaseLifetime_LTH
        {
            get
            {
                return new Field(_tableName, Fields.DhcpLeaseLifetime_LTH);
            }
        }

        public static Field DhcpLeaseDate_LTH
        {
            get
            {
                return new Field(_tableName, Fields.DhcpLeaseDate_LTH);
            }
        }

        public static Field DuplicateAddressDetectionState_LTHD
        {
            get
            {
                return new Field(_tableName, Fields.DuplicateAddressDetectionState_LTHD);
            }
        }

        public static Field DuplicateAddressDetectionStateI
        {
            get
            {
                return new Field(_tableName, Fields.DuplicateAddressDetectionStateI);
            }
        }

        public static Field IPv4Mask_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IPv4Mask_LTH);
            }
        }

        public static Field IsDnsEligible_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IsDnsEligible_LTH);
            }
        }

        public static Field IsTransient_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IsTransient_LTH);
            }
        }

        public static Field PrefixOriginI
        {
            get
            {
                return new Field(_tableName, Fields.PrefixOriginI);
            }
        }

        public static Field PrefixOrigin_LTH
        {
            get
            {
                return new Field(_tableName, Fields.PrefixOrigin_LTH);
            }
        }

        public static Field SuffixOriginI
        {
            get
            {
                return new Field(_tableName, Fields.SuffixOriginI);
            }
        }

        public static Field SuffixOrigin_LTH
        {
            get
            {
                return new Field(_tableName, Fields.SuffixOrigin_LTH);
            }
        }

        #endregion Helpers
    }
}
