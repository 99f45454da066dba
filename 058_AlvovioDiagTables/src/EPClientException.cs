/*
 * Maps one exception entry from EPClientExceptionTbl onto string properties plus a Source enum,
 * and offers three static queries that test whether an entry exists for a value and exception
 * type. Each query matches ExpandedValue against the given value with Like, and ExceptionType
 * against "GlobalException" followed by the type. The two contained variants add a condition on
 * ExcludeSubdirectories. A query answers true when Lookup completes and false when it throws.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class EPClientException : TableRow<EPClientException, EPClientExceptionTbl>
    {
        #region Properties
        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.ExceptionType_LTH)]
        public string ExceptionType                 { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.ExcludeSubdirectories_LTH)]
        public string ExcludeSubdirectories         { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.ExtensionList_LTH)]
        public string ExtensionList                 { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.FirstAction_LTH)]
        public string FirstAction                   { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.Name_LTH)]
        public string Name                          { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.Owner_LTH)]
        public string Owner                         { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.ProtectionTechnology_LTH)]
        public string ProtectionTechnology          { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.ScanCategories_LTH)]
        public string ScanCategories                { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.SecondAction_LTH)]
        public string SecondAction                  { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.Value_LTH)]
        public string Value                         { get; set; }

        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.ExpandedValue_LTH)]
        public string ExpandedValue                 { get; set; }

        /// <summary>
        /// Source is bound to two columns, SourceI_LTH and then Source_LTH, both defined in
        /// EPClientExceptionTbl.
        /// </summary>
        [FieldProperty(typeof(EPClientExceptionTbl), EPClientExceptionTbl.Fields.SourceI_LTH,EPClientExceptionTbl.Fields.Source_LTH)]
        public EPClientExceptionTbl.Source Source   { get; set; }

        #endregion

        /// <summary>
        /// Gives every string column an empty value rather than null and defaults Source to Admin,
        /// so a new entry written without further setup carries those values.
        /// </summary>
        public EPClientException()
        {
            ExceptionType           = string.Empty;
            ExcludeSubdirectories   = string.Empty;
            ExtensionList           = string.Empty;
            FirstAction             = string.Empty;
            Name                    = string.Empty;
            Owner                   = string.Empty;
            ProtectionTechnology    = string.Empty;
            ScanCategories          = string.Empty;
            SecondAction            = string.Empty;
            Value                   = string.Empty;
            ExpandedValue           = string.Empty;
            Source                  = EPClientExceptionTbl.Source.Admin;
        }

        /// <summary>
        /// Returns true whenever Lookup returns without throwing, whatever it returns. The bare
        /// catch traps every exception, including database errors, and returns false for all of
        /// them. For example, a toCheckType of "X" makes the type pattern "GlobalExceptionX", and
        /// toCheckValue is used as the Like pattern exactly as given.
        /// </summary>
        public static bool IsDirectMatch(Db db, string toCheckValue, string toCheckType)
        {
            SqlWhere where = new SqlWhere();
            where.And(EPClientExceptionTbl.ExpandedValue_LTH, SqlWhere.Operator.Like, toCheckValue);
            where.And(EPClientExceptionTbl.ExceptionType_LTH, SqlWhere.Operator.Like, "GlobalException" + toCheckType);

            try
            {
                EPClientException.Lookup(db, where);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same test as IsDirectMatch with the further condition that ExcludeSubdirectories equals
        /// the string "1", so only entries with that value set can answer true.
        /// </summary>
        public static bool IsContainedMatch(Db db, string toCheckValue, string toCheckType)
        {
            SqlWhere where = new SqlWhere();
            where.And(EPClientExceptionTbl.ExpandedValue_LTH, SqlWhere.Operator.Like, toCheckValue);
            where.And(EPClientExceptionTbl.ExceptionType_LTH, SqlWhere.Operator.Like, "GlobalException" + toCheckType);
            where.And(EPClientExceptionTbl.ExcludeSubdirectories_LTH, SqlWhere.Operator.Equal, "1");

            try
            {
                EPClientException.Lookup(db, where);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mirror of IsContainedMatch: the ExcludeSubdirectories condition uses NotEqual against
        /// "1", so it looks for entries with the same value and type whose ExcludeSubdirectories is
        /// not "1".
        /// </summary>
        public static bool IsContainedMisMatch(Db db, string toCheckValue, string toCheckType)
        {
            SqlWhere where = new SqlWhere();
            where.And(EPClientExceptionTbl.ExpandedValue_LTH, SqlWhere.Operator.Like, toCheckValue);
            where.And(EPClientExceptionTbl.ExceptionType_LTH, SqlWhere.Operator.Like, "GlobalException" + toCheckType);
            where.And(EPClientExceptionTbl.ExcludeSubdirectories_LTH, SqlWhere.Operator.NotEqual, "1");

            try
            {
                EPClientException.Lookup(db, where);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
