/*
 * Presents one Disabled/Enabled combo box that drives two registry DWORDs: the SNAC Enabled value
 * held by the control itself and the NAC Enabled value held by an inner DebugRegValue. Reads
 * combine the two with a bitwise OR. Writes, pre-commit, commit and default-enable each push the
 * choice into both values, keeping the pair in step. EpSnacModel2 wraps that single control as a
 * submodel and forwards saving and loading to it.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using System.Collections.Generic; // list
using Alvovio.Diag.Framework.WinApi;
using Microsoft.Win32.SafeHandles;
using Alvovio.Diag.Os;
using System.Linq; // IEnumerable.ToArray()
using System.Text;
using U = Alvovio.Diag.Ui;
using System.Net.Sockets;

namespace Alvovio.Diag.Products
{
  // -----------------------------------------------------CONTROL_MODEL__START-----------------------------------------------//
  public class EpSnacControlModel2 : RegValueComboBox
  {
    internal const string NacKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\NAC";
    internal const string SnacKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\NAC\SNAC";

    static List<LtString> _DisplayValues = new List<LtString>
    {
        "Disabled_LT",
        "Enabled_LT"
    };

    public override int SelectedIndex
    {
      get
      {
        // E.g. SNAC 0 and NAC 1 give 1, and a stored 5 is clamped to 1.
        return ((int)(DisplayDwordValue | _EpNacModel.DisplayDwordValue)).Constrain(0, 1);// Should return 0 or 1
      }
      set
      {
        Value = value;
        _EpNacModel.Value = value;
      }
    }

    DebugRegValue _EpNacModel = new DebugRegValue("NAC", NacKey, "Enabled", RegValueKind.dword, Framework.SystemView.local, 0)
    {
      InterpretIfMissingValue = 0,
      DefaultDebugEnabledValue = 1,
    };

    public EpSnacControlModel2()
      : base("SNAC", SnacKey, "Enabled", RegValueKind.dword, Framework.SystemView.local, 0, _DisplayValues)
    {

      InterpretIfMissingValue = 0;
      DefaultDebugEnabledValue = 1;
    }

    public EpSnacControlModel2(EpSnacControlModel2 that)
      : base(that)
    {
      // The inner value is cloned so that the copy and the original do not share one NAC
      // DebugRegValue.
      _EpNacModel = that._EpNacModel.Clone() as DebugRegValue;
    }

    public override DebugOption Clone()
    {
      return new EpSnacControlModel2(this);
    }

    public override void ReadFromSystem()
    {
      base.ReadFromSystem();
      _EpNacModel.ReadFromSystem();
      // Writes the combined index back through the setter, so after a read where only one value
      // was set, e.g. SNAC 0 and NAC 1, both values hold 1 before any commit.
      SelectedIndex = SelectedIndex;
    }

    public override void SetDefaultEnabledValue()
    {
      base.SetDefaultEnabledValue();
      _EpNacModel.SetDefaultEnabledValue();
    }

    public override void Commit()
    {
      base.Commit();
      _EpNacModel.Commit();
    }

    public override void PreCommit()
    {
      base.PreCommit();
      // Copies the SNAC value into NAC right before writing, so both are committed with the same
      // value.
      _EpNacModel.Value = this.Value;
    }

    public override bool IsAtLeastDefaultEnabled
    {
      get
      {
        // These checks require both values to qualify; one enabled value alone does not count as
        // default enabled.
        return base.IsAtLeastDefaultEnabled && _EpNacModel.IsAtLeastDefaultEnabled;
      }
    }



    public override bool IsDefaultEnabled
    {
      get
      {
        return base.IsDefaultEnabled && _EpNacModel.IsDefaultEnabled;
      }
    }

    public override bool IsDebugDisabled
    {
      get
      {
        return base.IsDebugDisabled && _EpNacModel.IsDebugDisabled;
      }
    }
    public void SaveValues(Dictionary<string, object> value_list)
    {
      // Both keys receive the SNAC Value, so the saved NAC entry equals the SNAC one.
      value_list["SNAC.Enabled"] = Value;
      //SNAC & NAC debug enabled/disabled
      value_list["NAC.Enabled"] = Value;
    }

    public void LoadValues(Dictionary<string, object> value_list)
    {
      // Each key is loaded into its own value; PreCommit later copies SNAC into NAC before
      // anything is written.
      LoadValue(value_list, "SNAC.Enabled");                        //loading value
      _EpNacModel.LoadValue(value_list, "NAC.Enabled");             //loading value
    }
  }

  // ------------------------------------------------------MODEL START-------------------------------------------///

  public class EpSnacModel2 : DebugSubmodel
  {
    public bool IsPresent
    {
      // True only when the local release compares below the 12.0 release constant in the
      // MajorRelease ordering.
      get { return (EPClient.Local.MajorRelease < EPClient.MajorRelease.SEP_12_0); }
    }

    public DebugRegValue RegValue_SnacEnabled
    {
      get { return (Controls[0] as DebugRegValue); }
    }

    public EpSnacModel2()
    {
      var scs = new List<DebugOption>();
      scs.Add(new EpSnacControlModel2());
      Controls = scs;
    }

    public EpSnacModel2(EpSnacModel2 that)
      : base(that)
    { }

    public string TestValue
    {
      get
      {
        var retval = new StringBuilder();
        // A null value is shown as <d>, e.g. {SNAC:<d>}.
        retval.Append("{SNAC:" + (RegValue_SnacEnabled.Value ?? "<d>").ToString() + "}");
        return retval.ToString();
      }
    }

    /// <summary>
    /// Saving and loading both rely on Controls[0] being the EpSnacControlModel2 that the
    /// constructor adds.
    /// </summary>
    public override void SaveValues(Dictionary<string, object> value_list)
    {
      (Controls[0] as EpSnacControlModel2).SaveValues(value_list);
    }

    public override void LoadValues(Dictionary<string, object> value_list)
    {
      (Controls[0] as EpSnacControlModel2).LoadValues(value_list);
    }
  }

  // --------------------------------------------------------CONTROL MODEL ends here----------------------------//
}
