using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// The trust relationships of the current domain (ScDomainTrustInfo): the trusted domain and
    /// the direction and type of the trust, as language keys.
    /// </summary>
    public class DomainTrustTbl : Table
    {
        private const string _tableName = "DomainTrustTbl";

        public static new string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.String)] TrustDomain_LTH = 0,
            [FieldEnum(FieldType.String)] TrustDirection_LTHD,
            [FieldEnum(FieldType.String)] TrustType_LTHD,
        }

        public static Field TrustDomain_LTH { get { return new Field(_tableName, Fields.TrustDomain_LTH); } }

        public static Field TrustDirection_LTHD { get { return new Field(_tableName, Fields.TrustDirection_LTHD); } }

        public static Field TrustType_LTHD { get { return new Field(_tableName, Fields.TrustType_LTHD); } }
    }
}
