/*
 * Checks whether this client acts as a GUP and, if so, grades its configured maximum disk cache
 * size. Run reads registry values through named script items: UseMasterClient must hold DWORD 1
 * before MasterClientMaxDiskCache is read at all. IsMaxDiskCacheSizeOk then sets Status and adds a
 * row. The constructor maps each final Status to a title key.
 */
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.ScriptEngine;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
  public class RHC_GUPConfiguration : Reporter
  {
    public override string ShortName
    {
      get { return "EPClient"; }
    }

    public override CategoryType Category
    {
      get { return CategoryType.ProdConfigurations; }
    }

    public override string Overview
    {
      get { return "EPClient_RHC_GUPConfiguration_Overview_LT"; }
    }

    public override string Problem
    {
      get { return string.Empty; }
    }

    public override string TitleForReporting
    {
      get
      {
        return "Is a Group Update Provider is configured correctly to handle current content definition sizes?";
      }
    }

    public override List<RptKb> RptKbList
    {
      get
      {
        ObjectName parent = new ObjectName(this, ShortName);
        List<RptKb> list = new List<RptKb>();
        list.Add(new RptKb("EPClient_RHC_GUPConfiguration_KBTitle_LT", parent, 0, "EPClient_RHC_GUPConfiguration_KBPurpose_LT", "http://www.vendor.example/business/support/index?page=content&id=TECH228043"));
        return list;
      }
    }

    #region Constructor
    /// <summary>
    /// NotStartedYet maps to the generic title key, and the other three statuses to their outcome
    /// titles.
    /// </summary>
    public RHC_GUPConfiguration()
    {
      RptTitleList.AddRange(new RptTitle[]
      {
        new RptTitle(SdRptTbl.StatusType.Ok, "EPClient_RHC_GUPConfiguration_Title_Ok_LT"),
        new RptTitle(SdRptTbl.StatusType.Warning, "EPClient_RHC_GUPConfiguration_Title_Warning_LT"),
        new RptTitle(SdRptTbl.StatusType.Error, "EPClient_RHC_GUPConfiguration_Title_Error_LT"),
        new RptTitle(SdRptTbl.StatusType.NotStartedYet, "EPClient_RHC_GUPConfiguration_Title_LT")
      });
    }
    #endregion

    #region Run
    public override SdCmdTbl.Status Run()
    {
      ScriptItem scriptItem;
      bool isGUP = false;

      try
      {
        // If the script item is missing, isGUP stays false and Status is left unchanged, with no
        // row added.
        if (ScriptItemList.TryGetValue("UseMasterClient", out scriptItem))
        {
          // If the item is not an ScRegValue, the as cast yields null and the resulting exception
          // is caught below, which sets Status to Unknown.
          StRegValue regValue = StRegValue.Lookup(Db, (scriptItem as ScRegValue).Uid);
          if (regValue.IsPresent() && regValue.DwordValue == 1)
          {
            isGUP = true;
            AddTest(new RptTestSingleCol("IsGUP", SdRptTbl.StatusType.Ok, "EPClient_RHC_GUPConfiguration_IsGUP_Ok_LT"));
          }
          else
          {
            Status = SdRptTbl.StatusType.Unknown;
          }
        }
      }
      catch
      {
        Status = SdRptTbl.StatusType.Unknown;
      }

      try
      {
        // The cache size is only graded on a machine confirmed as a GUP.
        if ((isGUP) && (ScriptItemList.TryGetValue("MasterClientMaxDiskCache", out scriptItem)))
        {
          StRegValue regValue = StRegValue.Lookup(Db, ((scriptItem as ScRegValue).Uid));
          IsMaxDiskCacheSizeOk(regValue);
        }
      }
      catch {
        Status = SdRptTbl.StatusType.Unknown;
      }

      
      // Show is called whether or not either check succeeded.
      Show(true, "RHC_GUPConfiguration");
      return SdCmdTbl.Status.Completed;      
    }
    #endregion

    /// <summary>
    /// Values up to and including 500 are an Error, values from 501 to 2047 a Warning, and 2048 or
    /// more are Ok. For example, 1024 gives a Warning, and 500 an Error. Each message includes the
    /// value and the recommended 2048.
    /// </summary>
    void IsMaxDiskCacheSizeOk(StRegValue regValue)
    {
      const int minimumMaxDiskCacheSize = 500;
      const int recommendedMaxDiskCacheSize = 2048;

      if (regValue.DwordValue <= minimumMaxDiskCacheSize)
      {
        Status = SdRptTbl.StatusType.Error;

        AddTest(new RptTestSingleCol("IsMaxDiskCacheSizeOk", SdRptTbl.StatusType.Error,
          LtString.Format("EPClient_RHC_GUPConfiguration_IsMaxDiskCacheSizeOk_Error_LT", regValue.DwordValue, recommendedMaxDiskCacheSize)));
      }
      else if (regValue.DwordValue < recommendedMaxDiskCacheSize)
      {
        Status = SdRptTbl.StatusType.Warning;

        AddTest(new RptTestSingleCol("IsMaxDiskCacheSizeOk", SdRptTbl.StatusType.Warning,
          LtString.Format("EPClient_RHC_GUPConfiguration_IsMaxDiskCacheSizeOk_Warning_LT", regValue.DwordValue, recommendedMaxDiskCacheSize)));
      }
      else
      {
        Status = SdRptTbl.StatusType.Ok;

        AddTest(new RptTestSingleCol("IsMaxDiskCacheSizeOk", SdRptTbl.StatusType.Ok,
          LtString.Format("EPClient_RHC_GUPConfiguration_IsMaxDiskCacheSizeOk_Ok_LT", regValue.DwordValue, recommendedMaxDiskCacheSize)));
      }

    }
  }
}
