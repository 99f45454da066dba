/*
 * Row class for SmrMesgTbl that records a status code, message, parameter and integer result, with
 * an optional source. Date is set to local time at construction and carries no FieldProperty,
 * unlike the other properties. The four-argument constructor passes string.Empty as the source to
 * the five-argument one, which chains to the default constructor, so Date is set on every path.
 */
using System;
using System.Data.SqlClient;
using System.Data.SQLite;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SmrMessage : TableRow<SmrMessage, SmrMesgTbl>
    {
        public DateTime Date { get; set; }

        [FieldProperty(typeof(SmrMesgTbl), SmrMesgTbl.Fields.Source)]
        public string Source { get; set; }

        /// <summary>
        /// Typed as Enum, so a value of any enum type can be assigned. It maps to both an integer
        /// column and a text column.
        /// </summary>
        [FieldProperty(typeof(SmrMesgTbl), SmrMesgTbl.Fields.SmrStatusCodeI, SmrMesgTbl.Fields.SmrStatusCode_LTH)]
        public Enum SmrStatusCode { get; set; }

        [FieldProperty(typeof(SmrMesgTbl), SmrMesgTbl.Fields.Message_LTH)]
        public string Message { get; set; }

        [FieldProperty(typeof(SmrMesgTbl), SmrMesgTbl.Fields.Param_LTH)]
        public string Param { get; set; }

        [FieldProperty(typeof(SmrMesgTbl), SmrMesgTbl.Fields.Result_LTH)]
        public int Result { get; set; }

        public SmrMessage()
        {
            Date = DateTime.Now;
        }

        public SmrMessage(Enum smrStatusCode, string message, string param, int result)
            : this(string.Empty, smrStatusCode, message, param, result)
        {
        }

        public SmrMessage(string source, Enum smrStatusCode, string message, string param, int result)
            : this()
        {
            Source = source;
            SmrStatusCode = smrStatusCode;
            Message = message;
            Param = param;
            Result = result;
        }
    }
}
