/*
 * Splits the product's DSNConfiguration variable on semicolons and stores any server and initial
 * catalog values it finds as product variables for ForProduct. An exception is logged as a fatal
 * error, and the result is then Failed.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Products
{
    public class DfSqlServerName : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            try
            {
                string DSNConfiguration = SdProdVar.Get<string>(Db, "DSNConfiguration", ShortName);
                if (!String.IsNullOrEmpty(DSNConfiguration))
                {
                    // RemoveEmptyEntries drops the blanks left by a trailing or doubled ';'.
                    string[] DSNSettings = DSNConfiguration.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string DSNSetting in DSNSettings )
                    {
                        // The match is case-sensitive, so only an entry beginning with lowercase
                        // "server=" is picked up.
                        if (DSNSetting.StartsWith("server="))
                        {
                            // Example: "server='SQL01'" splits into "server" and "'SQL01'", and
                            // trimming the single quotes stores SQL01. An entry with nothing after
                            // the '=' still yields an empty second piece, but text past a second
                            // '=' is lost.
                            string[] serverName = DSNSetting.Split(new char[] { '=' });
                            string temp = serverName[1].Trim(new char[] { '\'' });
                            new SdProdVar(ForProduct, EVCommonVar.SQLServer(ForProduct), SdProdVarTbl.ValueType.Generic, temp).Write(Db);

                        }
                        else if (DSNSetting.StartsWith("Initial Catalog"))
                        {
                            // The prefix omits '=', so "Initial Catalog=EVDir" splits into
                            // "Initial Catalog" and "EVDir". An entry with no '=' throws on index
                            // 1 and ends in the catch below.
                            string[] initialCatalog = DSNSetting.Split(new char[] { '=' });
                            string temp = initialCatalog[1].Trim(new char[] { '\'' });
                            new SdProdVar(ForProduct, EVCommonVar.DBInstance(ForProduct), SdProdVarTbl.ValueType.Generic, temp).Write(Db);

                        }
                    }
                }

                return SdCmdTbl.Status.Successful;
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.FatalError, e.Message).Write(Db);
                return SdCmdTbl.Status.Failed;
            }
        }
    }
}
