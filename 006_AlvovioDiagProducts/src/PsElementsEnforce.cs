/*
 * Builds the fixed, ordered list of elements for the Enforce report once, and exposes it through
 * the static PsElements field. The elements are text and headings named by keys ending in _LT, one
 * role table written out in code, and tables filled either from SQL queries or from Sec tables
 * named through SqlTable. The sections run in this order: a summary of detection servers, Enforce
 * server settings, the Oracle server, detection servers, detection server findings, and an
 * appendix of database settings. The static constructor fills a local list and hands it to
 * PsElements only at the end.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products {
  public class PsElementsEnforce {
    /// <summary>
    /// Shared by every caller and filled by the static constructor before the class is first used.
    /// It is a plain mutable List, so a change made through it by one caller is seen by all others.
    /// </summary>
    public static List<PsElement> PsElements;
    /// <summary>
    /// The order of the Add calls below is the order of the elements in PsElements, so moving a
    /// call moves that element relative to its neighbours.
    /// </summary>
    static PsElementsEnforce() {
      var elements = new List<PsElement>();
      elements.Add(new PsText("EnforcePsReportName_LT", PsStyleText.TextStyleType.Heading2));
      elements.Add(new PsText("EnforcePsReportIntroduction_LT", PsStyleText.TextStyleType.Heading1));
      elements.Add(new PsText("EnforcePsReportIntroductionText_LT"));
      elements.Add(new PsTextHeader("DetectionServersAdditionalData_LT"));
      elements.Add(new PsText("CollectFromDetectionServers_LT"));
      // The WHERE clause drops servers whose MonitorName is 'Local Endpoint'. Under SQL rules a
      // NULL MonitorName also fails the != test, so those rows are dropped too. Unlike the later
      // tables, this one sets Type to DocType.Html and gives no TableName.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Type = PsElement.DocType.Html, Sql = "select MONITORNAME, HOST, DLPVERSION from Sec810_DetectionServerVersion where MonitorName != 'Local Endpoint'"});

      elements.Add(new PsTextHeader("HeaderEnforceServer_LT"));
      elements.Add(new PsTextSubheader("SubHeaderEnforceGeneralSettings_LT"));

      elements.Add(new PsText("EnforceGeneralSettings_LT"));
      // Here the source is named through SqlTable instead of a Sql query, as in several later
      // entries; TableName is set separately.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec620_GeneralSettings", TableName = "Table_4_DLP_Sec620_GeneralSettings" });

      elements.Add(new PsTextSubheader("SubHeaderEnforceUserRoles_LT"));
      elements.Add(new PsText("EnforceUserRoles_LT"));
      elements.Add(new PsTextSubheader("USERS_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec631_Users", TableName = "Table_5_DLP_Sec631_Users" });
      elements.Add(new PsText("EnforceUserRolesDefault_LT"));

      elements.Add(new PsTextSubheader("ROLES_LT"));
      // A fixed table built in code, not read from the database. It has two header keys and nine
      // rows, each pairing a role-name key with its description key. A new role needs one more
      // PsTextRow with two cells, to match the two headers.
      elements.Add(new PsTextTable() {
        LocalizeFrom = PsElement.LocalizeType.Headers,
        Headers = new PsTextCollection(new List<PsText>() {
          new PsText("EnforcePsRoleNameHeader_LT", PsStyleText.TextStyleType.Heading1),
          new PsText("Description_LT", PsStyleText.TextStyleType.Heading1)
        }),
        Rows = new PsTextRowCollection(new List<PsTextRow>() {
          new PsTextRow(new PsText("EnforcePsIsr_LT"), new PsText("EnforcePsIsrDescription_LT")),
          new PsTextRow(new PsText("EnforcePsAudit_LT"), new PsText("EnforcePsAuditDescription_LT")),
          new PsTextRow(new PsText("EnforcePsHrm_LT"), new PsText("EnforcePsHrmDescription_LT")),
          new PsTextRow(new PsText("EnforcePsReportingAndPolicyAuthoring_LT"), new PsText("EnforcePsReportingAndPolicyAuthoringDescription_LT")),
          new PsTextRow(new PsText("EnforcePsInvestigator_LT"), new PsText("EnforcePsInvestigatorDescription_LT")),
          new PsTextRow(new PsText("EnforcePsExec_LT"), new PsText("EnforcePsExecDescription_LT")),
          new PsTextRow(new PsText("EnforcePsISM_LT"), new PsText("EnforcePsISMDescription_LT")),
          new PsTextRow(new PsText("EnforcePsSysAdmin_LT"), new PsText("EnforcePsSysAdminDescription_LT")),
          new PsTextRow(new PsText("EnforcePsCustom_LT"), new PsText("EnforcePsCustomDescription_LT")),
        }),
      });

      elements.Add(new PsTextSubheader("SubHeaderEnforcePolicyGroup_LT"));

      elements.Add(new PsText("EnforcePolicyGroups_LT"));
      // The aliases rename POLICYGROUPNAME and DESCRIPTION to USERS and ROLES in the result set;
      // the source columns themselves are unchanged.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select POLICYGROUPNAME as USERS, DESCRIPTION as ROLES from Sec650_PolicyGroups", TableName = "Table_7_DLP_Sec650_PolicyGroups" });

      elements.Add(new PsTextSubheader("SubHeaderEnforcePolicies_LT"));

      elements.Add(new PsText("EnforcePolicies_LT"));
      elements.Add(new PsText("EnforceActivePolicyList_LT"));
      // The CASE writes 'Yes_LT' when ALLMONITORSFLAG is 1 and 'No_LT' for any other value. A NULL
      // flag also falls to ELSE, so 0 and NULL both show 'No_LT'. The third column carries no
      // alias.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select POLICYGROUPNAME, POLICYNAME, CASE when ALLMONITORSFLAG = 1 THEN 'Yes_LT' ELSE 'No_LT' END from Sec660_PolicyList where ACTIVESTATUS = 'yes'", TableName = "Table_8_DLP_Sec660_PolicyList" });
      elements.Add(new PsText("EnforceInActivePolicyList_LT"));
      // Only rows whose ACTIVESTATUS equals 'yes' or 'no' reach one of the two policy lists; a row
      // with any other status, or NULL, appears in neither.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select POLICYGROUPNAME, POLICYNAME, CASE when ALLMONITORSFLAG = 1 THEN 'Yes_LT' ELSE 'No_LT' END from Sec660_PolicyList where ACTIVESTATUS = 'no'", TableName = "Table_9_DLP_Sec660_PolicyList" });

      elements.Add(new PsTextSubheader("SubHeaderResponseRules_LT"));
      elements.Add(new PsText("ResponseRulesDetails_LT"));
      // Response rules are split by TYPE between this table ('automatic') and the next one
      // ('smart'); a rule of any other TYPE is listed in neither.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select RESPONSERULENAME, DESCRIPTION from Sec671_ResponseRuleDetail where TYPE = 'automatic'", TableName = "Table_10_DLP_Sec671_ResponseRuleDetail" });

      elements.Add(new PsText("SmartResponseRulesDetails_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select RESPONSERULENAME, DESCRIPTION from Sec671_ResponseRuleDetail where TYPE = 'smart'", TableName = "Table_11_DLP_Sec671_ResponseRuleDetail" });

      elements.Add(new PsTextSubheader("SubHeaderResponseRulesInUse_LT"));
      elements.Add(new PsText("ResponseRulesInUse_LT"));
      // POLICYNAME is renamed DESCRIPTION, so the second column holds the policy that uses the
      // rule, not a text description.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select RESPONSERULENAME, POLICYNAME as DESCRIPTION from Sec672_ResponseRulesInUse", TableName = "Table_12_DLP_Sec672_ResponseRulesInUse" });

      elements.Add(new PsTextHeader("HeaderOracleServer_LT"));
      elements.Add(new PsTextSubheader("SubHeaderOracleServerVersion_LT"));
      elements.Add(new PsText("OracleServerVersion_LT"));
      // No LocalizeType argument is given and IsHeadersDisplayed is false; the table at Sec831
      // below is set up the same way.
      elements.Add(new PsSqlTable() { IsHeadersDisplayed = false, SqlTable = "Sec710_OracleVersion", TableName = "Table_13_DLP_Sec710_OracleVersion" });

      elements.Add(new PsTextSubheader("SubHeaderDatabaseInstanceInfo_LT"));
      elements.Add(new PsText("OracleDatabaseInstanceInfo_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec720_DatabaseInstanceInfo", TableName = "Table_14_DLP_Sec720_DatabaseInstanceInfo" });

      elements.Add(new PsTextHeader("HeaderDetectionServer_LT"));
      elements.Add(new PsTextSubheader("SubHeaderDetectionServer_LT"));
      elements.Add(new PsText("DetectionServerText_LT"));
      // Unlike the summary query near the top, this one has no WHERE clause, so 'Local Endpoint'
      // monitors are listed here as well.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select MONITORNAME, HOST, DLPVERSION from Sec810_DetectionServerVersion", TableName = "Table_200_DLP_Sec810_DetectionServerVersion" });
      elements.Add(new PsTextSubheader("SubHeaderDetectionServerType_LT"));
      elements.Add(new PsText("DetectionServerTypeText_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select MONITORNAME, CHANNELS from Sec820_BoxMonitorChannels", TableName = "Table_201_DLP_Sec810_BoxMonitorChannels" });

      elements.Add(new PsTextSubheader("SubHeaderPolicyGroupsAll_LT"));

      elements.Add(new PsText("PolicyGroupsAllText_LT"));
      elements.Add(new PsSqlTable() { IsHeadersDisplayed = false, SqlTable = "Sec831_PoliciesAssignedAllServers", TableName = "Table_202_DLP_Sec831_PoliciesAssignedAllServers" });

      elements.Add(new PsTextSubheader("SubHeaderPolicyGroupsSpecific_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec832_PoliciesAssignedtoSpecificServers", TableName = "Table_203_DLP_Sec832_PoliciesAssignedtoSpecificServers" });

      elements.Add(new PsTextSubheader("SubHeaderPolicyGroupsTargets_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec833_PoliciesAssignedtoSpecificScanTargets", TableName = "Table_204_DLP_Sec833_PoliciesAssignedtoSpecificScanTargets" });

      elements.Add(new PsTextSubheader("SubHeaderAdvancedServerSettings_LT"));
      elements.Add(new PsText("AdvancedServerSettings_LT"));
      // Reads the same source table as RPS_DetectionAdvancedSettings, but with no filter on NAME
      // and with aliases that lack the _LT suffix, so every attribute of every monitor is
      // returned.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select MONITORNAME as DlpMonitorName, NAME as DlpAttributeName, VALUE as DlpAttributeValue from  Sec840_ServerDetailInfo", TableName = "Table_204_DLP_Sec840_ServerDetailInfo" });

      elements.Add(new PsTextSubheader("SubHeaderTop10Errors_LT"));
      // The third column is MONITORNAME renamed EVENTNAME. The query has no ORDER BY or row limit,
      // so the number and order of rows are whatever the source table holds. The warnings query
      // below works the same way.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select EVENTCOUNT, EVENTCODE, MONITORNAME as EVENTNAME from Sec920_SystemErrorsEnforce90days_old", TableName = "Table_205_DLP_Sec920_SystemErrorsEnforce90days" });

      elements.Add(new PsTextSubheader("SubHeaderTop10Warnings_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select EVENTCOUNT, EVENTCODE, MONITORNAME as EVENTNAME from Sec930_SystemWarningsEnforce90days_old", TableName = "Table_206_DLP_Sec930_SystemWarningsEnforce90days" });

      elements.Add(new PsTextSubheader("SubHeaderIncidentsSortedByType_LT"));
      elements.Add(new PsText("TextIncidentsSortedByType_LT"));
      // select * takes the columns, and their order, from the source table as it is, so a column
      // added there appears here without any change to this code.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "select * from Sec960_IncidentsSortedbyType", TableName = "Table_25_DLP_Sec960_IncidentsSortedbyType" });

      elements.Add(new PsTextSubheader("SubHeaderTop10PolicyViolated_LT"));
      elements.Add(new PsText("TextTop10PolicyViolated_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec970_PoliciesViolatedLast30Days", TableName = "Table_26_DLP_Sec970_PoliciesViolatedLast30Days" });

      elements.Add(new PsTextSubheader("SubHeaderTop10NetworkPolicyViolators_LT"));
      elements.Add(new PsText("TextTop10NetworkPolicyViolators_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec981_Top10NetworkPolicyViolators30days", TableName = "Table_31_DLP_Sec981_Top10NetworkPolicyViolators30days" });
      elements.Add(new PsTextSubheader("SubHeaderTop10EndpointPolicyViolators_LT"));
      elements.Add(new PsText("TextTop10EndpointPolicyViolators_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec982_Top10EndpointPolicyViolators30days", TableName = "Table_32_DLP_Sec982_Top10EndpointPolicyViolators30days" });
      elements.Add(new PsTextSubheader("SubHeaderTop10KnownFilePolicyViolators_LT"));
      elements.Add(new PsText("TextTop10KnownFilePolicyViolators_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec983_Top10DiscoverPolicyViolatorsKnownFileOwner30days", TableName = "Table_33_DLP_Sec983_Top10DiscoverPolicyViolatorsKnownFileOwner30days" });
      elements.Add(new PsTextSubheader("SubHeaderTop10UnknownFilePolicyViolators_LT"));
      elements.Add(new PsText("TextTop10UnknownFilePolicyViolators_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec984_Top10DiscoverPolicyViolatorsUnknownFileOwner30days", TableName = "Table_34_DLP_Sec984_Top10DiscoverPolicyViolatorsUnknownFileOwner30days" });

      elements.Add(new PsTextHeader("HeaderDetectionServerFindings_LT"));
      elements.Add(new PsTextSubheader("SubHeaderTop10DetectionSystemErrors_LT"));
      // Monitor and parameter columns are renamed DETECTMONITORNAME and EVENTPARAM. As with the
      // Enforce error tables, no ORDER BY or limit is applied here.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select MONITORNAME as DETECTMONITORNAME, EVENTCOUNT, EVENTCODE, PARAM as EVENTPARAM from  Sec1120_SystemErrorsDetection30days_old", TableName = "Table_208_DLP_Sec1120_SystemErrorsDetection30days" });

      elements.Add(new PsTextSubheader("SubHeaderTop10DetectionSystemWarnings_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select MONITORNAME as DETECTMONITORNAME, EVENTCOUNT, EVENTCODE, PARAM as EVENTPARAM from  Sec1130_SystemWarningsDetection30days_old", TableName = "Table_209_DLP_Sec1130_SystemWarningsDetection30days" });

      elements.Add(new PsTextSubheader("SubHeaderTotalIncidents_LT"));
      // This entry sets both Sql and SqlTable, and both name
      // Sec1140_TotalIncidentsbyDetectionServer.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select MONITORNAME as DETECTMONITORNAME, NUM_INCIDENTS from Sec1140_TotalIncidentsbyDetectionServer", SqlTable = "Sec1140_TotalIncidentsbyDetectionServer", TableName = "Table_207_DLP_Sec1140_TotalIncidentsbyDetectionServer" });

      elements.Add(new PsTextSubheader("SubHeaderTop10DetectionPoliciesViolated_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select MONITORNAME as DlpMonitorName, POLICYNAME, NUM_INCIDENTS from Sec1150_Top10PoliciesViolatedbyDetectionServer30days", TableName = "Table_210_DLP_Sec1150_Top10PoliciesViolatedbyDetectionServer30days" });

      elements.Add(new PsTextSubheader("SubHeaderAgentsOffline_LT"));
      // Lists the monitor, agent name and last connection time as stored in the source table; no
      // date filtering happens in this query.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { Sql = "Select MONITORNAME as DlpMonitorName, AGENTNAME, LASTCONNECTIONTIME from Sec1160_AgentsOfflineGreaterThan30Days", TableName = "Table_211_DLP_Sec1160_AgentsOfflineGreaterThan30Days" });

      elements.Add(new PsTextHeader("HeaderAppendix_LT"));
      elements.Add(new PsTextSubheader("SubHeaderAttributeLookupSettings_LT"));
      // The HeaderAppendix_LT header opens the last group of entries, and each of them names its
      // source through SqlTable.
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec640_ActiveAttributeLookups", TableName = "Table_212_DLP_Sec640_ActiveAttributeLookups" });

      elements.Add(new PsTextSubheader("SubHeaderDatabaseOptions_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec1011_ecDatabaseOptions", TableName = "Table_50_DLP_Sec1011_ecDatabaseOptions" });
      elements.Add(new PsTextSubheader("SubHeaderOracleInitParameters_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec1012_OracleInitParameters", TableName = "Table_51_DLP_Sec1012_OracleInitParameters" });
      elements.Add(new PsTextSubheader("SubHeaderTablespaceStorageConfig_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec1021_TablespaceStorageConfiguration", TableName = "MultipleTable_52_DLP_Sec1021_TablespaceStorageConfiguration" });
      elements.Add(new PsTextSubheader("SubHeaderTablespaceDataFileSize_LT"));
      elements.Add(new PsSqlTable(PsElement.LocalizeType.Headers) { SqlTable = "Sec1022_TablespaceDatafileSize", TableName = "MultipleTable_53_DLP_Sec1022_TablespaceDatafileSize" });
      
      // Assigned only after the last Add, so the field never holds a partly built list.
      PsElements = elements;
    }
  }
}
