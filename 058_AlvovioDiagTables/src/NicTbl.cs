/*
 * Defines the NicTbl schema for network adapter rows. The Fields enum orders and types the columns
 * through FieldEnum, and each static property returns a new Field pairing the _tableName constant
 * with one enum member. Nic names these members in its FieldProperty attributes, so a rename here
 * has to be matched there. ToString on the type returns the same table name the Fields carry.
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
    public class NicTbl : Table
    {
        /// <summary>
        /// Changing this value renames the table for ToString and for every Field built in this
        /// class.
        /// </summary>
        const string _tableName = "NicTbl";

        #region Fields Enum

        /// <summary>
        /// Values are implicit, from Id_LTH at 0 to ipV4DHCPOn_LTH at 17. Adding a member at the
        /// end keeps existing values, but inserting one earlier renumbers everything after it.
        /// </summary>
        public enum Fields : int
        {
            [FieldEnum(FieldType.VarChar)]
            Id_LTH,
            [FieldEnum(FieldType.Integer)]
            IndexIp4_LTH,
            [FieldEnum(FieldType.Integer)]
            IndexIp6_LTH,
            [FieldEnum(FieldType.VarChar)]
            Name_LTH,
            [FieldEnum(FieldType.VarChar)]
            Description_LTH,
            [FieldEnum(FieldType.VarChar)]
            Mac_LTH,
            /// <summary>
            /// TypeI_LTH and Type_LTH, and StatusI and Status_LTHD below, are Integer and VarChar
            /// pairs. Nic binds each pair to one enum property, with the numeric column first.
            /// </summary>
            [FieldEnum(FieldType.Integer)]
            TypeI_LTH,
            [FieldEnum(FieldType.VarChar)]
            Type_LTH,
            [FieldEnum(FieldType.Integer)]
            StatusI,
            [FieldEnum(FieldType.VarChar)]
            Status_LTHD, 
            /// <summary>
            /// SpeedI is BigInt so it can take Nic's long Speed. Speed_LTH is a separate VarChar
            /// column for the text form.
            /// </summary>
            [FieldEnum(FieldType.BigInt)]
            SpeedI,
            [FieldEnum(FieldType.VarChar)]
            Speed_LTH,
            [FieldEnum(FieldType.VarChar)]
            DnsSuffix_LTH,
            [FieldEnum(FieldType.Boolean)]
            IsDnsEnabled_LTH,
            [FieldEnum(FieldType.Boolean)]
            IsDynamicDnsEnabled_LTH,
            [FieldEnum(FieldType.Boolean)]
            FwProfile_LTH,
            /// <summary>
            /// FileDriver_LTH is the column whose Nic property carries a MinDbVersion argument.
            /// </summary>
            [FieldEnum(FieldType.VarChar)]
            FileDriver_LTH,
            [FieldEnum(FieldType.Boolean)]
            ipV4DHCPOn_LTH,
        }

        #endregion Fields Enum
        // ------------------------------------------------------------------------
        #region Helpers

        public static new string ToString()
        {
            // Static with new: NicTbl.ToString() gives the table name. It hides rather than
            // overrides the inherited ToString, so calls through a base-typed reference still
            // reach the inherited method.
            return _tableName;
        }

        public Fields Columns { get; private set; }
        /// <summary>
        /// Every getter returns a fresh Field on each read, built from _tableName and its enum
        /// member. Each property here has the same name as the enum member it wraps.
        /// </summary>
        public static Field Id_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Id_LTH);
            }
        }

        public static Field IndexIp4_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IndexIp4_LTH);
            }
        }

        public static Field IndexIp6_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IndexIp6_LTH);
            }
        }

        public static Field Name_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Name_LTH);
            }
        }

        public static Field Description_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Description_LTH);
            }
        }

        public static Field Mac_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Mac_LTH);
            }
        }

        public static Field TypeI_LTH
        {
            get
            {
                return new Field(_tableName, Fields.TypeI_LTH);
            }
        }

        public static Field Type_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Type_LTH);
            }
        }

        public static Field StatusI
        {
            get
            {
                return new Field(_tableName, Fields.StatusI);
            }
        }

        public static Field Status_LTHD
        {
            get
            {
                return new Field(_tableName, Fields.Status_LTHD);
            }
        }

        public static Field SpeedI
        {
            get
            {
                return new Field(_tableName, Fields.SpeedI);
            }
        }

        public static Field Speed_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Speed_LTH);
            }
        }

        public static Field DnsSuffix_LTH
        {
            get
            {
                return new Field(_tableName, Fields.DnsSuffix_LTH);
            }
        }

        public static Field IsDnsEnabled_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IsDnsEnabled_LTH);
            }
        }

        public static Field IsDynamicDnsEnabled_LTH
        {
            get
            {
                return new Field(_tableName, Fields.IsDynamicDnsEnabled_LTH);
            }
        }

        public static Field FwProfile_LTH
        {
            get
            {
                return new Field(_tableName, Fields.FwProfile_LTH);
            }
        }

        public static Field FileDriver_LTH
        {
            get
            {
                return new Field(_tableName, Fields.FileDriver_LTH);
            }
        }

        public static Field ipV4DHCPOn_LTH
        {
            get
            {
                return new Field(_tableName, Fields.ipV4DHCPOn_LTH);
            }
        }

        #endregion Helpers
    }
}
