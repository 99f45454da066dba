/*
 * Collects definition revision entries and the product serial number from the registry, for the
 * silo whose id is stored as a product variable. Run reads the silo id and walks each SharedDefs
 * subkey except those whose name contains MICRODEFS, turning each value into a DefinitionDate; it
 * then stores the PSN value as a database variable. Any exception is logged as a warning, and
 * whatever was gathered is still written to the database. The status is Success when at least one
 * date was found and NoData otherwise.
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
    /// Collect the latest dates of definitions from the N360 registry settings
    /// </summary>
    public class GetN360DefinitionDates : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status was = SdCmdTbl.Status.Done;

            //get local database
            DbVar vars = new DbVar(Db);

            N360DefinitionDates dates = new N360DefinitionDates();
            string name; string valuename; string date;

            try
            {
                // An empty or missing id skips every registry read, and a warning naming the
                // product and the installed OS is logged instead.
                string sid = SdProdVar.Get<string>(Db, "N360.SiloID", "N360");

                if (!string.IsNullOrEmpty(sid))
                {
                    #region Definition Date

                    // Opened in the 64-bit registry view. If the key cannot be opened, the
                    // exception is caught below and the list stays empty.
                    using (RegKey vkey = RegKey.Open(@"HKLM\Software\Selsarex\" + sid + @"\SharedDefs", SystemView.Registry64))
                    {
                        foreach (RegKey subkey in vkey.Subkeys)
                        {
                            // The name is upper-cased before the test, so any casing of MICRODEFS
                            // in a subkey name excludes that subkey.
                            if (!subkey.Name.ToUpper().Contains("MICRODEFS"))
                            {
                                name = subkey.Name;
                                foreach (RegValue value in subkey.Values)
                                {
                                    valuename = value.Name;
                                    // The date is the text after the last backslash of the value
                                    // data, so "C:\defs\abc.001" yields "abc.001". With no
                                    // backslash, LastIndexOf returns -1 and the whole string is
                                    // kept.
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
                        // If the PSN value is missing, the serial-number variable is still set,
                        // with an empty string.
                        string psn = regprodinfo.GetStringValue("PSN", "");

                        vars.Set<string>("N360.SN", psn, this.Source);
                    }
                    #endregion
                }
                else
                {
                    string msg = "silo id not found for product " + ForProduct + " OS Full Name" + N360.InstalledOS.Name + " OS type " + N360.InstalledOS.OsType.ToString();
                    Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warn, msg));
                }
            }
            catch (Exception ex)
            {
                string m = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warn, m));

            }

            // This runs after the catch, so a failure partway through still reports Success if
            // some dates were added before it.
            if (dates.DefinitionDatesList.Count > 0)
                was = SdCmdTbl.Status.Success;
            else
                was = SdCmdTbl.Status.NoData;

            // The result is written even when the list is empty or an exception occurred.
            dates.Write(Db);

            return was;
        }
    }
}
