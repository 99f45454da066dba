using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System.Xml.XPath;

namespace Alvovio.Diag.Products
{
    /// 
    /// reads the policy location variable
    /// 
    public class GetPolicyLocation : DataFormatter
    {
        /// <summary>
        /// Only checks that EPClient.Policy.Location can be read; the value is discarded and
        /// nothing is written.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.Unknown;
            try
            {
                // do not need to call - the ElementValue takes care of this

                DbVar.Get<string>(Db, "EPClient.Policy.Location");
                status = SdCmdTbl.Status.Success;
            }
            catch (Exception)
            {
                status = SdCmdTbl.Status.Exception;
            }
            return status;
        }
    }
}
