/*
 * Three collectors read archiving policy rows from a collected database and write them out as
 * key/value entries. Each first checks the EVArchiveType bit flags and returns Skipped when its
 * archive kind is absent. ScExchMbxPolicy takes policy entries of potype 3. For each one it joins
 * the settings row, filter row, indexing level and extended settings, then decodes packed numbers
 * and flag codes into localisation keys. These keys go into sections whose names end in the
 * policy's row position. ScFSAVolumnPolicy and ScFSAFolderPolicy take potype 0 and 1 entries and
 * record only the name, description, last-modified value and one target id per policy. When any
 * policy row exists, each collector registers a user-control view for its navigation path; with no
 * rows it returns NotFound, and any exception is logged and turned into Error.
 */
using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Views;
using System.Data;

namespace Alvovio.Diag.Products {
    #region ExchMbxPolicy
    /// <summary>
    /// Keys for one policy are spread over the sections ExchMbxPolicyGen, ExchMbxPolicyShortcut,
    /// ExchMbxPolicyArchiveRule, ExchMbxPolicyArchiveAction, ExchMbxPolicyShortcutDelete,
    /// ExchMbxPolicyMovedItems and ExchMbxPolicyAdv. All of them end in the same index, so one
    /// policy's entries can be matched across sections by that suffix.
    /// </summary>
    public class ScExchMbxPolicy : Collector {
        public override string ProgressOperation { get { return "ScExchMbxPolicy_LT"; } }

        /// <summary>
        /// Set by UpdateKeyValuePairs from the product version before any per-policy helper runs.
        /// GetIndexingLevel and the column choice for shortcut details both read it, so calling a
        /// helper before it is set would see false.
        /// </summary>
        private bool IsEV10 { get; set; }

        #region Main
        /// <summary>
        /// Collects information about the Exchange Mailbox Archiving Policies from a target server.
        /// </summary>
        /// <returns>Data Collection Status. Success or failure. </returns>
        public override SdCmdTbl.Status Run() {
            try {
                // The product variable is read as an int and treated as bit flags. Only the
                // ExchangeArch bit is tested here, so other bits being set or clear changes
                // nothing.
                var geEVArchiveType = (EVArchiveType)SdProdVar.Get<int>(Db, "EVArchiveType");
                if ((geEVArchiveType & EVArchiveType.ExchangeArch) != EVArchiveType.ExchangeArch) {
                    return SdCmdTbl.Status.Skipped;
                }

                // A run that finds and writes policies returns Skipped, just like a run whose
                // archive type is absent; only an empty policy table yields NotFound.
                if (UpdateKeyValuePairs()) {
                    new ScUserControlView(Source, @"DataByApplication_LT\Alvovio_LT\EV_LT\ExchArchiving_LT\ExchMbxPolicy_LT", "EVUi3.dll", "Alvovio.Diag.Products.ExchMbxPolicyView").Write(Db); //$NON-NLS-1$//$NON-NLS-2$
                    return SdCmdTbl.Status.Skipped;
                } else {
                    return SdCmdTbl.Status.NotFound;
                }

            } catch (Exception lException) {
                // Any exception from the reads or parsing below ends up here, including int.Parse
                // on a non-numeric column. Its message is logged and Error is returned; this code
                // does not remove keys already written for earlier policies.
                new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, lException.Message).Write(Db);
            } //exception

            // Reached only after a caught exception, since every path inside the try returns.
            return SdCmdTbl.Status.Error;
        } //Run
        #endregion

