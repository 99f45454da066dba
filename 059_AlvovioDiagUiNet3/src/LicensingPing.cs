/*
 * Gathers one licensing status record per product short name and sends the records together as a
 * JSON list ping. AddProduct builds each record from the product's applicable licenses, a database
 * lookup, user-meter features and the expiry window. LogAction later increments per-action
 * counters on a stored record. Send copies all records into the ping and sends only when at least
 * one record exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Pings;
using Alvovio.Help.Reporting;

namespace Alvovio.Diag.Ui.Net3
{
    class LicensingPing : JsonListPingSingleton<LicensingPing, LicensingStatusList, LicensingStatus>
    {
        /// <summary>
        /// Keyed by short name. AddProduct returns early when the key is already present, so the
        /// first record built for a product is kept.
        /// </summary>
        Dictionary<string, LicensingStatus> _Products = new Dictionary<string, LicensingStatus>();

        public enum ActionType
        {
            Viewed,
            Printed,
            AddedReminder,
            ClickedFaq,
            ClickedBuy,
            ClickedLanding,
            ClickedContact
        }

        public bool IsEmpty
        {
            get { return _Products.Count == 0; }
        }

        public void LogAction(string product, ActionType action)
        {
            LicensingStatus info;
            if (_Products.TryGetValue(product, out info))
            {
                // The enum name picks an integer property on the record; for example, ClickedBuy
                // increments a property named ClickedBuy. Unknown products, missing properties and
                // any failure are ignored.
                string field = action.ToString();
                PropertyInfo prop = info.GetType().GetProperty(field);

                if (prop != null)
                {
                    try
                    {
                        int count = (int)(prop.GetValue(info, null) ?? 0);
                        prop.SetValue(info, count + 1, null);
                    }
                    catch { }
                }
            }
        }
        public void AddProduct(ILicensedProduct product, List<License> licenses)
        {
            if (_Products.ContainsKey(product.ShortName))
            {
                return;
            }
            // A product with no applicable licenses is not recorded.
            licenses = product.GetApplicableLicenses(licenses);
            if (licenses.Count == 0)
                return;

            LicensingStatus status = new LicensingStatus();
            status.ShortName = product.ShortName;
            status.Status = default(Alvovio.Diag.Database.ProductStatus);
            status.Version = product.InstalledVersion.ToString();
            
            // If the lookup fails, RId, RVersion and ProdType keep their defaults and the record
            // is still stored.
            try
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    SdProd sdp = SdProd.Lookup(db, product.ShortName);
                    status.RId = sdp.RId;
                    status.RVersion = sdp.RVersion;
                    status.ProdType = sdp.ProductType;
                }
            }
            catch { }

            status.Features = new List<LicensingStatusFeature>();

            var features = License.GroupByFeature(licenses);
            foreach (var feature in features)
            {
                var summary = LicenseMeterSummary.Parse(product, feature.Value);
                // Only the first meter whose type starts with "User" counts, so each feature adds
                // at most one entry.
                foreach (MeterCount mc in summary.MeterCounts)
                    if (mc.MeterType.StartsWith("User"))
                    {
                        status.Features.Add(new LicensingStatusFeature()
                        {
                            FeatureName = feature.Key,
                            QtyMagnitude = CalcQuantityMagnitude(mc.ActiveCount),
                            QtyType = Alvovio.Diag.Database.LicenseQtyType.Users
                        });
                        break;
                    }
            }                 

            status.IsActive = licenses.TrueForAny((License lic) => { return lic.IsActive; });
            status.LicenseType = product.GetOverallLicenseType(licenses);

            LicenseExpirationSummary expSummary = LicenseExpirationSummary.Parse(product, licenses);
            var today = DateTime.Today;
            // Days to the next expiry are rounded up to a multiple of 30, and a past date gives
            // null. For example, 45 gives 60, 0 gives 0, and 100 gives 120, which the check below
            // turns into 365.
            status.NextExpWithin = (expSummary.NextExpirationDate - today).Days >= 0 ?
                (((expSummary.NextExpirationDate - today).Days + 29) / 30) * 30 :
                (int?)null;
            if (status.NextExpWithin > 90)
                status.NextExpWithin = 365;

            _Products[product.ShortName] = status;
        }

        /// <summary>
        /// Buckets a count by keeping its number of digits and reducing the leading digit to 1, 2
        /// or 5. For example, "37" gives "20", "742" gives "500" and "0" gives "0". Non-numeric
        /// text that does not start with "Unlimited" is returned unchanged.
        /// </summary>
        string CalcQuantityMagnitude(string count)
        {
            if (count.StartsWith("Unlimited"))
            {
                return "Unlimited";
            }
            ulong quantity;
            if (ulong.TryParse(count, out quantity))
            {
                string clean = quantity.ToString();
                int len = clean.Length;
                ulong result = (ulong)(clean[0] - '0');
                if (result >= 5)
                {
                    result = 5;
                }
                else if (result >= 2)
                {
                    result = 2;
                }
                for (int i = 1; i < len; i++)
                {
                    result *= 10;
                }

                return result.ToString();
            }
            else
            {
                return count;
            }
        }
        /// <summary>
        /// Hides the base Send with new, so a call made through a base-typed reference skips adding
        /// the records.
        /// </summary>
        public new void Send()
        {
            foreach (LicensingStatus info in _Products.Values)
            {
                Add(info);
            }
            if (!IsEmpty)
            {
                base.Send();
            }
        }
    }
}
