/*
 * Reports whether the Windows firewall's current profile leaves inbound TCP ports 139 and 445
 * open, as a set of single-column test rows. Run calls CheckStatus, which looks up the firewall
 * record in Db; when there is no record or no current profile, it adds one SD_OK row and stops.
 * Otherwise CheckPortStatus queries the open-ports table for each port and maps its enabled flag
 * and scope to a ScopeStatus. A chain of cases turns the profile flags and the two scopes into
 * five statuses, where errors become warnings on Win2003 or WinXP when "EPClient" is installed.
 * GetStatusString then builds the text for each port row.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;
using System.Security.Principal;

namespace Alvovio.Diag.Products
{
/// <summary>
/// Microsoft Firewall TCP port 139 and 445 Reporter
/// </summary>
public class RPI_ChkMSFirewallPorts : Alvovio.Diag.Framework.ParameterizedReporter
{
    /// <summary>
    /// Constructor
    /// </summary>
    public RPI_ChkMSFirewallPorts()
    {
        SetCategory = Alvovio.Diag.Database.ProdScan.CategoryType.ProdIssues;
        
        // The setter is private and is assigned only here, so the {0} argument of Overview is
        // always empty.
        this.FullName = "";
    }

    #region Private Variables
    //-----------------------------------------------------------------------------
    // REQUIRED METHODS
    // Alvovio.Diag.Framework.ReporterEx
    //-----------------------------------------------------------------------------
    protected override string ReportName
	{
		get { return "RptMSFirewallPorts"; }
	}

    public override string Overview
    {
        // Returns a pipe-delimited string made of a text key and then its argument, the same shape
        // GetStatusString uses for port numbers.
        get { return String.Format( "| RptMSFirewallPorts_Overview_LT|{0}", FullName);  }
    }



    /// <summary>
    /// Title for when the report with reporter is displayed.
    /// </summary>
    public override string TitleForReporting
    {
		get { return "Check if the Microsoft Firewall is blocking TCP port 139 or 445"; }
	}

    /// <summary>
    /// Title
    /// </summary>
    public override string Title
    {
        get 
        {
			// Any status other than SD_OK or SD_WARNING, SD_NA included, selects the error title.
			if (this.Status == Alvovio.Diag.Tables.SdRptTbl.StatusType.SD_OK)
				return "RptMSFirewallPorts_Title_LT";
			else if (this.Status == Alvovio.Diag.Tables.SdRptTbl.StatusType.SD_WARNING)
				return "RptMSFirewallPorts_TitleWrn_LT";
			else
				return "RptMSFirewallPorts_TitleErr_LT";
        }
    }

    /// <summary>
    /// Full name
    /// </summary>
    public string FullName
    {
        get;
        private set;
    }
	#endregion

    /// <summary>
    /// Run
    /// </summary>
    /// <returns>Returns the SdCmdTbl.Status.</returns>
    public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
    {
        // CheckStatus reports only through AddTest, and exceptions it throws are not caught here;
        // SD_COMPLETED is returned whatever was found.
        CheckStatus();

        return Alvovio.Diag.Tables.SdCmdTbl.Status.SD_COMPLETED;
    }

    #region Private Methods
    //-----------------------------------------------------------------------------
    // Implementation: Private Methods
    //-----------------------------------------------------------------------------

     /// <summary>
     /// Check windows firewall status
     /// </summary>
    private void CheckStatus()
    {
        // Null means Db holds no firewall record, which leads to the install-state branch below.
        WindowsFirewall1 winFW = WindowsFirewall1.Lookup(this.Db);
        Fw1Profile profile;
        if (winFW == null)
        {
            try
            {
                // The looked-up service is never used; only whether Lookup throws chooses between
                // the not-installed and no-service keys, and both rows are SD_OK.
                Service fwsvc = Diag.Tables.Service.Lookup(this.Db, "SharedAccess");

                AddTest(new RptTestSingleCol("MSFWInstallState", SdRptTbl.StatusType.SD_OK, "RptMSFirewallPorts_MSFWNotnstalled_LT"));
            }
            catch (Exception ex)
            {

                AddTest(new RptTestSingleCol("MSFWInstallState", SdRptTbl.StatusType.SD_OK, "RptMSFirewallPorts_MSFWNoSVC_LT"));
            }

            return;

        }
        else
        {
            // A null current profile is reported as disabled and ends the check before any port is
            // queried.
            profile = winFW.GetCurrentProfile();
            if (profile == null)
            {
                AddTest(new RptTestSingleCol("MSFWInstallState", SdRptTbl.StatusType.SD_OK, "RptMSFirewallPorts_MSFWDisabled_LT"));
                return;
            }

        }


        // Each call runs its own query; a missing row or a failed query yields Disabled, so an
        // absent port reads the same as a closed one.
        ScopeStatus port139Status = CheckPortStatus(profile, 139);
        ScopeStatus port445Status = CheckPortStatus(profile, 445);

        // The cases are tested in order: firewall off, then exceptions not allowed, then both
        // ports disabled, then 445 open to All, then 139 open to All. For example, 445 All with
        // 139 Disabled gives status_445 SD_OK and status_139 SD_NA.
        SdRptTbl.StatusType fwstate;
        SdRptTbl.StatusType fwexecstate;
        SdRptTbl.StatusType status_139, status_445, allState;

        //set status string  in general tests
        if (profile.FirewallEnabled == false)
        {
            fwstate = SdRptTbl.StatusType.SD_OK; //fw service not running
            fwexecstate = SdRptTbl.StatusType.SD_OK;
            allState = SdRptTbl.StatusType.SD_NA;
            status_139 = SdRptTbl.StatusType.SD_NA;
            status_445 = SdRptTbl.StatusType.SD_NA;
        }
        else if (profile.ExceptionsNotAllowed)
        {
            fwstate = SdRptTbl.StatusType.SD_ERROR;
            fwexecstate = SdRptTbl.StatusType.SD_NA;
            allState = SdRptTbl.StatusType.SD_ERROR;
            status_139 = SdRptTbl.StatusType.SD_NA;
            status_445 = SdRptTbl.StatusType.SD_NA;
        }
        else if (port139Status == ScopeStatus.Disabled && port445Status == ScopeStatus.Disabled)
        {
            // fwstate is an error here, yet allState stays SD_OK because exceptions are allowed.
            fwstate = SdRptTbl.StatusType.SD_ERROR;
            fwexecstate = SdRptTbl.StatusType.SD_NA;
            allState = SdRptTbl.StatusType.SD_OK;
            status_139 = SdRptTbl.StatusType.SD_ERROR;
            status_445 = SdRptTbl.StatusType.SD_ERROR;
        }
        else if (port445Status == ScopeStatus.Scope_ALL)
        {
            fwstate = SdRptTbl.StatusType.SD_OK;
            fwexecstate = SdRptTbl.StatusType.SD_NA;
            allState = SdRptTbl.StatusType.SD_OK;
            status_139 = (port139Status == ScopeStatus.Scope_ALL) ? SdRptTbl.StatusType.SD_OK : SdRptTbl.StatusType.SD_NA;
            status_445 = SdRptTbl.StatusType.SD_OK;
        }
        else if (port139Status == ScopeStatus.Scope_ALL)
        {
            fwstate = SdRptTbl.StatusType.SD_OK;
            fwexecstate = SdRptTbl.StatusType.SD_NA;
            allState = SdRptTbl.StatusType.SD_OK;
            status_139 = SdRptTbl.StatusType.SD_OK;
            // 445 cannot be Scope_ALL in this case, since the previous case would have caught it,
            // so status_445 is SD_NA.
            status_445 = (port445Status == ScopeStatus.Scope_ALL) ? SdRptTbl.StatusType.SD_OK : SdRptTbl.StatusType.SD_NA;
        }
        else //fw is enalbed
        {
            // Reached when at least one port is open but neither is open to All. For example, 139
            // Disabled with 445 LocalSubnet marks both ports SD_WARNING, even the closed one.
            fwstate = SdRptTbl.StatusType.SD_WARNING;
            fwexecstate = SdRptTbl.StatusType.SD_NA;
            allState = SdRptTbl.StatusType.SD_OK;
            status_139 = SdRptTbl.StatusType.SD_WARNING;
            status_445 = SdRptTbl.StatusType.SD_WARNING;
        }

        // The OS record is keyed by the execution directory, and the relaxing below applies only
        // to Win2003 or WinXP.
        SdSystem oStSys = DbVarClass<SdSystem>.Lookup(this.Db, Alvovio.Diag.Framework.App.Current.ExecutionDir);
        if (oStSys.OsType == SdOs.OsType.Win2003 || oStSys.OsType == SdOs.OsType.WinXP)
        {

            if (SdProd.IsInstalled(Db, "EPClient"))
            {

                // Each SD_ERROR becomes SD_WARNING. fwstate is not changed, but when it is not
                // SD_OK an extra SD_NA info row is added.
                if (fwexecstate == SdRptTbl.StatusType.SD_ERROR)
                    fwexecstate = SdRptTbl.StatusType.SD_WARNING;
                if (allState == SdRptTbl.StatusType.SD_ERROR)
                    allState = SdRptTbl.StatusType.SD_WARNING;
                if (status_139 == SdRptTbl.StatusType.SD_ERROR)
                    status_139 = SdRptTbl.StatusType.SD_WARNING;
                if (status_445 == SdRptTbl.StatusType.SD_ERROR)
                    status_445 = SdRptTbl.StatusType.SD_WARNING;

                if (fwstate != SdRptTbl.StatusType.SD_OK)
                {
                    AddTest(new RptTestSingleCol("MSFWInfo", SdRptTbl.StatusType.SD_NA, "RptMSFirewallPorts_Info_LT"));
                }
            }

        }


        //fw enabled
        if (fwexecstate == SdRptTbl.StatusType.SD_OK)
        {
            // fwexecstate is SD_OK only in the firewall-off case, so that case gets the disabled
            // text; every other case reaches the enabled text with SD_NA.
            AddTest(new RptTestSingleCol("MSFWState", fwexecstate, "RptMSFirewallPorts_MSFWDisabled_LT"));
        }
        else
        {
            AddTest(new RptTestSingleCol("MSFWState", fwexecstate, "RptMSFirewallPorts_MSFWEnabled_LT"));
        }

        //fw enabled
        if (allState == SdRptTbl.StatusType.SD_ERROR)
        {
            // allState is SD_ERROR only when exceptions are not allowed and no relaxing applied; a
            // relaxed SD_WARNING takes the else text.
            AddTest(new RptTestSingleCol("MSFWException", allState, "RptMSFirewallPorts_MSFWExecEnabled_LT"));
        }
        else
        {
            AddTest(new RptTestSingleCol("MSFWException", allState, "RptMSFirewallPorts_MSFWExecDisabled_LT"));
        }

        //check 139, 445
        AddTest(new RptTestSingleCol("MSFWPortStatus139", status_139, GetStatusString(port139Status, 139)));
        AddTest(new RptTestSingleCol("MSFWPortStatus445", status_445, GetStatusString(port445Status, 445)));

    }

    /// <summary>
    /// check if specified port is inbound disallowed by windows firewall
    /// </summary>
    /// <param name="profile">firewall object</param>
    /// <param name="portID">int</param>
    /// <returns>the scope of the port, Disabled if the port is not open</returns>
    private ScopeStatus CheckPortStatus(Fw1Profile profile, int portID)
    {
        try
        {
            // Selects Enabled and then Scope_LTHD for the given port; the row is read by index
            // below, so this field order must be kept.
            Alvovio.Diag.Framework.Sql winfwsql = new Alvovio.Diag.Framework.Sql(this.Db, WinFw1OpenPortsTbl.ToString());

            winfwsql.AddFields(WinFw1OpenPortsTbl.Enabled, WinFw1OpenPortsTbl.Scope_LTHD);
            winfwsql.Where.And(WinFw1OpenPortsTbl.Port, Alvovio.Diag.Framework.SqlWhere.Operator.Eq, portID);

            System.Data.DataTable dt = winfwsql.ExecuteRows(0);
            
            if (dt != null && dt.Rows.Count > 0)
            {

                // When several entries exist for the port, only the first row is considered.
                System.Data.DataRow dtrow = dt.Rows[0];
                // A value that is not a bool makes this cast throw, and the catch turns that into
                // Disabled.
                bool enable = (bool)dtrow[0];
                if (!enable)
                {
                    return ScopeStatus.Disabled;
                }
                // object.Equals on a string compares exactly and case-sensitively, so any other
                // text, or DBNull, falls through to Scope_Custom.
                if (dtrow[1].Equals("All"))
                {
                    return ScopeStatus.Scope_ALL;
                }
                if (dtrow[1].Equals("LocalSubnet"))
                {
                    return ScopeStatus.Scope_LocalSubNet;
                }
                return ScopeStatus.Scope_Custom;
            }

        }
        catch (Exception ex)
        {

        }

        // Reached for a null table, zero rows, or any exception in the query or the casts.
        return ScopeStatus.Disabled;
    }

  
    private string GetStatusString(ScopeStatus status, int port)
    {
        // Writes the scope name to the debug log before the text is built.
        DebugLog.Current.Write(DebugLog.EntryType.Debug, Enum.GetName(typeof(ScopeStatus), status));
  
        switch (status)
        {
            case ScopeStatus.Scope_ALL:
                return String.Format("| ScopeAll_LT|{0}", port);
                
            case ScopeStatus.Scope_LocalSubNet:
                return String.Format("| ScopeLocalSubNet_LT|{0}", port);

            case ScopeStatus.Scope_Custom:
                return String.Format("| ScopeCustom_LT|{0}", port);
         
            // Covers Disabled and any value outside the enum, reported with the closed-port key.
            default:
                return String.Format("| ScopeClosed_LT|{0}", port);

        }

    }
    #endregion //Private methods

    private enum ScopeStatus : int
    {
        Scope_ALL = 0,
        Scope_LocalSubNet = 1,
        Scope_Custom = 2,
        Disabled = 3,
    }
}
}
