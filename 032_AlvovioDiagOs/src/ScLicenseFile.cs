using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.Globalization;
using System.Net.NetworkInformation;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// A text file that is also parsed as XML, with each license key in it written to the database
    /// as a License record.
    /// </summary>
    public class ScLicenseFile : ScTextFile
    {
        public string PingName { get; set; }

        public ScLicenseFile() : base()
        {
        }

        /// <summary>
        /// Every error is logged and swallowed, so a bad license file never stops the collection.
        /// </summary>
        public void ParseLicenses(Framework.Db db, string product, long id)
        {
            try
            {
                IFileInfo fileinfo = FileInfo.Lookup(db, id);
                string file = TextFileCollector.GetFile(db, id, FormatType.Unicode);

                string filename = fileinfo.Name;

                // process the file
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(file);
                XmlNodeList licenseList = doc.GetElementsByTagName("license");
                foreach (XmlNode xn in licenseList)
                {
                    // The license element itself supplies the defaults. Its fields are filled in
                    // from later child elements, so key values copied at parse time only see
                    // defaults from the element's own name, version, dates and count tags.
                    License defaultLic = ParseKeyNode(xn, null);
                    defaultLic.Product = product;
                    List<License> lics = new List<License>();
                    // parse all the parameters
                    foreach (XmlNode child in xn.ChildNodes)
                    {
                        switch (child.Name)
                        {
                            case "key":
                                {
                                    try
                                    {
                                        // A key that fails to parse is dropped on its own. The
                                        // other keys under the same license are still kept.
                                        License l = ParseKeyNode(child, defaultLic);
                                        lics.Add(l);
                                    }
                                    catch
                                    {
                                        // ignore everything
                                    }
                                    break;
                                }
                            case "fulfillment_id":
                                {
                                    defaultLic.FulfillmentID = child.InnerText;
                                    break;
                                }
                            case "serial_id":
                                {
                                    defaultLic.SerialID = child.InnerText;
                                    break;
                                }
                            case "serial_number":
                                {
                                    defaultLic.SerialNumber = child.InnerText;
                                    break;
                                }
                            case "product_name":
                                {
                                    defaultLic.LicenseName = child.InnerText;
                                    break;
                                }
                            case "sign_date":
                                {
                                    defaultLic.SignDate = ParseISODate(child.InnerText);
                                    break;
                                }
                            case "trial":
                                {
                                    // Any text beginning with "1" counts as trial, so "10" is true
                                    // and "0" is false.
                                    defaultLic.IsTrial = child.InnerText.StartsWith("1") ? true : false;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                    // process the licenses
                    if (!defaultLic.IsCollected(db))
                    {
                        // Keys are only written when the license is not already in the database,
                        // which avoids duplicate rows for the same license.
                        foreach (License lic in lics)
                        {
                            FinalizeLicense(lic, defaultLic, product);
                            // add license to the DB
                            lic.WriteAndUpdateSummary(db);
                        }
                        // There are probably LOTS of unlimited licenses, commit now before there's a crash
                        Sql.TransactionEnd((CommonDb)db);
                        // Starting a new transaction right away keeps the caller inside an open
                        // transaction, as it was before.
                        Sql.TransactionBegin((CommonDb)db);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Error, "Error parsing license File: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the license-level fields onto a key after all children are read. This is needed
        /// because ParseKeyNode ran before these fields were set.
        /// </summary>
        private static void FinalizeLicense(License license, License licDefault, string product)
        {
            license.Product = product;
            license.FulfillmentID = licDefault.FulfillmentID;
            license.SerialID = licDefault.SerialID;
            license.SerialNumber = licDefault.SerialNumber;
            license.LicenseName = licDefault.LicenseName;
            license.SignDate = licDefault.SignDate;
            license.SetStatusInfo();
        }


        /// <summary>
        /// When defaultLic is given, a key value that is missing, zero or invalid falls back to the
        /// default value.
        /// </summary>
        private License ParseKeyNode(XmlNode key, License defaultLic)
        {
            License lic = new License();
            lic.Name = GetInnerText(key, "name");
            lic.Version = GetInnerText(key, "version");
            if (defaultLic != null && string.IsNullOrEmpty(lic.Version) && !string.IsNullOrEmpty(defaultLic.Version))
            {
                lic.Version = defaultLic.Version;
            }
            lic.StartDate = GetDateValue(key, "start_date");
            if (defaultLic != null && lic.StartDate == DateTime.MinValue && defaultLic.StartDate != DateTime.MinValue)
            {
                lic.StartDate = defaultLic.StartDate;
            }
            lic.EndDate = GetDateValue(key, "end_date");
            if (defaultLic != null && lic.EndDate == DateTime.MinValue && defaultLic.EndDate != DateTime.MinValue)
            {
                lic.EndDate = defaultLic.EndDate;
            }
            lic.Count = GetIntValue(key, "count");
            if (defaultLic != null && lic.Count == 0 && defaultLic.Count > 0)
            {
                lic.Count = defaultLic.Count;
            }
            // A missing or non-numeric trial tag counts as false. It is then ORed with the
            // default, so either one can mark the key as trial.
            lic.IsTrial = (GetIntValue(key, "trial") ?? 0) != 0;
            if (defaultLic != null && lic.IsTrial == false)
            {
                lic.IsTrial |= defaultLic.IsTrial;
            }
            string policy;
            // The period is the second comma-separated field. For example, "x,30" gives 30. A
            // single field or a non-number gives -1, and -1 means unset.
            policy = GetInnerText(key, "warn_policy");
            if (!string.IsNullOrEmpty(policy))
            {
                string[] tmp = policy.Split(',');
                if (tmp != null && tmp.Length > 1)
                {
                    try
                    {
                        lic.WarnPeriod = int.Parse(tmp[1]);
                    }
                    catch
                    {
                        lic.WarnPeriod = -1;
                    }
                }
                else
                {
                    lic.WarnPeriod = -1;
                }
            }
            // A policy tag that is absent leaves WarnPeriod at its initial value, so the default
            // is only applied when that value is negative.
            if (defaultLic != null && lic.WarnPeriod < 0 && defaultLic.WarnPeriod >= 0)
            {
                lic.WarnPeriod = defaultLic.WarnPeriod;
            }
            policy = GetInnerText(key, "grace_policy");
            if (!string.IsNullOrEmpty(policy))
            {
                string[] tmp = policy.Split(',');
                if (tmp != null && tmp.Length > 1)
                {
                    try
                    {
                        lic.GracePeriod = int.Parse(tmp[1]);
                    }
                    catch
                    {
                        lic.GracePeriod = -1;
                    }
                }
                else
                {
                    lic.GracePeriod = -1;
                }
            }
            if (defaultLic != null && lic.GracePeriod < 0 && defaultLic.GracePeriod >= 0)
            {
                lic.GracePeriod = defaultLic.GracePeriod;
            }
            return lic;
        }

        /// <summary>
        /// A missing tag makes the indexer return null. The exception that follows is caught,
        /// logged, and turned into "".
        /// </summary>
        private string GetInnerText(XmlNode node, string tagname)
        {
            try
            {
                string value = node[tagname].InnerText;
                return value;
            }
            catch (Exception)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Error, "Value not found for node " + tagname);
                return "";
            }
        }

        private DateTime GetDateValue(XmlNode node, string tagname)
        {
            try
            {
                string value = node[tagname].InnerText;
                DateTime result = ParseISODate(value);
                return result;
            }
            catch (Exception)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Error, "Value not found for node " + tagname);
                return DateTime.MinValue;
            }
        }

        private int? GetIntValue(XmlNode node, string tagname)
        {
            try
            {
                string value = node[tagname].InnerText;
                int result = int.Parse(value);
                return result;
            }
            catch (Exception)
            {
                DebugLog.Current.Write(DebugLog.EntryType.Error, "Value not found for node " + tagname);
                return null;
            }
        }

        /// <summary>
        /// Only the exact form yyyy-MM-dd is accepted. For example, "2020-1-5" gives
        /// DateTime.MinValue, which the rest of the code treats as absent.
        /// </summary>
        private static DateTime ParseISODate(string str)
        {
            DateTime dt;
            bool ok = DateTime.TryParseExact(str,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out dt);
            if (ok)
                return dt;
            else
                return DateTime.MinValue;
        }


        protected override bool CollectFile(ScriptCmd scriptCmd, IFileInfoCollector collector,
            long uid)
        {
            // Licenses are parsed only after the base class has stored the file contents that
            // TextFileCollector.GetFile reads back.
            if (base.CollectFile(scriptCmd, collector, uid))
            {
                try
                {
                    // Parsing errors are swallowed so this file still counts as collected.
                    ParseLicenses(scriptCmd.Db, ((CmdNode)(scriptCmd)).ForProduct, uid);
                }
                catch { }
                return true;
            }
            return false;
        }

    }
}
