using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// The key value pair for table that holds a row of data for the SdKeyValueTbl
    /// </summary>
    public class SdKeyValue : TableRow<SdKeyValue, SdKeyValueTbl>
    {
        #region Fields

        /// <summary>Product</summary>
        [FieldPropertyAttribute( typeof(SdKeyValueTbl), SdKeyValueTbl.Fields.Product )]
        public string Product { get; set; }

        /// <summary>Lookup name</summary>
        [FieldPropertyAttribute( typeof(SdKeyValueTbl), SdKeyValueTbl.Fields.LookupName )]
        public string LookupName { get; set; }

        /// <summary>Key</summary>
        [FieldPropertyAttribute( typeof(SdKeyValueTbl), SdKeyValueTbl.Fields.Key )]
        public string Key { get; set; }

        /// <summary>Value</summary>
        [FieldPropertyAttribute( typeof(SdKeyValueTbl), SdKeyValueTbl.Fields.Value )]
        public string Value { get; set; }

        /// <summary>Status</summary>
        [FieldPropertyAttribute( typeof(SdKeyValueTbl), SdKeyValueTbl.Fields.StatusI, SdKeyValueTbl.Fields.Status_LTH  )]
        public SdKeyValueTbl.Status Status { get; set; }
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public SdKeyValue ()
        {
        }

        /// <summary>
        /// Override constructor
        /// </summary>
        /// <param name="product">Product</param>
        /// <param name="lookup">lookup</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <param name="status">Status</param>
        public SdKeyValue (string product,  string lookup, string key, string value, SdKeyValueTbl.Status status = SdKeyValueTbl.Status.Information )
        {
            Product = product;
            LookupName = lookup;
            Key = key;
            Value = value;
            Status = status;
        }

        #endregion Constructors


        /// <summary>
        /// Get Rows from database in a list that match specified product and name search string
        /// </summary>
        /// <param name="db">Database to retrieve rows from</param>
        /// <param name="prod">Product to look up</param>
        /// <param name="lookup">Name to look up</param>
        /// <returns></returns>
        public static ICollection<SdKeyValue> LookupList(Db db, string prod, string lookup)
        {
            // Both product and lookup name must match exactly. Returns every matching row with any
            // key.
            SqlWhere matchRow = new SqlWhere();
            matchRow.And(SdKeyValueTbl.Product, SqlWhere.Operator.Equal, prod);
            matchRow.And(SdKeyValueTbl.LookupName, SqlWhere.Operator.Equal, lookup);
            return LookupList(db, matchRow);
        }

    }
}
