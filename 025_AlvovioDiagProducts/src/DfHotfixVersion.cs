/*
 * Reports the most recent cumulative hotfix for the installed EV version by reading the 32-bit
 * registry view and storing four EV product variables: applied flag, hotfix version, install date
 * and time, and hotfix file info. Under the version's Hotfixes key, it walks the CHF-numbered
 * subkeys and keeps the one with the highest number that has a Version value. When the key is
 * missing or no subkey qualifies, it writes "No" and "-" placeholders instead. It returns
 * STATUS_EXECUTED on every path, including failures.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Products;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public class DfHotfixVersion : Alvovio.Diag.Framework.DataFormatter
    {
        /// <summary>
        /// Runs this formatter.
        ///
        /// Get the content of HKLM\software\wow6432node\kvs\Enterprise Vault\Install\Hotfixes\10.0.4\CHF#
        /// Find out the latest CHF from these values:
        /// Version
        /// Description
        /// BuildVersion
        /// Installed Time
        /// Installed Date
        /// Hotfix File Info
        /// 
        /// Working on XX10180 enhancement
        /// </summary>
        /// <returns>STATUS_EXECUTED</returns>
        /// <seealso cref="Alvovio.Diag.Framework.Formatter.Run()"/>
        public override SdCmdTbl.Status Run()
        {
            // Any exception is swallowed by the outer catch and STATUS_EXECUTED is still returned,
            // so some of the four variables may already have been written and others not.
            try
            {
                string evVersion = SdProd.GetVersion(this.Db, "EV");
                // The Hotfixes subkey is chosen by the EV version after it passes through
                // SdVersion.TrimVersion with 2, so the version string must match the registry key
                // name exactly.
                string root = String.Format("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432NODE\\KVS\\Enterprise Vault\\Install\\Hotfixes\\{0}", SdVersion.TrimVersion(evVersion, 2));
                // The lookup uses the 32-bit registry view, and so does the subkey enumeration
                // below.
                StRegKey key = StRegKey.LookupByPath(this.Db, root, SystemView.Registry32);
                if (key == null || !key.Exists)
                {
                    // The same four variables are written on every path, so a reader always finds
                    // all of them, with "-" standing in when there is nothing to report.
                    new SdProdVar("EV", "EV.CHFApplied", SdProdVarTbl.ValueType.STRING, "No").Write(this.Db);
                    new SdProdVar("EV", "EV.CHFVersion", SdProdVarTbl.ValueType.STRING, "-").Write(this.Db);
                    new SdProdVar("EV", "EV.CHFInstallDate", SdProdVarTbl.ValueType.STRING, "-").Write(this.Db);
                    new SdProdVar("EV", "EV.CHFFileInfo", SdProdVarTbl.ValueType.STRING, "-").Write(this.Db);

                    return SdCmdTbl.Status.STATUS_EXECUTED;
                }

                int subkey = 0;
                string latestCHFVersion = string.Empty;
                string latestCHFFileInfo = string.Empty;
                string latestInstallTime = string.Empty;

                foreach (StRegKey CHFKey in key.GetSubkeys(SystemView.Registry32))
                {
                    // A subkey is skipped here only if it both does not exist and lacks the CHF
                    // prefix; any other name goes on to the parse below, where a non-numeric
                    // suffix throws and is ignored.
                    if (!CHFKey.Exists && !CHFKey.Name.StartsWith("CHF"))
                        continue;
                    int num = 0;
                    try
                    {
                        // The number comes from the text after the first three characters, so
                        // "CHF12" gives 12. A name shorter than three characters, or one with a
                        // non-numeric suffix, throws and the empty catch drops that subkey.
                        num = int.Parse(CHFKey.Name.Substring(3));    //  CHF1, CHF2 ...
                        // Only a strictly higher number replaces the current pick, so subkeys
                        // CHF1, CHF3 and CHF2 end with CHF3 whatever order they are enumerated in,
                        // and a number of 0 or less is never picked.
                        if (num > subkey)
                        {
                            StRegValue value = CHFKey.GetValue("Version");
                            // A subkey with no Version value is passed over and cannot become the
                            // latest, even if its number is higher.
                            if (value == null || !value.Exists)
                                continue;
                            subkey = num;
                            latestCHFVersion = value.Value;

                            latestInstallTime = CHFKey.GetValue("Installed Date").Value + " " + CHFKey.GetValue("Installed Time").Value;
                            latestCHFFileInfo = CHFKey.GetValue("Hotfix File Info").Value;
                        }
                    }
                    catch { }
                }

                // A non-zero subkey means at least one CHF subkey numbered above zero had a
                // Version value.
                if (subkey != 0)
                {
                    new SdProdVar("EV", "EV.CHFApplied", SdProdVarTbl.ValueType.STRING, "Yes").Write(this.Db);
                    new SdProdVar("EV", "EV.CHFVersion", SdProdVarTbl.ValueType.STRING, latestCHFVersion).Write(this.Db);
                    new SdProdVar("EV", "EV.CHFInstallDate", SdProdVarTbl.ValueType.STRING, latestInstallTime).Write(this.Db);
                    new SdProdVar("EV", "EV.CHFFileInfo", SdProdVarTbl.ValueType.STRING, latestCHFFileInfo).Write(this.Db);
                }
                else
                {
                    new SdProdVar("EV", "EV.CHFApplied", SdProdVarTbl.ValueType.STRING, "No").Write(this.Db);
                    new SdProdVar("EV", "EV.CHFVersion", SdProdVarTbl.ValueType.STRING, "-").Write(this.Db);
                    new SdProdVar("EV", "EV.CHFInstallDate", SdProdVarTbl.ValueType.STRING, "-").Write(this.Db);
                    new SdProdVar("EV", "EV.CHFFileInfo", SdProdVarTbl.ValueType.STRING, "-").Write(this.Db);
                }
            }
            catch
            {
            }
            // Every path, including a failed registry read, reports the formatter as executed.
            return SdCmdTbl.Status.STATUS_EXECUTED;
        }
    }
}
