/*
 * Row class for EPClientSecarsTestTbl: each instance records one test against an address and port,
 * with the response text and a result. Properties map to columns through FieldProperty. Result is
 * bound to both the integer and the text result columns.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class EPClientSecarsTest : Framework.TableRow<EPClientSecarsTest, EPClientSecarsTestTbl>
    {
        #region Properties

        [FieldProperty(typeof(EPClientSecarsTestTbl), EPClientSecarsTestTbl.Fields.RowId)]
        public Int64 RowId { get; set; }

        [FieldProperty(typeof(EPClientSecarsTestTbl), EPClientSecarsTestTbl.Fields.Address_LTH)]
        public String Address { get; set; }

        [FieldProperty(typeof(EPClientSecarsTestTbl), EPClientSecarsTestTbl.Fields.Port_LTH)]
        public Int32 Port { get; set; }

        [FieldProperty(typeof(EPClientSecarsTestTbl), EPClientSecarsTestTbl.Fields.Response_LTH)]
        public String Response { get; set; }

        /// <summary>
        /// One enum property stored in two columns, ResultI_LTH and Result_LTH. Alias names such as
        /// Success or Successful store the same value as Ok.
        /// </summary>
        [FieldProperty(typeof(EPClientSecarsTestTbl), EPClientSecarsTestTbl.Fields.ResultI_LTH, EPClientSecarsTestTbl.Fields.Result_LTH)]
        public EPClientSecarsTestTbl.ResultType Result { get; set; }

        #endregion

        #region Public Interface

        public EPClientSecarsTest()
        {
        }

        /// <summary>
        /// Copies the four values as given, without checking them; RowId stays 0.
        /// </summary>
        public EPClientSecarsTest(String address, Int32 port, String response, EPClientSecarsTestTbl.ResultType result)
        {
            Address = address;
            Port = port;
            Response = response;
            Result = result;
        }

        #endregion
    }
}