        #region Policy
        private bool UpdateKeyValuePairs() {
            // Only rows with potype 3 are taken; a null or empty result means there is nothing to
            // report.
            var lTable = Sql.ExecuteRows(Db, "Select * from dbo_PolicyEntry where potype = '3' ", DbException.Throw.Yes); //$NON-NLS-1$
            if (lTable == null || lTable.Rows.Count <= 0) {
                return false;
            }

            // IsEV10 is fixed once per run, before the loop, because the helpers called for each
            // policy read it.
            var ltVersion = EVUtils.GetEVVersionType(SdProd.GetVersion(Db, "EV"));
            IsEV10 = ltVersion >= EVVersionType.EV10_0;

            // The index counts every policy row, including ones whose settings or filter lookups
            // find nothing. A section suffix is therefore the row's position in this result set,
            // and such a policy gets only its Gen keys.
            var lIndex = 0;

            foreach (DataRow lRow in lTable.Rows) {
                var lData = "ExchMbxPolicyGen" + lIndex; //$NON-NLS-1$
                new SdKeyValue("EV", lData, "Name_LT", lRow[3].ToString()).Write(Db);
                new SdKeyValue("EV", lData, "Description_LT", lRow[4].ToString()).Write(Db);
                new SdKeyValue("EV", lData, "LastModified_LT", lRow[6].ToString()).Write(Db);

                // Single quotes in the entry id are doubled so the id stays one string literal;
                // only the first settings row is used below.
                var lSQL = "Select * from dbo_ExchangePolicySettings where poPolicyEntryId" +"\t" + "= '" + lRow[0].ToString().Replace("'", "''") + "'"; //$NON-NLS-1$ //$NON-NLS-2$
                var lSettingTable = Sql.ExecuteRows(Db, lSQL, DbException.Throw.Yes);
                if (lSettingTable != null && lSettingTable.Rows.Count > 0) {
                    // Column 1 of the settings row is the filter entry id. When no filter row
                    // matches, nothing beyond the Gen keys is written for this policy.
                    var lFilterTable = Sql.ExecuteRows(Db, "Select * from dbo_FilterEntry where FilterEntryId = '" + lSettingTable.Rows[0][1].ToString().Replace("'", "''") + "'", DbException.Throw.Yes); //$NON-NLS-1$//$NON-NLS-2$
                    if (lFilterTable != null && lFilterTable.Rows.Count > 0) {
                        // Column 3 is used as the indexing level only before EV10. It is parsed
                        // for every version, so a non-numeric value aborts the run through Run's
                        // catch.
                        var indexingDefaultValue = int.Parse(lSettingTable.Rows[0][3].ToString());
                        GetIndexingLevel(lIndex, lRow[0].ToString(), indexingDefaultValue);

                        // Version 10 and later read the packed shortcut-detail value from column 9
                        // and the open action from column 6. Earlier versions take both one column
                        // later, at 10 and 7.
                        if (IsEV10) {
                            GetShortcutContentDetails(lIndex, int.Parse(lSettingTable.Rows[0][9].ToString()), int.Parse(lSettingTable.Rows[0][6].ToString()));
                        } else {
                            GetShortcutContentDetails(lIndex, int.Parse(lSettingTable.Rows[0][10].ToString()), int.Parse(lSettingTable.Rows[0][7].ToString()));
                        }
                        // The four filter helpers get the same first filter row and each writes
                        // its own section; none reads another's output.
                        GetArchivingRuleDetails(lIndex, lFilterTable.Rows[0]);
                        GetArchivingActionsDetails(lIndex, lFilterTable.Rows[0]);
                        GetShortcutDeletionDetails(lIndex, lFilterTable.Rows[0]);
                        GetMovedItemsDetails(lIndex, lFilterTable.Rows[0]);
                        // Column 0 of the settings row is the root id matched against the extended
                        // settings.
                        GetAdvanceSettings(lIndex, lSettingTable.Rows[0][0].ToString());

                    }

                }
                lIndex += 1;
            }

            return true;

        }

        /// <summary>
        /// For EV10 and later, the level comes from dbo_IndexingSettings keyed by the policy entry
        /// id, and any failure of that query maps to 0, written as Brief_LT. Earlier versions use
        /// the value passed in. Values 0, 1 and 2 map to Brief, Medium and Full; any other number
        /// leaves the level empty, and that empty string is still written.
        /// </summary>
        private void GetIndexingLevel(int index, string EntryID, int defaultValue) {
            string level = "";
            int indexLevelValue = defaultValue;
            try {
                if (IsEV10) {
                    indexLevelValue = Sql.ExecuteScalar<int>(Db, "Select IndexingLevel from dbo_IndexingSettings where ContainerId = '" + EntryID.Replace("'", "''") + "'"); //$NON-NLS-1$ //$NON-NLS-2$
                } else {
                    indexLevelValue = defaultValue;
                }
            } catch (Exception) {
                indexLevelValue = 0;
            }

            switch (indexLevelValue) {
                case 0:
                    level = "Brief_LT"; //$NON-NLS-1$
                    break;
                case 1:
                    level = "Medium_LT"; //$NON-NLS-1$
                    break;
                case 2:
                    level = "Full_LT"; //$NON-NLS-1$
                    break;
            }

            new SdKeyValue("EV", "ExchMbxPolicyGen" + index, "IndexLevel_LT", level).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$


        }


