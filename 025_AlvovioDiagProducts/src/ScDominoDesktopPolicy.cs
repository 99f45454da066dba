/*
 * Stores Domino desktop policies as key/value entries and registers a view to show them, but only
 * when the stored archive type includes Lotus archiving. Run checks that flag. UpdateKeyValuePairs
 * then reads every policy row of type 13 and writes its name, description and last-modified value
 * under a per-policy key. For each row it calls GetAdvanceSettings with the same running index.
 * GetAdvanceSettings joins that policy's extended settings with their setting types and turns each
 * into a display value. Each value goes under a key whose suffix is that index, so entries from
 * one policy stay grouped. The view is written only after all pairs have been stored.
 */
using System;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Views;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class ScDominoDesktopPolicy : Collector
    {
        public override string ProgressOperation
        {
            get { return "ScDominoDesktopPolicy_LT"; }
        }
        public override SdCmdTbl.Status Run()
        {
            try
            {
                EVArchiveType archType = (EVArchiveType)SdProdVar.Get<int>(Db, "EVArchiveType");
                // A bit test on the flags value. Any archive type without the LotusArch bit ends
                // the collector with Ok rather than Error.
                if ((archType & EVArchiveType.LotusArch) != EVArchiveType.LotusArch)
                {
                    return SdCmdTbl.Status.Ok;
                }

                // False means no matching policy rows, which is reported as Error. Query failures
                // throw because of DbException.Throw.Yes and land in the catch below.
                if (UpdateKeyValuePairs())
                {
                    new ScUserControlView(Source, @"DataByApplication_LT\Alvovio_LT\EV_LT\DomArchiving_LT\DomDesktopPolicy_LT",
                        "EVUi3.dll", "Alvovio.Diag.Products.DominoDesktopPolicyView").Write(Db);
                    return SdCmdTbl.Status.Ok;
                }
                return SdCmdTbl.Status.Error;

            }
            catch (Exception ex)
            {
                (new CmdLogEntry(Source, SdCmdLogTbl.EntryType.ExpectedOther, ex.Message)).Write(Db);
            }
            // Reached only after an exception has been logged.
            return SdCmdTbl.Status.Corrupt;
        }

        private bool UpdateKeyValuePairs()
        {

            // The query selects every column, so the positional indexes used below (0, 3, 4, 6)
            // depend on the column order of dbo_PolicyEntry.
            DataTable policy = Sql.ExecuteRows(Db, "Select * from dbo_PolicyEntry where potype = '13' ", DbException.Throw.Yes);
            if (policy == null || (policy.Rows.Count <= 0))
            {
                return false;
            }

            // The position of the policy in the result set numbers its keys. The first policy
            // writes DominoDeskPolicyGen0, and its settings use suffix 0.
            int i = 0;
            foreach (DataRow dr in policy.Rows)
            {
                string key = "DominoDeskPolicyGen" + i;
                // set the properties
                new SdKeyValue(GlobalNames.EV, key, "Name_LT", dr[3].ToString(), SdKeyValueTbl.Status.None).Write(Db);
                new SdKeyValue(GlobalNames.EV, key, "Description_LT", dr[4].ToString(), SdKeyValueTbl.Status.None).Write(Db);
                new SdKeyValue(GlobalNames.EV, key, "LastModified_LT", dr[6].ToString(), SdKeyValueTbl.Status.None).Write(Db);

                // Column 0 is used as the RootId that links the policy to its extended settings.
                string policyID = dr[0].ToString();
                GetAdvanceSettings(i, policyID);

                ++i;
            }


        return true;
        }

        private void GetAdvanceSettings(int index, string PolicyID)
        {
            // Result columns by position: 0 display name, 1 data type, 2 setting type ID, 3
            // numeric value, 4 text value. Single quotes in the ID are doubled before it goes into
            // the string literal, and a null ID becomes an empty string.
            string query = "SELECT dbo_SettingType.settingDisplayName, dbo_SettingType.settingDataType, dbo_ExtendedSetting.settingTypeId, dbo_ExtendedSetting.settingValueNumeric, dbo_ExtendedSetting.settingValueText " +
                "FROM dbo_ExtendedSetting, dbo_SettingType  WHERE dbo_ExtendedSetting.settingTypeId = dbo_SettingType.settingTypeId AND  dbo_ExtendedSetting.RootId = '" + (PolicyID ?? "").Replace("'", "''") + "' ";

             DataTable advanceSettings = Sql.ExecuteRows(Db, query, DbException.Throw.Yes);
             if (advanceSettings != null)
             {               
                 foreach (DataRow dr in advanceSettings.Rows)
                 {
                     string name = dr[0].ToString();
                     string value = dr[4].ToString();
                     // Stays None unless an on/off setting or a failure in the try block below
                     // sets it.
                     SdKeyValueTbl.Status status = SdKeyValueTbl.Status.None;
                     string key = "";
                     // Data type 0 is handled as a numeric setting; any other data type uses the
                     // text value.
                     if ((int)dr[1] == 0)
                     {
                         int val = 0;
                         try
                         {
                             // A null numeric column (its ToString is empty) or non-integer text
                             // throws here. The catch then records Not Set with Off status and
                             // leaves key empty, and the entry is written with that empty key.
                             val = int.Parse(dr[3].ToString());

                             switch ((int)dr[2])
                             {
                                 case 400:
                                 case 401:
                                 case 402:
                                 case 403:

                                     // Zero maps to Off with Off status. Any other value,
                                     // including negatives, maps to On with Ok status.
                                     if (val == 0)
                                     {
                                         status = SdKeyValueTbl.Status.Off;
                                         value = "Off";
                                     }
                                     else
                                     {
                                         status = SdKeyValueTbl.Status.Ok;
                                         value = "On";
                                     }
                                     key = "DomDeskPolicyOptions" + index;
                                     break;

                                 case 404:
                                     // A three-way mapping: 0 and 1 each have their own text, and
                                     // every other value falls to the last branch, so 2 and 7 both
                                     // give "Ask Use".
                                     if (val == 0)
                                     {
                                         value = "Shortcut Only";
                                     }
                                     else if (val == 1)
                                     {
                                         value = "Both Deleted";
                                     }
                                     else
                                     {
                                         value = "Ask Use";
                                     }

                                     key = "DomDeskPolicyOptions" + index;
                                     break;

                                 case 456:
                                     // Uses the raw column text rather than the parsed integer, so
                                     // a stored 30 is written as "30 mins".
                                     value = dr[3].ToString() + " mins";
                                     key = "DomDeskPolicyAdv" + index;
                                     break;

                                 case 460:
                                     value = dr[3].ToString() + " days";
                                     key = "DomDeskPolicyAdv" + index;
                                     break;

                                 case 450:
                                     // Same three-way pattern as above: 0, 1, and any other value.
                                     if (val == 0)
                                     {
                                         value = "Disabled";
                                     }
                                     else if (val == 1)
                                     {
                                         value = "Allow Users to Decide";
                                     }
                                     else
                                     {
                                         value = "Automatically Enable";
                                     }
                                     key = "DomDeskPolicyVaultCache" + index;
                                     break;

                                 case 453:
                                 case 461:
                                     if (val == 0)
                                     {
                                         status = SdKeyValueTbl.Status.Off;
                                         value = "Off";
                                     }
                                     else
                                     {
                                         status = SdKeyValueTbl.Status.Ok;
                                         value = "On";
                                     }
                                     key = "domDeskPolicyVaultCache" + index;
                                     break;
                                 // Unlisted numeric settings keep the parsed number. The index is
                                 // appended twice, so policy 1 writes under EVGeneral11, while its
                                 // text settings go under EVGeneral1.
                                 default:
                                     value = val.ToString();
                                     key = "EVGeneral" + index + index;
                                     break;

                             }


                         }
                         catch (Exception)
                         {

                             value = "Not Set";
                             status = SdKeyValueTbl.Status.Off;

                           }
                     }
                     else
                     {

                         // Text settings keep status None, and an empty or null text becomes "Not
                         // Set".
                         value = dr[4].ToString();
                         if (String.IsNullOrEmpty(value))
                         { value = "Not Set"; }
                         key = "EVGeneral" + index;
                     }

                     // Write the key value here
                    new SdKeyValue(GlobalNames.EV, key, name, value, status).Write(Db);
 

                     

                 }


             }
        }


    }
}
