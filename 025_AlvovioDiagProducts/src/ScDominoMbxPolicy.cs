/*
 * Stores Domino mailbox policies as key/value entries and registers a view for them, but only when
 * the stored archive type includes Lotus archiving. UpdateKeyValuePairs reads policy rows of type
 * 8 and writes each row's name, description and last-modified value under a key numbered by the
 * row's position. It passes that number to GetAdvanceSettings. GetAdvanceSettings writes only four
 * numeric setting types, as On/Off entries under one advanced-settings key per policy; every other
 * setting is read and not stored.
 */
using System;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Views;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class ScDominoMbxPolicy : Collector
    {
        public override string ProgressOperation
        {
            get { return "ScDominoMbxPolicy_LT"; }
        }
        public override SdCmdTbl.Status Run()
        {
            try
            {
                EVArchiveType archType = (EVArchiveType)SdProdVar.Get<int>(Db, "EVArchiveType");
                if ((archType & EVArchiveType.LotusArch) != EVArchiveType.LotusArch)
                {
                    return SdCmdTbl.Status.Ok;
                }

                // False means no policy rows of this type and is reported as Error. The view is
                // written only after every pair has been stored.
                if (UpdateKeyValuePairs())
                {
                    new ScUserControlView(Source, @"DataByApplication_LT\Alvovio_LT\EV_LT\DomArchiving_LT\DomMbxPolicy_LT",
                        "EVUi3.dll", "Alvovio.Diag.Products.DominoMbxPolicyView").Write(Db);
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

            DataTable policy = Sql.ExecuteRows(Db, "Select * from dbo_PolicyEntry where potype = '8' ", DbException.Throw.Yes);
            if (policy == null || (policy.Rows.Count <= 0))
            {
                return false;
            }

            int i = 0;
            foreach (DataRow dr in policy.Rows)
            {
                // The first policy row uses DomMbxPolicyGen0, the next DomMbxPolicyGen1, and so
                // on.
                string key = "DomMbxPolicyGen" + i;
                // set the properties
                new SdKeyValue(GlobalNames.EV, key, "Name_LT", dr[3].ToString(), SdKeyValueTbl.Status.None).Write(Db);
                new SdKeyValue(GlobalNames.EV, key, "Description_LT", dr[4].ToString(), SdKeyValueTbl.Status.None).Write(Db);
                new SdKeyValue(GlobalNames.EV, key, "LastModified_LT", dr[6].ToString(), SdKeyValueTbl.Status.None).Write(Db);

                string policyID = dr[0].ToString();
                GetAdvanceSettings(i, policyID);

                ++i;
            }


            return true;
        }

        private void GetAdvanceSettings(int index, string PolicyID)
        {

            // One key per policy, shared by every setting written below. Entries under it are told
            // apart by each setting's display name.
            string key = "DomMbxPolicyAdv" + index;
          

            // Result columns by position: 0 display name, 1 data type, 2 setting type ID, 3
            // numeric value, 4 text value. Quotes in the ID are doubled, and a null ID becomes an
            // empty string.
            string query = "SELECT dbo_SettingType.settingDisplayName, dbo_SettingType.settingDataType, dbo_ExtendedSetting.settingTypeId, dbo_ExtendedSetting.settingValueNumeric, dbo_ExtendedSetting.settingValueText " +
               "FROM dbo_ExtendedSetting, dbo_SettingType  WHERE dbo_ExtendedSetting.settingTypeId = dbo_SettingType.settingTypeId AND  dbo_ExtendedSetting.RootId = '" + (PolicyID ?? "").Replace("'", "''") + "' ";

            DataTable advanceSettings = Sql.ExecuteRows(Db, query, DbException.Throw.Yes);
            if (advanceSettings != null)
            {
              
                foreach (DataRow dr in advanceSettings.Rows)
                {

                    string name = dr[0].ToString();
                    string value = dr[4].ToString();

                    // Only data type 0 reaches the switch; text settings are never written.
                    if ((int)dr[1] == 0)
                    {
                        switch ((int)dr[2])
                        {
                            case 1501:
                            case 1502:
                            case 1504:
                            case 1505:
                                // Zero gives Off and any other integer gives On. A value that does
                                // not parse throws out of this method, and Run logs it and returns
                                // Corrupt.
                                if (int.Parse(dr[3].ToString()) == 0)
                                {
                                    value = "Off";
                                }                                
                                else
                                {
                                   value = "On";
                                }

                                new SdKeyValue(GlobalNames.EV, key, name, value, SdKeyValueTbl.Status.None).Write(Db);

                                break;
                            // Numeric settings of other types are not recorded.
                            default:
                                break;
                        }

                    }
                    else
                    { value = dr[4].ToString(); }


                }

            }

        }

    }
}
