/*
 * Exposes one Disabled/Enabled combo box for the ExtendedDebug DWORD under a TSE key whose path
 * depends on the local release. EpTSEModel2 holds that control as its only entry and forwards
 * saving and loading to it. It also follows the linked SMCModel: while that model is Disabled,
 * this one reports Disabled and sets its control to NoChange before commit.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Os;
using Alvovio.Help;
using static Alvovio.Help.DebugOption;
using System.Collections.Generic;
using U = Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
  public class EpTSEControlModel : RegValueComboBox
  {

    const string _SmcTSEKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC\TSE";
    const string _WowSmcTSEKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Alvovio\Alvovio Endpoint Protection\SMC\TSE";

    static List<LtString> _DisplayValues = new List<LtString>
    {
        "Disabled_LT",
        "Enabled_LT"
    };

    public override int SelectedIndex
    {
      get
      {
        // Clamps the stored DWORD to 0 or 1, e.g. 3 shows as Enabled and 0 as Disabled.
        return ((int)(DisplayDwordValue | DisplayDwordValue)).Constrain(0, 1);
      }
      set
      {
        // The index is written directly as the value, so Enabled stores 1, which matches
        // DefaultDebugEnabledValue.
        Value = value;
      }
    }

    /// <summary>
    /// From the 12.1 release onward, the Wow6432Node path is used, which addresses the 32-bit
    /// registry view on 64-bit Windows; earlier releases use the native path.
    /// </summary>
    static string _TSERegPath
    {
      get
      {
        if (EPClient.Local.MajorRelease >= EPClient.MajorRelease.SEP_12_1)
        {
          return _WowSmcTSEKey;
        }
        else
        {
          return _SmcTSEKey;
        }
      }
    }

    /// <summary>
    /// _TSERegPath is evaluated in the constructor call, so the release check runs each time a
    /// control is built; a missing value is interpreted as 0.
    /// </summary>
    public EpTSEControlModel()
      : base("TSE", _TSERegPath, "ExtendedDebug", RegValueKind.dword, Framework.SystemView.local, 0, _DisplayValues)
    {
      InterpretIfMissingValue = 0;
      DefaultDebugEnabledValue = 1;
    }

    public EpTSEControlModel(EpTSEControlModel that)
      : base(that)
    { }

    public override DebugOption Clone()
    {
      return new EpTSEControlModel(this);
    }

    public override void ReadFromSystem()
    {
      base.ReadFromSystem();
    }

    public override void SetDefaultEnabledValue()
    {
      base.SetDefaultEnabledValue();
    }


    // -----------------------------INFRA_METHODS_START_HERE------------------------//

    public override void Commit()
    {
      base.Commit();
    }

    public override bool IsAtLeastDefaultEnabled
    {
      get
      {
        return base.IsAtLeastDefaultEnabled;
      }
    }



    public override bool IsDefaultEnabled
    {
      get
      {
        return base.IsDefaultEnabled;
      }
    }

    public override bool IsDebugDisabled
    {
      get
      {
        return base.IsDebugDisabled;
      }
    }
    public void SaveValues(Dictionary<string, object> value_list)
    {
      // Saved under TSE.Enabled, the same key that LoadValues reads back.
      value_list["TSE.Enabled"] = Value;
    }

    public void LoadValues(Dictionary<string, object> value_list)
    {
      LoadValue(value_list, "TSE.Enabled");
    }
  }

  // ------------------------------------------------------MODEL START-------------------------------------------///

  public class EpTSEModel2 : DebugSubmodel
  {
    public RegValueComboBox RegValue_TSEEnabled
    {
      get
      {
        // Relies on the constructor having placed the EpTSEControlModel at index 0.
        return (Controls[0] as RegValueComboBox);
      }
    }

    public EpTSEModel2()
    {
      var scs = new List<DebugOption>();
      scs.Add(new EpTSEControlModel());
      Controls = scs;
    }

    public EpTSEModel2(EpTSEModel2 that)
      : base(that)
    { }

    /// <summary>
    /// Must be set before PreCommit or Status is used, since both read its Status.
    /// </summary>
    public EpSMCModel2 SMCModel { get; set; }

    public string TestValue
    {
      get
      {
        // A null value appears as <d>, e.g. {TSE:<d>}.
        string retval = ("{TSE:" + (RegValue_TSEEnabled.Value ?? "<d>").ToString() + "}");
        return retval.ToString();
      }
    }


// -----------------------------INFRA_METHODS_START_HERE------------------------//

		public override void PreCommit()
    {
      if (SMCModel.Status == DebugStatus.Disabled)
      {
        Controls.ForEach(c => c.Value = NoChange);
      }
    }

    public override DebugStatus Status
    {
      get
      {
        if (SMCModel.Status == DebugStatus.Disabled)
          return DebugStatus.Disabled;
        else
          return base.Status;
      }
    }
    /// <summary>
    /// Casts Controls[0] to EpTSEControlModel, the only control the constructor adds.
    /// </summary>
    public override void SaveValues(Dictionary<string, object> value_list)
    {
      (Controls[0] as EpTSEControlModel).SaveValues(value_list);
    }

    public override void LoadValues(Dictionary<string, object> value_list)
    {
      (Controls[0] as EpTSEControlModel).LoadValues(value_list);
    }
  }
}
// -------------------------------------------END_EVERYTHING---------------------------------//
