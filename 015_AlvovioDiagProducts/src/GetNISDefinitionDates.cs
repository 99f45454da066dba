/*
 * Reads the silo id that product detection stored, lists the definition entries under that silo's
 * SharedDefs registry key, and records the product serial number. Each value under a subkey whose
 * name does not contain MICRODEFS becomes a DefinitionDate holding the subkey name, the value name
 * and the last path segment of the data. Exceptions are logged as warnings and do not stop the
 * write. The collected list is saved to the database, and the returned status shows whether any
 * entries were found.
 */
using System;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Collect the latest dates of definitions from the NIS registry settings
    /// </summary>
    public class GetNISDefinitionDates : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status was = SdCmdTbl.Status.Done;

            //get local database
            DbVar vars = new DbVar(Db);

            NISDefinitionDates dates = new NISDefinitionDates();
            string name; string valuename; string date;

            try
            {
                // This key and product pair matches the product variable that NIS.SetStatus writes
                // during CollectProduct. If that has not yet run, the id is empty and only a
                // warning is logged.
                string sid = SdProdVar.Get<string>(Db, "NIS.SiloID", "NIS");

                if (!string.IsNullOrEmpty(sid))
                {
                    #region Definition Date

                    // Uses the 64-bit registry view. A missing key throws, which the catch below
                    // turns into a logged warning.
                    using (RegKey vkey = RegKey.Open(@"HKLM\Software\Selsarex\" + sid + @"\SharedDefs", SystemView.Registry64))
                    {
                        foreach (RegKey subkey in vkey.Subkeys)
                        {
                            // The case-insensitive test skips any subkey with MICRODEFS in its
                            // name.
                            if (!subkey.Name.ToUpper().Contains("MICRODEFS"))
                            {
                                name = subkey.Name;
                                foreach (RegValue value in subkey.Values)
                                {
                                    valuename = value.Name;
                                    // The value data is cut after its last backslash, so
                                    // "D:\x\rev.002" gives "rev.002". Data without a backslash is
                                    // kept whole, because LastIndexOf returns -1.
                                    int dindex = value.StringValue.LastIndexOf('\\');
                                    date = value.StringValue.Substring(dindex + 1);

                                    dates.DefinitionDatesList.Add(new DefinitionDate(name, valuename, date));
                                }
                            }
                        }
                    }
                    #endregion

                    #region PSN

                    using (RegKey regprodinfo = RegKey.Open("HKLM\\Software\\Selsarex\\" + sid + "\\ProductInfo", SystemView.Registry64))
                    {
                        // Falls back to an empty string when PSN is absent, and that empty string
                        // is still stored as NIS.SN.
                        string psn = regprodinfo.GetStringValue("PSN", "");

                        vars.Set<string>("NIS.SN", psn, this.Source);
                    }
                    #endregion
                }
                else
                {
                    string msg = "silo id not found for product " + ForProduct + " OS Full Name" + NIS.InstalledOS.Name + " OS type " + NIS.InstalledOS.OsType.ToString();
                    Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warn, msg));
                }
            }
            catch (Exception ex)
            {
                string m = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warn, m));

            }

            // Decided after the catch: entries added before a failure still count toward Success.
            if (dates.DefinitionDatesList.Count > 0)
                was = SdCmdTbl.Status.Success;
            else
                was = SdCmdTbl.Status.NoData;

            // Written whether the list is empty or not.
            dates.Write(Db);

            return was;
        }
    }
}