        /// <summary>
        /// Decodes the packed shortcut value into the ExchMbxPolicyShortcut section. The
        /// recipient-information key is written only when flag 1 is set, and the character-count
        /// key only when the count is above zero.
        /// </summary>
        private void GetShortcutContentDetails(int index, int ShortcutDetail, int shortcut) {
            string lExchMbxSection = "ExchMbxPolicyShortcut" + index; //$NON-NLS-1$
            int characterCount = 0;
            int extraValue = 0;

            // The value packs a character count above the thousands and flag bits in the low three
            // digits, e.g. 200073 gives 200 characters and flags 73 (64+8+1). A value of 0 or
            // below is not split, so its count and flags both stay 0.
            if (ShortcutDetail > 0) {
                characterCount = ShortcutDetail / 1000;
                extraValue = ShortcutDetail % 1000;
            }
            string shortcutDetail = "None_LT";
            string displayMessages = "None_LT";
            int shortenHTML = 0;
            int shortLink = 0;
            int divvalue = 256;
            // Flags are tested from 256 down to 1, each one found is subtracted, and later writes
            // win. With flags 38 (32+4+2), displayMessages becomes Links_LT, and shortcutDetail is
            // set to Customize_LT at 4 and then replaced by Usemessagebody_LT at 2. With both 64
            // and 32 set, Links_LT wins.
            while (divvalue >= 1) {

                // A remainder of 512 or more stays above each lower power even after subtraction,
                // so every flag reads as set. For example, 600 goes 344, 216, 152, 120, 104, 96,
                // 92, 90, 89.
                if (extraValue / divvalue >= 1) {
                    switch (divvalue) {
                        // 256 and 128 are only removed from the remainder and set no output.
                        case 256:
                            extraValue = extraValue - divvalue;
                            break;
                        case 128:
                            extraValue = extraValue - divvalue;
                            break;
                        case 64:
                            extraValue = extraValue - divvalue;
                            displayMessages = "Text_LT"; //$NON-NLS-1$
                            break;
                        case 32:
                            extraValue = extraValue - divvalue;
                            displayMessages = "Links_LT"; //$NON-NLS-1$
                            break;
                        case 16:
                            extraValue = extraValue - divvalue;
                            shortLink = 1;
                            break;
                        case 8:
                            extraValue = extraValue - divvalue;
                            shortenHTML = 1;
                            break;
                        case 4:
                            extraValue = extraValue - divvalue;
                            shortcutDetail = "Customize_LT"; //$NON-NLS-1$
                            break;
                        case 2:
                            extraValue = extraValue - divvalue;
                            shortcutDetail = "Usemessagebody_LT"; //$NON-NLS-1$
                            break;
                        case 1:
                            extraValue = extraValue - divvalue;
                            new SdKeyValue("EV", lExchMbxSection, "IncludeRecipientInformation_LT", "Checked_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
                            break;
                    }

                }
                // Halving reaches 1 and then 0, which ends the loop after nine passes.
                if (divvalue > 1) {
                    divvalue = divvalue / 2;
                } else {
                    divvalue = 0;
                }

            }

            new SdKeyValue("EV", lExchMbxSection, "Contentofshortcutbody_LT", shortcutDetail).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            // The short link is reported as Checked only when flag 8 is also set. Without flag 8,
            // both keys read Unchecked_LT even if flag 16 was found.
            if (shortenHTML == 1) {
                new SdKeyValue("EV", lExchMbxSection, "IncludeBaner_LT", "Checked_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
                if (shortLink == 1) {
                    new SdKeyValue("EV", lExchMbxSection, "PolicyShortLink_LT", "Checked_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
                } else {
                    new SdKeyValue("EV", lExchMbxSection, "PolicyShortLink_LT", "Unchecked_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
                }

            } else {
                new SdKeyValue("EV", lExchMbxSection, "IncludeBaner_LT", "Unchecked_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
                new SdKeyValue("EV", lExchMbxSection, "PolicyShortLink_LT", "Unchecked_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
            }

            new SdKeyValue("EV", lExchMbxSection, "DisplayAttachementsAs_LT", displayMessages).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$

            if (characterCount > 0) {
                new SdKeyValue("EV", lExchMbxSection, "MessageCharactersToInclude_LT", characterCount.ToString()).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            }

            // Only open-action values 0 and 1 produce a ShortCutOpened_LT key; any other value
            // writes none.
            switch (shortcut) {
                case 0:
                    new SdKeyValue("EV", lExchMbxSection, "ShortCutOpened_LT", "ShowContents_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
                    break;
                case 1:
                    new SdKeyValue("EV", lExchMbxSection, "ShortCutOpened_LT", "ShowProp_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
                    break;
            }
        }

        /// <summary>
        /// Columns 14 and 40 are the age and quota switches, each compared with 1. All seven values
        /// are parsed before the strategy is chosen, so a non-numeric value in any of them throws
        /// even when its branch would not use it. When neither switch is 1, the ArchiveRule section
        /// gets no keys.
        /// </summary>
        private void GetArchivingRuleDetails(int index, DataRow row) {
            string ExchMbxRule = "ExchMbxPolicyArchiveRule" + index; //$NON-NLS-1$

            int ArchiveAge = int.Parse(row[14].ToString());
            var ArchiveQuota = int.Parse(row[40].ToString());
            var QuotaValue = int.Parse(row[16].ToString());
            var archiveAgeInactivity = int.Parse(row["InactivityPeriod"].ToString());
            // Enum.GetName returns null for a number that is not a TimePeriodUnits member, so the
            // unit text in the formatted strings can be missing.
            var archiveAgeInactivityPeriod = (TimePeriodUnits)int.Parse(row[4].ToString());

            var neverArchiveValue = int.Parse(row[25].ToString());
            var neverArchiveUnit = (TimePeriodUnits)int.Parse(row[26].ToString());
            // The combined branch writes keys ending in _LT. The single-strategy branches write
            // ArchiveStrategy, QuotaBased and AgeBased without the suffix and fill the unused one
            // with an empty string.
            if (ArchiveAge == 1 && ArchiveQuota == 1) {
                new SdKeyValue("EV", ExchMbxRule, "ArchiveStrategy_LT", "Quota and Age Based").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
                new SdKeyValue("EV", ExchMbxRule, "QuotaBased_LT", LtString.Format("QuotaValue_LT", QuotaValue)).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$

                var tempStr = LtString.Format("AgeValue_LT", archiveAgeInactivity, Enum.GetName(typeof(TimePeriodUnits), archiveAgeInactivityPeriod), //$NON-NLS-1$
                  neverArchiveValue, Enum.GetName(typeof(TimePeriodUnits), neverArchiveUnit));
                new SdKeyValue("EV", ExchMbxRule, "AgeBased_LT", tempStr).Write(Db);  //$NON-NLS-1$ //$NON-NLS-2$

            } else if (ArchiveQuota == 1) {
                new SdKeyValue("EV", ExchMbxRule, "ArchiveStrategy", "QuotaBased_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
                new SdKeyValue("EV", ExchMbxRule, "QuotaBased", LtString.Format("QuotaValue_LT", QuotaValue)).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
                new SdKeyValue("EV", ExchMbxRule, "AgeBased", "").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$

            } else if (ArchiveAge == 1) {

                new SdKeyValue("EV", ExchMbxRule, "ArchiveStrategy", "AgeBased_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
                new SdKeyValue("EV", ExchMbxRule, "QuotaBased", "").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$

                var lAccessAge = LtString.Format("AgeValue_LT", archiveAgeInactivity, Enum.GetName(typeof(TimePeriodUnits), archiveAgeInactivityPeriod), //$NON-NLS-1$
                  neverArchiveValue, Enum.GetName(typeof(TimePeriodUnits), neverArchiveUnit));
                new SdKeyValue("EV", ExchMbxRule, "AgeBased", lAccessAge).Write(Db);  //$NON-NLS-1$ //$NON-NLS-2$

                // Only the age-only branch reports the override. A never-archive value of zero is
                // written as IS DISABLED with an empty unit.
                if (neverArchiveValue == 0) {
                    new SdKeyValue("EV", ExchMbxRule, "OverrideSettings_LT", LtString.Format("NeverArchive_LT", "IS DISABLED", "")).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$  //$NON-NLS-4$
                } else {
                    new SdKeyValue("EV", ExchMbxRule, "OverrideSettings_LT", LtString.Format("NeverArchive_LT", neverArchiveValue, Enum.GetName(typeof(TimePeriodUnits), neverArchiveUnit))).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
                }

            }
        }

        /// <summary>
        /// Each flag column goes through ConvertToBooleanString, so a null, non-numeric or
        /// non-positive cell reads False_LT. The unread-items lock comes from column 10, while the
        /// other two locks come from columns 11 and 12.
        /// </summary>
        private void GetArchivingActionsDetails(int index, DataRow row) {
            String ExchMbxAction = "ExchMbxPolicyArchiveAction" + index; //$NON-NLS-1$
            new SdKeyValue("EV", ExchMbxAction, "DeleteAfterArchive_LT", ConvertToBooleanString(row[6])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            new SdKeyValue("EV", ExchMbxAction, "CreateShortcutAfterArchive_LT", ConvertToBooleanString(row[7])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            new SdKeyValue("EV", ExchMbxAction, "ArchiveUnreadItems_LT", ConvertToBooleanString(row[8])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            new SdKeyValue("EV", ExchMbxAction, "LockDeleteAfterArchive_LT", ConvertToBooleanString(row[11])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            new SdKeyValue("EV", ExchMbxAction, "LockCreateShortcutAfterArchive_LT", ConvertToBooleanString(row[12])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            new SdKeyValue("EV", ExchMbxAction, "LockArchiveUnreadItems_LT", ConvertToBooleanString(row[10])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            new SdKeyValue("EV", ExchMbxAction, "OverallLock_LT", ConvertToBooleanString(row[18])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
        }

        /// <summary>
        /// Deletion is reported as disabled when column 19 is 0. Otherwise the count is formatted
        /// with the unit name for column 20's value. Column 20 is parsed before that check, so it
        /// must be numeric even when deletion is disabled.
        /// </summary>
        private void GetShortcutDeletionDetails(int index, DataRow row) {
            String ExchMbxShortcutDelete = "ExchMbxPolicyShortcutDelete" + index; //$NON-NLS-1$
            new SdKeyValue("EV", ExchMbxShortcutDelete, "DeleteShortcutAfterArchive_LT", ConvertToBooleanString(row[36])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            var Days = (TimePeriodUnits)int.Parse(row[20].ToString());
            int deleteAfter = int.Parse(row[19].ToString());
            if (deleteAfter == 0) {
                new SdKeyValue("EV", ExchMbxShortcutDelete, "DeleteShortcuts_LT", "DeleteDisabled_LT").Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            } else {
                new SdKeyValue("EV", ExchMbxShortcutDelete, "DeleteAfter_LT", LtString.Format("DeleteAfter_LT", deleteAfter, Enum.GetName(typeof(TimePeriodUnits), Days))).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            }

        }

        /// <summary>
        /// Writes three yes/no settings from columns 37, 39 and 38. As with the other filter
        /// helpers, a cell that is not a positive integer reads False_LT.
        /// </summary>
        private void GetMovedItemsDetails(int index, DataRow row) {
            String ExchMbxMovedItems = "ExchMbxPolicyMovedItems" + index; //$NON-NLS-1$
            new SdKeyValue("EV", ExchMbxMovedItems, "MoveUpdateItemLocation_LT", ConvertToBooleanString(row[37])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            new SdKeyValue("EV", ExchMbxMovedItems, "MoveUpdateRetCat_LT", ConvertToBooleanString(row[39])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
            new SdKeyValue("EV", ExchMbxMovedItems, "MoveUpdateRetcatUser_LT", ConvertToBooleanString(row[38])).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
        }

        /// <summary>
        /// Joins extended settings to their type names for one root id, matching a null id as an
        /// empty string. Each row becomes a key named by the setting's display name. Data type 0
        /// means numeric column 3 is decoded by settingTypeId; any other data type takes text
        /// column 4.
        /// </summary>
        private void GetAdvanceSettings(int index, string PolicyID) {
            String ExchMbxAdvSettings = "ExchMbxPolicyAdv" + index; //$NON-NLS-1$
            var lSQL = "SELECT dbo_SettingType.settingDisplayName, dbo_SettingType.settingDataType, dbo_ExtendedSetting.settingTypeId, dbo_ExtendedSetting.settingValueNumeric, dbo_ExtendedSetting.settingValueText FROM dbo_ExtendedSetting, dbo_SettingType "//$NON-NLS-1$
            + " WHERE dbo_ExtendedSetting.settingTypeId = dbo_SettingType.settingTypeId AND "//$NON-NLS-1$
            + " dbo_ExtendedSetting.RootId = '" + (PolicyID ?? "").Replace("'", "''") + "' "; //$NON-NLS-1$ //$NON-NLS-2$
            var dataTable = Sql.ExecuteRows(Db, lSQL, DbException.Throw.Yes);
            if (dataTable != null) {
                string lkeyLabel;
                string lvalueString;
                foreach (DataRow row in dataTable.Rows) {
                    lkeyLabel = row[0].ToString();
                    // The text value is the starting point, so a 342 or 346 number with no
                    // matching case below keeps column 4's text.
                    lvalueString = row[4].ToString();
                    if ((int)row[1] == 0) {
                        var settingTypeId = (int)row[2];
                        switch (settingTypeId) {
                            // These type ids are on/off switches: 0 reads Off and any other number
                            // reads On.
                            case 304:
                            case 305:
                            case 308:
                            case 318:
                            case 319:
                            case 324:
                            case 325:
                            case 326:
                            case 328:
                            case 334:
                            case 336:
                            case 340:
                            case 341:
                            case 343:
                            case 344:
                                if (int.Parse(row[3].ToString()) == 0) {
                                    lvalueString = "Off"; //$NON-NLS-1$
                                } else {
                                    lvalueString = "On"; //$NON-NLS-1$
                                }
                                break;
                            case 330:
                                //Search Journal Collection for the past...
                                var timeValue = int.Parse(row[3].ToString());
                                // A negative day count reads Off; 0 or more is shown in days, so
                                // 30 gives 30 Days.
                                if (timeValue < 0) {
                                    lvalueString = "Off"; //$NON-NLS-1$
                                } else {
                                    lvalueString = timeValue + " Days"; //$NON-NLS-1$
                                }
                                break;
                            case 339:
                                // The raw column 3 value is shown with an MB suffix, without
                                // parsing.
                                lvalueString = row[3] + " MB"; //$NON-NLS-1$
                                break;
                            case 342:
                                var value = int.Parse(row[3].ToString());
                                switch (value) {
                                    case 0:
                                        lvalueString = "Off"; //$NON-NLS-1$
                                        break;
                                    case 1:
                                        lvalueString = "Normal"; //$NON-NLS-1$
                                        break;
                                    case 2:
                                        lvalueString = "Managed"; //$NON-NLS-1$
                                        break;
                                }
                                break;
                            case 346:
                                var settingValue = int.Parse(row[3].ToString());
                                switch (settingValue) {
                                    case 0:
                                        lvalueString = "Mailbox Name"; //$NON-NLS-1$
                                        break;
                                    case 1:
                                        lvalueString = "Mailbox name (account name)"; //$NON-NLS-1$
                                        break;
                                    case 2:
                                        lvalueString = "Mailbox name (domain-qualified account name)"; //$NON-NLS-1$
                                        break;
                                    case 4:
                                        lvalueString = "Account Name (mailbox name)"; //$NON-NLS-1$
                                        break;
                                    case 5:
                                        lvalueString = "Domain-qualified account name(mailbox name)"; //$NON-NLS-1$
                                        break;
                                }
                                break;
                            default:
                                lvalueString = row[3].ToString();
                                break;

                        }
                    } else {
                        lvalueString = row[4].ToString();
                    }
                    // Status follows the final text. An empty value becomes Not Set, and Not Set
                    // and Off both get OkWithOptions. Everything else, including On, a day count
                    // or a plain number, is written as Warning; so type 330 with -1 gets
                    // OkWithOptions, and with 30 it gets Warning.
                    if (string.IsNullOrEmpty(lvalueString)) {
                        new SdKeyValue("EV", ExchMbxAdvSettings, lkeyLabel, "Not Set", SdKeyValueTbl.Status.OkWithOptions).Write(Db); //$NON-NLS-1$ //$NON-NLS-2$
                    } else {
                        if (lvalueString.CompareTo("Off") == 0 || lvalueString.CompareTo("Not Set") == 0) { //$NON-NLS-1$  //$NON-NLS-2$
                            new SdKeyValue("EV", ExchMbxAdvSettings, lkeyLabel, lvalueString, SdKeyValueTbl.Status.OkWithOptions).Write(Db); //$NON-NLS-1$
                        } else {
                            new SdKeyValue("EV", ExchMbxAdvSettings, lkeyLabel, lvalueString, SdKeyValueTbl.Status.Warning).Write(Db); //$NON-NLS-1$
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Reads the cell's text as an integer. "1" or any positive number gives True_LT; "0",
        /// "-1", text that does not parse and null give False_LT. A database null cell becomes an
        /// empty string, which fails to parse and so also reads False_LT.
        /// </summary>
        private string ConvertToBooleanString(object value) {
            if (value == null) {
                return "False_LT"; //$NON-NLS-1$
            }
            try {
                var val = int.Parse(value.ToString());
                if (val > 0) {
                    return "True_LT"; //$NON-NLS-1$
                } else {
                    return "False_LT"; //$NON-NLS-1$
                }
            }
            catch (Exception) {
            }
            return "False_LT"; //$NON-NLS-1$
        }
        #endregion



    
}
    #endregion

    #region ScFSAVolumnPolicy
    /// <summary>
    /// Follows the same Run pattern as ScExchMbxPolicy but is gated on the FSAArch bit, and records
    /// only general details and one target id per potype 0 policy.
    /// </summary>
    public class ScFSAVolumnPolicy : Collector {
        public override string ProgressOperation { get { return "ScFSAVolumnPolicy_LT"; } } //$NON-NLS-1$

        #region Main
        /// <summary>
        /// Collects information about the FSA Volumn Archiving Policies from a target server.
        /// </summary>
        /// <returns>Data Collection Status. Success or failure. </returns>
        public override SdCmdTbl.Status Run() {
            try {
                var geEVArchiveType = (EVArchiveType)SdProdVar.Get<int>(Db, "EVArchiveType");
                if ((geEVArchiveType & EVArchiveType.FSAArch) != EVArchiveType.FSAArch) {
                    return SdCmdTbl.Status.Skipped;
                }

                if (UpdateKeyValuePairs()) {
                    new ScUserControlView(Source, @"DataByApplication_LT\Alvovio_LT\EV_LT\FSAArchiving_LT\FSAVolumnPolicy_LT", "EVUi3.dll", "Alvovio.Diag.Products.FSAVolumePolicyView").Write(Db); //$NON-NLS-1$//$NON-NLS-2$
                    return SdCmdTbl.Status.Skipped;
                } else {
                    return SdCmdTbl.Status.NotFound;
                }

            } catch (Exception lException) {
                new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, lException.Message).Write(Db);
            } //exception

            return SdCmdTbl.Status.Error;
        } //Run
        #endregion

        #region Policy
        private bool UpdateKeyValuePairs() {
            var lTable = Sql.ExecuteRows(Db, "Select * from dbo_PolicyEntry where potype = '0' ", DbException.Throw.Yes); //$NON-NLS-1$
            if (lTable == null || lTable.Rows.Count <= 0) {
                return false;
            }


            // The index goes up for every row, so the Gen and Targets sections of one policy share
            // a suffix.
            var lIndex = 0;

            foreach (DataRow lRow in lTable.Rows) {
                var lData = "FSAVolumnPolicyGen" + lIndex; //$NON-NLS-1$
                new SdKeyValue("EV", lData, "Name_LT", lRow[3].ToString()).Write(Db); //$NON-NLS-1$
                new SdKeyValue("EV", lData, "Description_LT", lRow[4].ToString()).Write(Db); //$NON-NLS-1$
                new SdKeyValue("EV", lData, "LastModified_LT", lRow[6].ToString()).Write(Db); //$NON-NLS-1$
                lData = "FSAVolumnPolicyTargets" + lIndex; //$NON-NLS-1$
                // Looks up VolumePolicyEntryId for this policy entry with any quotes in the id
                // doubled. Whatever the scalar call returns is written as the Target value.
                var lWhere = Sql.ExecuteScalar<string>(Db, string.Format("Select VolumePolicyEntryId from dbo_VolumePolicyEntry where poPolicyEntryId = '{0}' ", lRow[0].ToString().Replace("'", "''"))); //$NON-NLS-1$
                new SdKeyValue("EV", lData, "Target", lWhere).Write(Db); //$NON-NLS-1$
                lIndex += 1;
            }

            return true;

        }



        #endregion




    }
    #endregion

    #region ScFSAFolderPolicy
    /// <summary>
    /// Same shape as ScFSAVolumnPolicy, for potype 1 entries, with the target id taken from
    /// dbo_FolderPolicyEntry.
    /// </summary>
    public class ScFSAFolderPolicy : Collector {
        public override string ProgressOperation { get { return "ScFSAFolderPolicy_LT"; } }//$NON-NLS-1$

        #region Main
        /// <summary>
        /// Collects information about the FSA Folder Archiving Policies from a target server.
        /// </summary>
        /// <returns>Data Collection Status. Success or failure. </returns>
        public override SdCmdTbl.Status Run() {
            try {
                var geEVArchiveType = (EVArchiveType)SdProdVar.Get<int>(Db, "EVArchiveType");
                // Tests the same FSAArch bit as ScFSAVolumnPolicy, so for a given flag value the
                // two collectors both pass or both skip.
                if ((geEVArchiveType & EVArchiveType.FSAArch) != EVArchiveType.FSAArch) {
                    return SdCmdTbl.Status.Skipped;
                }
                if (UpdateKeyValuePairs()) {
                    new ScUserControlView(Source, @"DataByApplication_LT\Alvovio_LT\EV_LT\FSAArchiving_LT\FSAFolderPolicy_LT", "EVUi3.dll", "Alvovio.Diag.Products.FSAFolderPolicyView").Write(Db); //$NON-NLS-1$//$NON-NLS-2$
                    return SdCmdTbl.Status.Skipped;
                } else {
                    return SdCmdTbl.Status.NotFound;
                }

            } catch (Exception lException) {
                new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, lException.Message).Write(Db);
            } //exception

            return SdCmdTbl.Status.Error;
        } //Run
        #endregion

        #region Policy
        private bool UpdateKeyValuePairs() {
            var lTable = Sql.ExecuteRows(Db, "Select * from dbo_PolicyEntry where potype = '1' ", DbException.Throw.Yes); //$NON-NLS-1$
            if (lTable == null || lTable.Rows.Count <= 0) {
                return false;
            }

            var lIndex = 0;

            foreach (DataRow lRow in lTable.Rows) {
                var lData = "FSAFolderPolicyGen" + lIndex; //$NON-NLS-1$
                new SdKeyValue("EV", lData, "Name_LT", lRow[3].ToString()).Write(Db); //$NON-NLS-1$
                new SdKeyValue("EV", lData, "Description_LT", lRow[4].ToString()).Write(Db); //$NON-NLS-1$
                new SdKeyValue("EV", lData, "LastModified_LT", lRow[6].ToString()).Write(Db); //$NON-NLS-1$
                lData = "FSAFolderPolicyTargets" + lIndex; //$NON-NLS-1$
                // The first column of the scalar result, FolderPolicyEntryId, is written unchanged
                // as the Target key for this policy's Targets section.
                var lWhere = Sql.ExecuteScalar<string>(Db, string.Format("Select FolderPolicyEntryId from dbo_FolderPolicyEntry where poPolicyEntryId = '{0}' ", lRow[0].ToString().Replace("'", "''"))); //$NON-NLS-1$
                new SdKeyValue("EV", lData, "Target", lWhere).Write(Db); //$NON-NLS-1$
                lIndex += 1;
            }

            return true;

        }



        #endregion




    }
    #endregion
}
