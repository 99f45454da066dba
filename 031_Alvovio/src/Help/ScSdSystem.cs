/*
 * Describes the host system. OnPreCollect fills an SdSystem from Environment.OSVersion, the
 * configured architecture and the lsb_release description, and then derives an OsType from it. Run
 * writes within one transaction: OsInfo.Current values, architecture and time-zone variables, the
 * SdSystem rows, and then the UTC offset. The OsName and OsPlatformType properties run their
 * command once, cache a non-empty result, report failures and return null then.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using SdCmdTbl = Alvovio.Diag.Tables.SdCmdTbl;
using Alvovio.Diag.Os;

namespace Alvovio.Help
{
namespace DC
{
public class ScSdSystem : MultiThreadCollector
{
    private SdSystem _SdSystem;
    private string   _OsType;
    private string   _OsName;

    #region MULTITHREAD API
    public override void OnPreCollect()
    {
        
        Console.WriteLine("PreCollecting information on System architecture...");
        _SdSystem = new SdSystem();
        _SdSystem.Platform = System.Environment.OSVersion.Platform;
        _SdSystem.ServicePack = System.Environment.OSVersion.ServicePack;
        _SdSystem.VersionString = System.Environment.OSVersion.VersionString;
        _SdSystem.Architecture = Help.Globals.BrileRoProperties.Current.Architecture;
        // Name and ProductName get the same description, and SetOsType must follow because it
        // reads ProductName.
        _SdSystem.Name = OsName;
        _SdSystem.ProductName = OsName;
        SetOsType();
    }

    public override SdCmdTbl.Status Run()
    {
        Console.WriteLine("Collecting information on System architecture...");
        Sql.TransactionBegin(Db);
        Write();
        // The offset is taken for the current instant, e.g. UTC+2 gives 7200 and UTC-5 gives
        // -18000.
        long offsetSeconds = (long)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalSeconds;
        DbVar.Set<long>(Db, "LocalTimeSecondsOffsetFromUtc", offsetSeconds, new ObjectName());
        Sql.TransactionEnd(Db);
        return SdCmdTbl.Status.Done;

    }
    #endregion

    #region PRIVATE METHODS
    private void Write()
    {
        ObjectName source = new ObjectName(this);

        OsInfo.Current.OsName         = OsName;
        OsInfo.Current.OsPlatformType = OsPlatformType;
        // Removes any leading or trailing lowercase 'n' characters from the architecture's enum
        // name.
        OsInfo.Current.OsArch         = _SdSystem.Architecture.ToString().Trim('n');
        OsInfo.Current.OsType         = _SdSystem.OsType.ToString();

        DbVar.Set<int>(Db, "Architecture.Os", (int)_SdSystem.Architecture       , source);

        DbVar vars = new DbVar(Db);
        vars.Set<string>("Sd.TimeZone"      , TimeZone.CurrentTimeZone.StandardName, source);

        _SdSystem.Write(Db);
    }

    private string OsPlatformType
    {
        get
        {
            // An empty cache is retried, so a failing uname runs again on each access.
            if(!string.IsNullOrEmpty(_OsType))
            {
                return _OsType;
            }

            try
            {
                string val = NixCmd.StringOut("uname", "-s");
                _OsType = val.Trim('\n');
            }
            catch(Exception ex)
            {
                ex.ReportTo(ReportException.To.Diaglog, Db);
            }

            return _OsType;
        }
    }

    private string OsName
    {
        get
        {
            if(!string.IsNullOrEmpty(_OsName))
            {
                return _OsName;
            }

            try
            {
                string val = NixCmd.StringOut("lsb_release", "-d");
                if (!string.IsNullOrEmpty(val))
                {
                    val = val.Trim('\n');
                    // Drops everything through the first tab: "Description:\tSome Linux 1.0" gives
                    // "Some Linux 1.0"; with no tab IndexOf gives -1, and Remove(0, 0) keeps the
                    // whole string.
                    _OsName = val.Remove(0,val.IndexOf('\t') + 1);
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Diaglog, Db);
            }

            return _OsName;
        }
    }

    private void SetOsType()
    {
        // Any product that is not Red Hat Enterprise Linux gets Unknown.
        if(string.IsNullOrEmpty(_SdSystem.ProductName) || !_SdSystem.ProductName.Contains("Red Hat Enterprise Linux"))
        {
            SetLinuxOsType(SdOs.OsType.Unknown);
            return;
        }
        else
        {
            //Example product name is "Red Hat Enterprise Linux Server release 5.10 (Tikanga)"
            string[] strList        = _SdSystem.ProductName.Split(new string[]{"release "}, StringSplitOptions.RemoveEmptyEntries);
            // The comment's example splits into "Red Hat Enterprise Linux Server " and "5.10
            // (Tikanga)", which gives "Rhel510 (Tikanga)"; the ":dd" format has no effect on a
            // string argument.
            string   releaseVersion = string.Format("{0}{1:dd}", "Rhel", strList[1].Replace(".", string.Empty));
            // The first whitespace token, "Rhel510", is the enum item name looked up below.
            string[] strList2       = NixCmd.SplitOnWhitespace(releaseVersion, StringSplitOptions.RemoveEmptyEntries);
            
            try
            {
                // If no item has that name, or the lookup throws for any other reason, the catch
                // falls back to Unknown.
                SetLinuxOsType((SdOs.OsType)SdConvert.GetEnumItem(typeof(SdOs.OsType), strList2[0]));
            }
            catch(Exception)
            {
                SetLinuxOsType(SdOs.OsType.Unknown);
            }
        }
    }

    private void SetLinuxOsType(SdOs.OsType osType)
    {
        _SdSystem.OsType        = osType;
        // Keeps the string form in step with the enum value.
        _SdSystem.OsTypeStr     = _SdSystem.OsType.ToString();
    }
    #endregion
}
}

}
