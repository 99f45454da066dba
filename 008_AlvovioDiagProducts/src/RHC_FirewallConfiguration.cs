/*
 * Reports how the Windows firewall and the product firewall are set up for management traffic, as
 * rows added through AddTest. Run calls four checks in a fixed order, because the first and third
 * set _FirewallEnabled and _SEPFirewallInstalled, and ServiceException reads both flags to pick
 * how severe a failed check is. Each check looks up WindowsFirewall1 or an MSI feature from Db and
 * catches its own failures, so one failed lookup does not stop the others. ServiceException builds
 * the list of expected exceptions from the product version and management mode, then matches each
 * one by name against the authorized applications of the current profile.
 */
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvovio.Diag.Products
{
  /// <summary>
  /// Reports whether the Windows firewall or the product firewall is configured for management communication.
  /// </summary>
  public class RHC_FirewallConfiguration : Reporter
  {
    public override string TitleForReporting
    {
      get
      {
        return "Is the Windows Firewall or Alvovio Endpoint Protection Firewall configured for management communication?";
      }
    }

    public override string ShortName
    {
      get { return "EPClient"; }
    }

    public override CategoryType Category
    {
      get { return CategoryType.SecurityStatus; }
    }

    public override string Overview
    {
      get { return "EPClient_RHC_FirewallConfiguration_Overview_LT"; }
    }

    public override string Problem
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// The title is a fixed key, unlike reporters that pick their title from the final status.
    /// </summary>
    public override string Title { get { return _Title; } }

    private string _Title = "EPClient_RHC_FirewallConfiguration_Title_LT";

    #region Private Variables

    /// <summary>
    /// Set to true only by FirewallStatus, when the current profile reports the firewall enabled.
    /// It stays false if that lookup throws, which lowers the failure severity used in
    /// ServiceException.
    /// </summary>
    private bool _FirewallEnabled = false;
    /// <summary>
    /// When true, ServiceException reports every exception row as Data, whatever the check found.
    /// </summary>
    private bool _SEPFirewallInstalled = false;

    #endregion

    #region Overridden methods

    /// <summary>
    /// A new one-entry list is built on every read of the property.
    /// </summary>
    public override List<RptKb> RptKbList
    {
      get
      {
        List<RptKb> list = new List<RptKb>();
        list.Add(NewKb("EPClient_RHC_FirewallConfiguration_KBTitle_LT", 0, "EPClient_RHC_FirewallConfiguration_KBPurpose", "TECH102803"));
        return list;
      }
    }

    /// <summary>
    /// name must equal an authorized application's Name exactly and case-sensitively, while path
    /// only has to be a case-insensitive suffix of its image file name.
    /// </summary>
    public struct Service
    {
      public Service(string n, string p)
      {
        name = n;
        path = p;
      }
      public string name;
      public string path;
    }

    #endregion

    #region Assess Area Methods

    /// <summary>
    /// The call order matters: ServiceException depends on flags set by FirewallStatus and
    /// SEPFirewallInstalled. Completed is returned even when a check failed; failures show in
    /// RunStatus or in the rows.
    /// </summary>
    public override SdCmdTbl.Status Run()
    {
      FirewallStatus();
      FirewallProfile();
      SEPFirewallInstalled();
      ServiceException();

      return SdCmdTbl.Status.Completed;
    }
    #endregion

    #region Test Methods

    /// <summary>
    /// Gets the status of the firewall (ON or OFF ).
    /// </summary>
    private void FirewallStatus()
    {
      string testKey = "FirewallStatus";

      WindowsFirewall1 fw;
      // Any exception while looking up the firewall or reading its profile is reported the same as
      // a disabled firewall, so _FirewallEnabled stays false.
      try
      {
        fw = WindowsFirewall1.Lookup(Db);
        if (fw.GetCurrentProfile().FirewallEnabled == true)
        {
          AddTest(new RptTestSingleCol(testKey, status: SdRptTbl.StatusType.Data, testTextKey: "EPClient_RHC_FirewallConfiguration_FirewallStatus_Enabled_LT"));
          _FirewallEnabled = true;
        }
        else
        {
          AddTest(new RptTestSingleCol(testKey, status: SdRptTbl.StatusType.Data, testTextKey: "EPClient_RHC_FirewallConfiguration_FirewallStatus_Disabled_LT"));
        }
      }
      catch (Exception)
      {
        AddTest(new RptTestSingleCol(testKey, status: SdRptTbl.StatusType.Data, testTextKey: "EPClient_RHC_FirewallConfiguration_FirewallStatus_Disabled_LT"));
      }

    }

    /// <summary>
    /// Lists the profile that is being used ( Domain, Standard or Current )
    /// </summary>
    private void FirewallProfile()
    {
      // If the profile type matches none of the three cases, this Unknown key is what gets
      // reported.
      string Profile = "EPClient_RHC_FirewallConfiguration_FirewallProfile_Unknown_LT";
      WindowsFirewall1 fw;

      try
      {
        fw = WindowsFirewall1.Lookup(Db);
        switch (fw.GetCurrentProfile().Type)
        {
          case WindowsFirewall.NetFwProfileType.Domain:
            Profile = "EPClient_RHC_FirewallConfiguration_FirewallProfile_Domain_LT";
            break;
          case WindowsFirewall.NetFwProfileType.Standard:
            Profile = "EPClient_RHC_FirewallConfiguration_FirewallProfile_Standard_LT";
            break;
          case WindowsFirewall.NetFwProfileType.Current:
            Profile = "EPClient_RHC_FirewallConfiguration_FirewallProfile_Current_LT";
            break;
        }

        AddTest(new RptTestSingleCol(testKey: "FirewallProfile", status: SdRptTbl.StatusType.Data, testTextKey: Profile));
      }
      catch (Exception)
      {
        // Unlike FirewallStatus, a failure here adds no row; it only marks the run as having
        // problems.
        RunStatus = SdCmdTbl.Status.RunWithProblems;
      }

    }

    /// <summary>
    /// Check to see if Alvovio Firewall is installed.
    /// </summary>
    private void SEPFirewallInstalled()
    {
      MsiFeature mFeature = new MsiFeature();
      try
      {
        mFeature = MsiFeature.Lookup(Db, "firewall");
        // Only install state 1 counts as installed. Any other state gives the False row and clears
        // the flag.
        if (mFeature.InstallStateI == 1)
        {
          _SEPFirewallInstalled = true;

          AddTest(new RptTestSingleCol(testKey: "SEPFirewallInstalled",
          status: SdRptTbl.StatusType.Ok,
          testTextKey: "EPClient_RHC_FirewallConfiguration_SEPFirewallInstalled_True_LT"));
        }
        else
        {
          _SEPFirewallInstalled = false;
          AddTest(new RptTestSingleCol(testKey: "SEPFirewallInstalled",
          status: SdRptTbl.StatusType.Data,
          testTextKey: "EPClient_RHC_FirewallConfiguration_SEPFirewallInstalled_False_LT"));
        }
      }
      catch
      {
        // If the lookup throws, the flag keeps its earlier value (false unless set before), and a
        // Neutral no-data row is added instead.
        AddTest(new RptTestSingleCol("SEPFirewallInstalled",
          SdRptTbl.StatusType.Neutral,
          testTextKey: "EPClient_RHC_FirewallConfiguration_SEPFirewallInstalled_NoData_LT"));
      }
    }

    /// <summary>
    /// 11.x has 2 application exceptions
    /// (alvovio mail and smc.exe)
    /// 12.x has only 1 application exceptions (smc.exe)
    /// For each exception: Enabled or disabled, application path correct and service scope
    /// is all.
    /// </summary>
    private void ServiceException()
    {
      SdRptTbl.StatusType status = SdRptTbl.StatusType.Ok;
      string lt = string.Empty;
      string lastSection = string.Empty;
      string testText = string.Empty;
      ManagementMode mode = new ManagementMode(this);
      WindowsFirewall1 fw = null;

      List<Service> servicesToCheck;

      try
      {
        fw = WindowsFirewall1.Lookup(Db);
      }
      catch (Exception)
      {
        AddTest(new RptTestSingleCol("WindowsFirewall1NotFound",
          SdRptTbl.StatusType.Neutral,
          "EPClient_RHC_FirewallConfiguration_FirewallStatus_NotCollected_LT"));
        return;
      }

      // This guards against a lookup that returns null without throwing, and reports it the same
      // way as a thrown lookup.
      if (fw == null)
      {
        AddTest(new RptTestSingleCol("WindowsFirewall1NotFound",
            SdRptTbl.StatusType.Neutral,
            "EPClient_RHC_FirewallConfiguration_FirewallStatus_NotCollected_LT"));
        return;
      }

      Fw1Profile profile = fw.GetCurrentProfile();

      // A missing current profile ends the check silently, without adding a row.
      if (profile == null)
        return;

      List<Fw1AuthorizedApp> authorizedApps = profile.GetAuthorizedApplications();

      if (authorizedApps == null)
      {
        AddTest(new RptTestSingleCol("WindowsFirewall1AuthAppsNotFound",
            SdRptTbl.StatusType.Neutral,
            "EPClient_RHC_FirewallConfiguration_FirewallStatus_NotCollected_LT"));
        return;
      }

      // check if product exceptions are correct.

      servicesToCheck = new List<Service>();

      // Version "11.0…" adds the email exception, and managed mode adds the SMC entry. For
      // example, an unmanaged client on version "12.1" gets an empty list, so the loops below add
      // no rows.
      SdProd prod = SdProd.Lookup(Db, "EPClient");
      if (prod.Version.StartsWith("11.0"))
      {
        servicesToCheck.Add(new Service("Alvovio Email", "ccapp.exe"));
      }
      if (mode.IsManaged)
      {
        servicesToCheck.Add(new Service("SMC Service", "smc.exe"));
      }

      // When the Windows firewall is on and the product firewall is not installed, a failed check
      // is an Error on OS major version 5 and a Warning on 6 or later. A major version below 5
      // keeps the Warning default. In every other case failures are only reported as Data.
      SdRptTbl.StatusType failureStatus = SdRptTbl.StatusType.Warning;
      if (_FirewallEnabled && !_SEPFirewallInstalled)
      {
        SdSystem system = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
        if (system.Version.Major == 5)
        {
          failureStatus = SdRptTbl.StatusType.Error;
        }
        else if(system.Version.Major >= 6)
        {
          failureStatus = SdRptTbl.StatusType.Warning;
        }
      }
      else
      {
        failureStatus = SdRptTbl.StatusType.Data;
      }

      try
      {
        // lastSection records how far the loops got, so the error log written after the catch can
        // show where an exception happened.
        lastSection = "do loop: servicesToCheck";
        foreach (Service service in servicesToCheck)
        {
          bool serviceNameFound = false;

          lastSection = "do loop: authorizedApps";
          // Every authorized application with a matching name produces its own three rows
          // (enabled, path, scope). Two entries with the same name therefore give six rows.
          foreach (Fw1AuthorizedApp authorizedApp in authorizedApps)
          {
            if (service.name.Equals(authorizedApp.Name))
            {
              serviceNameFound = true;

              lastSection = "Fw1AuthorizedApp: Check by serviceName";
              if (!authorizedApp.Enabled)
              {
                testText = LtString.Format("EPClient_RHC_FirewallConfiguration_ServiceException_Disabled_LT", service.name);
                status = failureStatus;
              }
              else
              {
                testText = LtString.Format("EPClient_RHC_FirewallConfiguration_ServiceException_Enabled_LT", service.name);
                status = SdRptTbl.StatusType.Ok;
              }
              // Once the product firewall is installed, the Windows firewall exceptions are
              // informational, so the status computed above is overridden.
              if (_SEPFirewallInstalled)
              {
                status = SdRptTbl.StatusType.Data;
              }
              AddTest(new RptTestSingleCol("ServiceException", status, testText));
              lastSection = "Fw1AuthorizedApp: Check by service path";
              // This is a suffix test, so "C:\Program Files\X\Smc.exe" matches "smc.exe". Any
              // folder ending in that file name passes.
              if (!authorizedApp.ProcessImageFileName.EndsWith(service.path, StringComparison.OrdinalIgnoreCase))
              {
                testText = LtString.Format("EPClient_RHC_FirewallConfiguration_ServiceException_Mismatch_LT",
                  authorizedApp.ProcessImageFileName, service.path);
                status = failureStatus;
              }
              else
              {
                testText = LtString.Format("EPClient_RHC_FirewallConfiguration_ServiceException_Match_LT",
                  authorizedApp.ProcessImageFileName, service.path);
                status = SdRptTbl.StatusType.Ok;
              }
              if (_SEPFirewallInstalled)
              {
                status = SdRptTbl.StatusType.Data;
              }

              AddTest(new RptTestSingleCol("ServiceException", status, testText));

              lastSection = "Fw1AuthorizedApp: Check by service scope";
              // Only scope All passes. LocalSubnet and Custom are reported with the failure
              // severity.
              switch (authorizedApp.Scope)
              {
                case WindowsFirewall.NetFwScope.All:
                  testText = LtString.Format("EPClient_RHC_FirewallConfiguration_ServiceException_CorrectScope_LT",
                    service.name);
                  status = SdRptTbl.StatusType.Ok;
                  break;
                case WindowsFirewall.NetFwScope.LocalSubnet:
                case WindowsFirewall.NetFwScope.Custom:
                  testText = LtString.Format("EPClient_RHC_FirewallConfiguration_ServiceException_IncorrectScope_LT",
                    service.name);
                  status = failureStatus;
                  break;
              }
              if (_SEPFirewallInstalled)
              {
                status = SdRptTbl.StatusType.Data;
              }
              AddTest(new RptTestSingleCol("ServiceException", status, testText));
            }
            lastSection = "do loop: authorizedApps1";
          }

          lastSection = "do loop: Exception not present";
          // A service that matched no authorized application gets a single not-found row instead
          // of the three checks.
          if (!serviceNameFound)
          {
            testText = LtString.Format("EPClient_RHC_FirewallConfiguration_ServiceException_ExceptionNotFound_LT", service.name);
            status = failureStatus;
            if (_SEPFirewallInstalled)
            {
              status = SdRptTbl.StatusType.Data;
            }
            AddTest(new RptTestSingleCol("ServiceException", status, testText));
          }
          lastSection = "do loop: authorizedApps1";
        }
      }
      catch (Exception ex)
      {
        // The message, source, stack trace, last section and last row text are gathered into lt,
        // and the run is marked as having problems.
        ex.ReportToAlvovio();
        string errorMessage = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
        lt = "Error: ServiceException handled an exception: " + errorMessage
          + Environment.NewLine + "lastSection: " + lastSection
          + Environment.NewLine + "testText: " + testText;
        RunStatus = SdCmdTbl.Status.RunWithProblems;
      }

      // lt is only filled in by the catch above, so a log entry is written only after an
      // exception.
      if (string.IsNullOrEmpty(lt) == false)
      {
        Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.ScriptError, "ServiceException: " + lt));
      }
    }
    #endregion
  }
}
