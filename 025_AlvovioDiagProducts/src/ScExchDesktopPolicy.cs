/*
 * Collects an Exchange archiving product's desktop policies from policy tables in the diagnostics
 * database and writes them as key-value entries for a user-control view. Run checks the archive
 * type flag. UpdateKeyValuePairs then reads every policy entry with potype 12, writes its name,
 * description and last-modified value, and calls GetAdvanceSettings once per policy with a running
 * index. GetAdvanceSettings joins that policy's extended settings to their setting types and turns
 * each row into one display string, status and group key. The shared index ties each policy's
 * general entries to its settings groups, and the view is registered only after at least one
 * policy has been written.
 */
using System;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Views;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Runs as a Collector with Run as the entry point; the private methods share only the Db
	/// connection and the index passed between them.
	/// </summary>
	public class ScExchDesktopPolicy : Collector
	{
		/// <summary>
		/// Assembly name given to the view registration in Run, together with the view's full type
		/// name.
		/// </summary>
		private const string PolicyViewAssembly = "EVUi3.dll";
		/// <summary>
		/// Column names of the setting tables that GetAdvanceSettings splices into its SELECT;
		/// their order in that SELECT fixes the row indexes 0 to 4 that its loop reads.
		/// </summary>
		private const string sSettingDisplayName = "settingDisplayName";
		private const string sSettingDataType = "settingDataType";
		private const string sSettingTypeId = "settingTypeId";
		//Setteing Value comes default OR customize.
		private const string sSettingValueDefault = "settingValueNumeric";
		/// <summary>
		/// Text column, read as row[4]; it is the shown value for settings of any other data type
		/// and the starting value before the switch.
		/// </summary>
		private const string sSettingValueCustomizer = "settingValueText";

		public override String ProgressOperation
		{
			// Key returned for the base class's progress label, with the same _LT suffix as the
			// key names written below.
			get { return "ScExchDesktopPolicy_LT"; }
		}

		/// <summary>
		/// Returns Collected when the Exchange flag is absent, in which case nothing is written, or
		/// when policies were written and the view registered. Returns NotApplicable when the flag
		/// is set but no policy matches, and CollectionFailed after any exception has been logged.
		/// </summary>
		public override SdCmdTbl.Status Run()
		{
			try
			{
				// The stored product variable is cast to the flags enum, so the bitwise test
				// passes whenever the Exchange bit is set, even alongside other archive bits.
				var evArchiveType = (EVArchiveType)SdProdVar.Get<int>(Db, "EVArchiveType");
				if ((evArchiveType & EVArchiveType.ExchangeArch) == EVArchiveType.ExchangeArch)
				{
					// Policies must be written before the view that shows them; a false result
					// means no potype 12 rows were found.
					if (UpdateKeyValuePairs())
					{
						// Registers the user control at this path, naming the assembly and view
						// type that display the ExchDeskPolicy entries.
						new ScUserControlView(this.Source, "DataByApplication_LT\\Alvovio_LT\\EV_LT\\ExchArchiving_LT\\ExchDesktopPolicy_LT", PolicyViewAssembly, "Alvovio.Diag.Products.ExchDesktopPolicyView").Write(Db);
						return SdCmdTbl.Status.Collected;
					}
					else
					{
						//no exch policies then return as not applicable.
						return SdCmdTbl.Status.NotApplicable;
					}
				}
				// Archive types without the Exchange bit are reported as collected with no output
				// rather than as not applicable.
				return SdCmdTbl.Status.Collected;
			}
			catch (Exception exp)
			{
				// Only the exception message is logged; control then falls through to the
				// CollectionFailed return below.
				new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, exp.Message).Write(Db);
			}
			// Reached only through the catch, since every path inside the try returns.
			return SdCmdTbl.Status.CollectionFailed;
		}

		/// <summary>
		/// To Get All Policies under Exchange based on PO type = 12.
		/// </summary>
		/// <returns>No of policies found - 0 or > 0</returns>
		private bool UpdateKeyValuePairs()
		{
			// Select * means the positional indexes below depend on the column order of
			// dbo_PolicyEntry: 0 is used as the policy id, 3 as the name, 4 as the description and
			// 6 as the last-modified value.
			var sPolicyEntryList = "Select * from dbo_PolicyEntry where potype = '12' ";
			var dtPolicyDetails = Sql.ExecuteRows(Db, sPolicyEntryList);
			// A null result and zero rows are treated alike, so Run reports NotApplicable in both
			// cases.
			if (dtPolicyDetails == null || dtPolicyDetails.Rows.Count <= 0)
			{
				return false;
			}

			// Zero-based position of the policy in the result, used as the suffix of every group
			// key for this policy and its settings; for example, the second row writes
			// ExchDeskPolicyGen1, and its settings go to keys such as ExchDeskPolicyAdvOutlook1.
			var count = 0;
			foreach (DataRow row in dtPolicyDetails.Rows)
			{
				var sPolicyNumber = "ExchDeskPolicyGen" + count;
				// Each of these fields is written with Unknown status; only the advanced settings
				// get Informational or Success.
				new SdKeyValue("EV", sPolicyNumber, "Name_LT", row[3].ToString(), SdKeyValueTbl.Status.Unknown).Write(Db);
				new SdKeyValue("EV", sPolicyNumber, "Description_LT", row[4].ToString(), SdKeyValueTbl.Status.Unknown).Write(Db);
				new SdKeyValue("EV", sPolicyNumber, "LastModified_LT", row[6].ToString(), SdKeyValueTbl.Status.Unknown).Write(Db);
				// The id is passed on as text and matched against RootId in the settings query.
				var PolicyID = row[0].ToString();
				//Get advanced policy values based on policies.
				GetAdvanceSettings(count, PolicyID, row[3].ToString());
				// Incremented only after the settings call, so a policy's general entries and its
				// settings share the same index.
				count ++;
			}
			// True as soon as one row exists, even if no settings are found for any policy.
			return true;
		}

		/// <summary>
		/// Getting All Advanced settings based on Policy Id.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="PolicyID"></param>
		/// <param name="PolicyName"></param>
		private void GetAdvanceSettings(int index, string PolicyID, string PolicyName)
		{
			// Builds an implicit join of extended settings to their setting types on
			// settingTypeId, limited to rows whose RootId equals the policy id. Result columns
			// come back as 0 display name, 1 data type, 2 type id, 3 numeric value and 4 text
			// value. Single quotes in the id are doubled so it stays inside the quoted literal,
			// and a null id becomes an empty literal.
			string sSqlString = "SELECT " + "dbo_SettingType" + "." + sSettingDisplayName + ", "
				+ "dbo_SettingType" + "." + sSettingDataType + ", "
				+ "dbo_ExtendedSetting" + "." + sSettingTypeId + ", "
				+ "dbo_ExtendedSetting" + "." + sSettingValueDefault + ", "
				+ "dbo_ExtendedSetting" + "." + sSettingValueCustomizer
				+ " FROM " + "dbo_ExtendedSetting" + ", " + "dbo_SettingType" 
				+ " " + " WHERE " + "dbo_ExtendedSetting" + "." + sSettingTypeId + " = " + "dbo_SettingType" + "." + sSettingTypeId
				+ " AND " + " " + "dbo_ExtendedSetting" + ".RootId" + " = '" + (PolicyID ?? string.Empty).Replace("'", "''") + "' ";
			
			// A null result writes nothing for the policy and an empty table just skips the loop;
			// either way the policy's general entries are already written.
			var dsPolicyAdvSettings = Sql.ExecuteRows(Db, sSqlString);
			if (dsPolicyAdvSettings != null)
			{
				foreach (DataRow row in dsPolicyAdvSettings.Rows)
				{
					//Setting display name and claues type from Table setting type.
					var settingDisplayName = row[0].ToString();
					// Starting shown value; the numeric branch overwrites it in every case and in
					// the catch, and the other branch reads the same column again.
					var StrSettingvalue = row[4].ToString();
					//for Advance settings table comes by default - settingValueText(Remapped to convert in UI).
					var sStatus = SdKeyValueTbl.Status.Unknown;
					// Group key the entry is written under; it stays empty when parsing fails and
					// is also set empty for ids 19, 31, 62, 66 and 78.
					var strValue = "";

					/*
					 THis Switch will go if settingDataType 0 - that means this setting can be found on Advance UI.
					 UI has so many settings where we need to build/manulapuate the settings to vise versa,
					 so we have to play with Advance setting id for creating name(sName) and Status. More than aney way logic remains same.
					 This Switch is to map back to UI.
					 */
					if ((int)row[1] == 0)
					{
						// The parsed value drives every case below, where usually only 0, 1, 2 and
						// 3 are told apart. Any value not matched falls to the last branch of a
						// case; for example, 5 for id 79 gives Disable User Extensions.
						int iSettingValue = 0;
						// An empty or non-numeric numeric column makes int.Parse throw, which
						// lands in the catch below and marks the setting Not Set; the cast of
						// row[2] and the version lookup in case 1 are covered by the same catch.
						try
						{
							iSettingValue = int.Parse(row[3].ToString());
							// The setting type id picks both the display mapping and the settings
							// group; several ids share one mapping through stacked case labels.
							int iCaseValue = (int)row[2];
							switch (iCaseValue)
							{
								case 1:
									// Only this id depends on the product version, which is read
									// from the database for each row with this id.
									string version = SdProd.GetVersion(Db, "EV");
									EVVersionType iVersion = EVUtils.GetEVVersionType(version);
									// Example: on EV9 or later, 0 shows Full and 1 shows Light; on
									// earlier versions 0 shows Normal (DCOM) and any other value
									// shows HTTP-only with Informational status.
									if (iVersion >= EVVersionType.EV9)
									{
									    StrSettingvalue = iSettingValue == 0 ? "Full" : "Light";
									}
									else if (iSettingValue == 0)
									{
									    StrSettingvalue = "Normal (DCOM)";
									}
									else
									{
									    StrSettingvalue = "HTTP-only";
									    sStatus = SdKeyValueTbl.Status.Informational;
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								// In this group, 0 is Informational, 1 is Success and any other
								// value keeps Unknown status.
								case 9: case 10: case 12: case 13: case 14: case 15: case 65:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Not Enabled";
										sStatus = SdKeyValueTbl.Status.Informational;
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "Enabled & On Toolbar";
										sStatus = SdKeyValueTbl.Status.Success;
									}
									else
									{
										StrSettingvalue = "Enabled";
									}
									// These ids are grouped as options, the same group used for
									// ids 211 and 53.
									strValue = "ExchDeskPolicyOptions" + index;
									break;
								// Two-state variant of the options mapping: any nonzero value is
								// Enabled with Success status.
								case 211:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Not Enabled";
										sStatus = SdKeyValueTbl.Status.Informational;
									}
									else
									{
										StrSettingvalue = "Enabled";
										sStatus = SdKeyValueTbl.Status.Success; 
									}
									strValue = "ExchDeskPolicyOptions" + index;
									break;
								// Three-way choice with no status change, so the entry keeps
								// Unknown.
								case 53:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Shortcut only";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "Both deleted";
									}
									else
									{
										StrSettingvalue = "Ask user";
									}
									strValue = "ExchDeskPolicyOptions" + index;
									break;
								// These are the only ids written under the web apps key.
								case 92: case 93: case 94:
									if (iSettingValue == 0)
									{
										sStatus = SdKeyValueTbl.Status.Informational; 
										StrSettingvalue = "Unchecked";
									}
									else
									{
										sStatus = SdKeyValueTbl.Status.Success; 
										StrSettingvalue = "Cheked";
									}

									strValue = "ExchDeskPolicyWebApps" + index;
									break;
								// Same three labels as the options group above, but with no status
								// change and grouped under the vault cache key.
								case 23:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Not Enabled";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "Enabled & On Toolbar";
									}
									else
									{
										StrSettingvalue = "Enabled";
									}
									strValue = "ExchDeskPolicyVaultCache" + index;
									break;
								// Any nonzero value counts as Enabled with Success status.
								case 25: case 97: case 98: case 1603:
									if (iSettingValue == 0)
									{
										sStatus = SdKeyValueTbl.Status.Informational;
										StrSettingvalue = "Not Enabled";
									}
									else
									{
										sStatus = SdKeyValueTbl.Status.Success;
										StrSettingvalue = "Enabled";
									}
									strValue = "ExchDeskPolicyVaultCache" + index;
									break;
								case 34:
									// The display name from the setting type table is replaced for
									// this id only, so this entry's name differs from the one
									// stored in the database.
									settingDisplayName = "Make Vault Cache available for users";
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Unchecked";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "Allow users to decide";
									}
									else
									{
										StrSettingvalue = "Automatically enable";
									}

									//Map this case to Vault Cache tab.
									strValue = "ExchDeskPolicyVaultCache" + index;
									break;
								case 40:
									// Numeric settings like this one append a fixed unit to the
									// raw value without conversion; for example, 500 becomes "500
									// MB".
									StrSettingvalue = iSettingValue + " MB"; 
									//Map this case to Vault Cache tab.
									strValue = "ExchDeskPolicyVaultCache" + index;
									break;
								case 61:
									// For example, 10 becomes "10 %".
									StrSettingvalue = iSettingValue + " %"; 
									//Map this case to Vault Cache tab.
									strValue = "ExchDeskPolicyVaultCache" + index;
									break;
								// 0 and 1 get Informational and Success; any other value keeps
								// Unknown.
								case 807:
									if (iSettingValue == 0)
									{
										sStatus = SdKeyValueTbl.Status.Informational; 
										StrSettingvalue = "Do not store any items in cache";
									}
									else if (iSettingValue == 1)
									{
										sStatus = SdKeyValueTbl.Status.Success; 
										StrSettingvalue =  "Store all items";
									}
									else
									{
										StrSettingvalue = "Store only items that user opens";
									}
									strValue = "ExchDeskPolicyVaultCache" + index;
									break;
								// From here up to id 91 the ids are grouped under the advanced
								// Outlook key; zero is Informational, and any nonzero value shows
								// On with Unknown status.
								case 3: case 6: case 54:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Off";
										sStatus = SdKeyValueTbl.Status.Informational;
									}
									else
									{
										StrSettingvalue = "On";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 8:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Separate browser";
									}
									else
									{
										StrSettingvalue = "In Outlook";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 16: case 17: case 18:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Hide Tab";
									}
									else
									{
										StrSettingvalue = "Show Tab";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 20:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Do not show progress";
									}
									else if (iSettingValue == 1)
									{
										// This branch holds only the value 1, so it reads "Show
										// progress after 1 second"; re-parsing yields the same
										// number as iSettingValue.
										StrSettingvalue = "Show progress after " + int.Parse(row[3].ToString()) + " second";
									}
									else
									{
										// For example, 5 gives "Show progress after 5 seconds";
										// negative values also land here.
										StrSettingvalue = "Show progress after " + int.Parse(row[3].ToString()) + " seconds";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								// Labels are the reverse of id 8: here 0 means In Outlook.
								case 21:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "In Outlook";
									}
									else
									{
										StrSettingvalue = "Separate browser";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 51: case 52:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Shortcut";
									}
									else
									{
										StrSettingvalue = "Original";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 55:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Shortcut";
									}
									else
									{
										StrSettingvalue = "Archieved Item";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 56: case 89:
									// Minutes are shown as stored; for example, 30 becomes "30
									// mins".
									StrSettingvalue = iSettingValue + " mins";
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 57:
									StrSettingvalue = iSettingValue + " Days";
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 64:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "No refresh";
									}
									else
									{
										StrSettingvalue = "Refersh";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 69:
									// Four-way mapping in which every value above 2 gives the
									// hidden-PST label.
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Do not remove";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "emove if PST has been deleteds";
									}
									else if (iSettingValue == 2)
									{
										StrSettingvalue = "Remove if PST is read-only";
									}
									else
									{
										StrSettingvalue = "Remove if PST is hidden";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 77:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Remove entry";
									}
									else
									{
										StrSettingvalue = "Write entry";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								// Values 0 to 3 have their own labels, and any other value gives
								// the user-extensions label.
								case 79:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "None";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "Disable Vault Cache";
									}
									else if (iSettingValue == 2)
									{
										StrSettingvalue = "Disable PST Import";
									}
									else if (iSettingValue == 3)
									{
										StrSettingvalue = "Disable Vault Cache and PST Import";
									}
									else
									{
										StrSettingvalue = "Disable User Extensions";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								// Tri-state: 0 forces off, 1 forces on, and anything else keeps
								// the user's setting.
								case 83: case 84:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Force off";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "Force on";
									}
									else
									{
										StrSettingvalue = "Keep user's setting";
									}

									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 85:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Do not re-enable";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "Re-enable and tell user";
									}
									else if (iSettingValue == 2)
									{
										StrSettingvalue = "Re-enable silently";
									}
									else
									{
										StrSettingvalue = "Ask user";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 86:
									// Count with a suffix only; for example, 3 becomes "3 Times".
									StrSettingvalue = iSettingValue + " Times";
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 87:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Do not delete files";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "Delete files and tell user";
									}
									else if (iSettingValue == 2)
									{
										StrSettingvalue = "Delete files silently";
									}
									else
									{
										StrSettingvalue = "Ask user";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 90:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Use proxy";
									}
									else
									{
										StrSettingvalue = "Direct";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								case 91:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Never";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "When no Org Forms";
									}
									else if (iSettingValue == 2)
									{
										StrSettingvalue = "Always";
									}
									else
									{
										StrSettingvalue = "Delete";
									}
									strValue = "ExchDeskPolicyAdvOutlook" + index;
									break;
								// Ids from 201 up to 233 are grouped under the advanced OWA key.
								case 201: case 202: case 203: case 204:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Shortcut";
									}
									else
									{
										StrSettingvalue = "Archieved Item";
									}
									strValue = "ExchDeskPolicyAdvOWA" + index;
									break;
								// Only the OWA choice gets Success; the other choice gets
								// Informational.
								case 206:
									if (iSettingValue == 0)
									{
										sStatus = SdKeyValueTbl.Status.Informational;
										StrSettingvalue = "Enterprise Vault";
									}
									else
									{
										sStatus = SdKeyValueTbl.Status.Success;
										StrSettingvalue = "OWA";
									}
									strValue = "ExchDeskPolicyAdvOWA" + index;
									break;
								case 217: case 218: case 219: case 220:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Basic";
									}
									else
									{
										StrSettingvalue = "enhanced";
									}
									strValue = "ExchDeskPolicyAdvOWA" + index;
									break;
								case 221: case 222: case 223: case 226: case 227: case 228: case 229:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Off";
										sStatus = SdKeyValueTbl.Status.Informational;
									}
									else
									{
										StrSettingvalue = "On";
									}
									strValue = "ExchDeskPolicyAdvOWA" + index;
									break;
								case 224:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Current location";
									}
									else
									{
										StrSettingvalue = "Restored items";
									}
									strValue = "ExchDeskPolicyAdvOWA" + index;
									break;
								case 225:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Retain";
									}
									else
									{
										StrSettingvalue = "Delete";
									}
									strValue = "ExchDeskPolicyAdvOWA" + index;
									break;
								case 231:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Use proxy";
									}
									else
									{
										StrSettingvalue = "Direct";
									}
									strValue = "ExchDeskPolicyAdvOWA" + index;
									break;
								case 233:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Allow";
									}
									else
									{
										StrSettingvalue = "Hidr";
									}
									strValue = "ExchDeskPolicyAdvOWA" + index;
									break;
								// This stretch, up to id 800, is grouped under the advanced VC
								// key.
								case 22: case 68: case 73:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Off";
										sStatus = SdKeyValueTbl.Status.Informational;
									}
									else
									{
										StrSettingvalue = "On";
									}
									strValue = "ExchDeskPolicyAdvVC" + index;
									break;
								case 38: case 70: case 96:
									StrSettingvalue = iSettingValue + " mins";
									strValue = "ExchDeskPolicyAdvVC" + index;
									break;
								case 71:
									// For example, 250 becomes "250 MilliSeconds".
									StrSettingvalue = iSettingValue + " MilliSeconds";
									strValue = "ExchDeskPolicyAdvVC" + index;
									break;
								case 88:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Force off";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "Force on<";
									}
									else
									{
										StrSettingvalue = "Keep user's setting";
									}
									strValue = "ExchDeskPolicyAdvVC" + index;
									break;
								case 95:
									StrSettingvalue = iSettingValue + " Days";
									strValue = "ExchDeskPolicyAdvVC" + index;
									break;
								case 63:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Shortcut";
									}
									else
									{
										StrSettingvalue = "Archieved Item";
									}
									strValue = "ExchDeskPolicyAdvVC" + index;
									break;
								case 67:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Default mailbox";
									}
									else if (iSettingValue == 1)
									{
										StrSettingvalue = "All mailbox archives";
									}
									else
									{
										StrSettingvalue = "All mailbox and shared archives";
									}
									strValue = "ExchDeskPolicyAdvVC" + index;
									break;
								case 800:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "No";
									}
									else
									{
										StrSettingvalue = "Yes";
									}
									strValue = "ExchDeskPolicyAdvVC" + index;
									break;
								// Ids 19, 31, 62, 66 and 78 are the only switch cases that leave
								// the group key empty.
								case 19:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Do not apply";
									}
									else
									{
										StrSettingvalue = "Apply automatically";
									}
									strValue = "";
									break;
								case 31: case 62: case 66: case 78:
									// Raw number shown as text, as in the default case but with an
									// empty group key.
									StrSettingvalue = iSettingValue.ToString();
									strValue = "";
									break;
								// These ids share the general group with the default case, with
								// zero marked Informational.
								case 207: case 208: case 209: case 210:
								case 212: case 213: case 214: case 215:
									if (iSettingValue == 0)
									{
										StrSettingvalue = "Off";
										sStatus = SdKeyValueTbl.Status.Informational;
									}
									else
									{
										StrSettingvalue = "On";
									}
									strValue = "EVGeneral" + index;
									break;
								// Zero means Disabled with Informational status; any other value
								// is a count, so 200 becomes "200 Items".
								case 666: 
									if (iSettingValue == 0)
									{
										sStatus = SdKeyValueTbl.Status.Informational; 
										StrSettingvalue = "Disabled";
									}
									else
									{
										StrSettingvalue = int.Parse(row[3].ToString()) + " Items";
									}

									strValue = "ExchDeskPolicyAdvVirVault" + index;
									break;
								// Same pattern with a size; for example, 100 becomes "100 MB".
								case 667:
									if (iSettingValue == 0)
									{
										sStatus = SdKeyValueTbl.Status.Informational; 
										StrSettingvalue = "Disabled";
									}
									else
									{
										StrSettingvalue = int.Parse(row[3].ToString()) + " MB";
									}
									strValue = "ExchDeskPolicyAdvVirVault" + index;
									break;
								// Ids from 666 to 1607 in this stretch are grouped under the
								// advanced VirVault key, except 1603, which is mapped with the
								// vault cache ids above.
								case 801: 
								case 802:
								case 803:
								case 1600:
									StrSettingvalue = iSettingValue + " MB";
									strValue = "ExchDeskPolicyAdvVirVault" + index;
									break;
								case 804:
									StrSettingvalue = iSettingValue + " Requests";
									strValue = "ExchDeskPolicyAdvVirVault" + index;
									break;
								case 805:
								case 806: 
								case 808:
									StrSettingvalue = iSettingValue + " Times";
									strValue = "ExchDeskPolicyAdvVirVault" + index;
									break;
								case 1601: case 1602: 
								case 1604:
								case 1605: case 1606:
									if (iSettingValue == 0)
									{
										StrSettingvalue =  "No";
									}
									else 
									{
										StrSettingvalue = "Yes";
									}
									strValue = "ExchDeskPolicyAdvVirVault" + index;
									break;
								// 0 is Informational, 1 is Success and any other value keeps
								// Unknown.
								case 1607:
									if (iSettingValue == 0)
									{
										sStatus = SdKeyValueTbl.Status.Informational; 
										StrSettingvalue = "Never show content";
									}
									else if (iSettingValue == 1)
									{
										sStatus = SdKeyValueTbl.Status.Success; 
										StrSettingvalue = "When in Vault Cache";
									}
									else
									{
										StrSettingvalue = "Always show content";
									}
									strValue = "ExchDeskPolicyAdvVirVault" + index;
									break;
								// Any id not listed keeps its raw number under the general key
								// with Unknown status, so unlisted setting ids still appear.
								default:
									//Part of advanced setting contains which will not use any other than default just set as it is.
									StrSettingvalue = iSettingValue.ToString(); 
									strValue = "EVGeneral" + index;
									break;
							}
						}
						catch (Exception)
						{
							// Reached when any step in the try throws; the group key keeps the
							// value it had at that point, so a parse failure writes under an empty
							// key.
							StrSettingvalue = "Not Set";
							sStatus = SdKeyValueTbl.Status.Informational;
						}
					}
					else
					{
						//settingDataType 1 - Get Customized value for claues and 0 for default Policy ootinons.
						StrSettingvalue = row[4].ToString();
						// An empty text column, including a database null, which ToString turns
						// into an empty string, is shown as Not Set.
						if (string.IsNullOrEmpty(StrSettingvalue))
						{
							StrSettingvalue = "Not Set";
						}

						/* This is the behavior of settings, there are some customize settings 
						 * where we need to give some default values.
						 */
						int iAdvanceSettingId = (int)row[2];
						// In this branch only the group key depends on the id, and the status
						// stays Unknown for every setting.
						if (iAdvanceSettingId == 2 || iAdvanceSettingId == 4 || iAdvanceSettingId == 5 ||
							iAdvanceSettingId == 7 || iAdvanceSettingId == 80 || iAdvanceSettingId == 81 ||
							iAdvanceSettingId == 82)
						{
							strValue = "ExchDeskPolicyAdvOutlook" + index;
						}
						else if (iAdvanceSettingId == 24 || iAdvanceSettingId == 26 || iAdvanceSettingId == 27 ||
							iAdvanceSettingId == 28 || iAdvanceSettingId == 29 || iAdvanceSettingId == 30 ||
							iAdvanceSettingId == 32 || iAdvanceSettingId == 33 || iAdvanceSettingId == 35 ||
							iAdvanceSettingId == 36 || iAdvanceSettingId == 37 || iAdvanceSettingId == 39 ||
							iAdvanceSettingId == 41 || iAdvanceSettingId == 42 || iAdvanceSettingId == 43 ||
							iAdvanceSettingId == 44 || iAdvanceSettingId == 45 || iAdvanceSettingId == 46 ||
							iAdvanceSettingId == 47 || iAdvanceSettingId == 48 || iAdvanceSettingId == 49 ||
							iAdvanceSettingId == 50 || iAdvanceSettingId == 58 || iAdvanceSettingId == 59 ||
							iAdvanceSettingId == 60 || iAdvanceSettingId == 71 || iAdvanceSettingId == 72 ||
							iAdvanceSettingId == 74 || iAdvanceSettingId == 75)
						{
							// Id 71 is also listed here; for data type 0 it is handled by the
							// switch instead, so which mapping applies depends on row[1].
							strValue = "ExchDeskPolicyAdvVC" + index;
						}
						else if (iAdvanceSettingId == 332)
						{
							strValue = "ExchDeskPolicyAdvOWA" + index;
						}
						else if (iAdvanceSettingId == 329)
						{
							//For UshowShortcuts/UseHybridSolution setting, we need to duplicate the entry.
							strValue = "ExchDeskPolicyAdvOutlook" + index;
							// Id 329 is written twice with the same name and value: here under the
							// Outlook key, and again by the write at the end of the loop under the
							// OWA key.
							new SdKeyValue("EV", strValue, settingDisplayName, StrSettingvalue, SdKeyValueTbl.Status.Unknown).Write(Db);
							strValue = "ExchDeskPolicyAdvOWA" + index;
						}
						else
						{
							// Any other id in this branch goes to the general key.
							strValue = "EVGeneral" + index;
						}

						//If the key doesn't exist.
						if ((int)row[2] == 4 && StrSettingvalue.CompareTo("Not Set") == 0 )
						{
							// Id 4 with an empty text value also gets an Informational alert under
							// the shared EVAlerts key naming the policy; the normal entry is still
							// written after it.
							new SdKeyValue("EV", "EVAlerts",
							"ExchPolicyAlert", "Exchange Policy (" + PolicyName + ") > Advanced Outlook Tab> Add server to Intranet Zone is not set", SdKeyValueTbl.Status.Informational).Write(Db);
						}
					}

					// One entry per settings row, keyed by group key and display name; for data
					// type 0 the status comes from the switch, otherwise it is Unknown.
					new SdKeyValue("EV", strValue, settingDisplayName, StrSettingvalue, sStatus).Write(Db);
				}
			}
		}
	}
}
