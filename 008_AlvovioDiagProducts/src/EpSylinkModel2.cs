/*
 * Configures a log-dump setting built from five registry-backed controls under one key: a hidden
 * string holding the dump log path, a level combo box, and three DWORD text boxes. The level
 * control treats an empty path as disabled and sets or clears the path whenever its index changes.
 * For that reason, every EpSyLinkModel2 constructor must link the level control to the path
 * control through SylinkPath. The submodel suppresses all changes while the linked SMCModel
 * reports Disabled, and on commit it records the path in the application database. Choosing a
 * level adds actions that stop and restart an external program. The accessors and Equals depend on
 * the fixed order of Controls.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Os;
using Alvovio.Help;
using static Alvovio.Help.DebugOption;
using System;
using System.Windows;
using Microsoft.Win32.SafeHandles;
using Alvovio.Diag.Framework.WinApi;
using System.IO;
using System.Linq; // IEnumerable.ToArray()
using System.Collections.Generic; // list
using U = Alvovio.Diag.Ui;
using System.Text;

namespace Alvovio.Diag.Products
{
  // ----------------------------------------------CONTROL_MODEL__START------------------------//

  public class EpSylinkLevelModel
   : RegValueComboBox
  {
    /// <summary>
    /// Index 0 is the disabled entry, and indices 1 to 4 are written directly as the level DWORD,
    /// e.g. index 3 stores 3, the entry labelled as the default.
    /// </summary>
    static List<LtString> _DisplayValues = new List<LtString>
    {
        "Disabled_LT",
        LtString.Format("NumParen_LT", 1, "Least_LT"),
        "2",
        LtString.Format("NumParen_LT", 3, "Default_LT"),
        LtString.Format("NumParen_LT", 4, "Most_LT")
    };

    /// <summary>
    /// Assigned by EpSyLinkModel2 after Controls is built; SelectedIndex, IsDebugDisabled and
    /// PreCommit dereference it, so they cannot be used before that link exists.
    /// </summary>
    internal DebugRegValue SylinkPath { get; set; } // the bool value of dumpsylink

    /// <summary>
    /// The disabled value handed to the base is NoChange, so the off state comes from the path; a
    /// missing level is interpreted as 3, and default enabling sets 4.
    /// </summary>
    public EpSylinkLevelModel()
      : base("LogLevel_LT", @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC\SYLINK\Sylink",
        "DumpSylinkLevel", RegValueKind.dword, EPClient.Local.SMCSystemView, NoChange, _DisplayValues)
    {
      InterpretIfMissingValue = 3;
      DefaultDebugEnabledValue = 4;
      ToolTip = "EpClientDebugSylinkLogLevelTip_LT";
    }

    public override int SelectedIndex
    {
      get
      {
        // An empty or null path means logging is off, whatever level is stored.
        if (string.IsNullOrEmpty(SylinkPath.DisplayStringValue))
        {
          return 0;
        }
        else
        {
          // With a path present, the level is clamped to at least 1, so a stored 0 still shows as
          // the lowest enabled entry.
          return ((int)DisplayDwordValue).Constrain(1, DisplayValues.Count);
        }
      }

      set
      {
        if (value == 0) //disabled
        {
          // Choosing 0 clears the level to null and sets the path to its disabled value, which
          // makes the getter return 0.
          Value = null;
          SylinkPath.SetDisabledValue(); // the value of SylinkPath istelf
          return;
        }

        // Any other index is stored as a uint level, and the path gets its default enabled value,
        // the timestamped log file built by EpSyLinkModel2.
        Value = (uint)value.Constrain(1, DisplayValues.Count);
        SylinkPath.SetDefaultEnabledValue();
      }
    }

    public EpSylinkLevelModel(EpSylinkLevelModel that)
      : base(that)
    { }

    public override DebugOption Clone()
    {
      return new EpSylinkLevelModel(this);
    }

    public override bool IsDebugDisabled
    {
      get
      {
        // Both the level and the path must be disabled for this control to count as
        // debug-disabled.
        return base.IsDebugDisabled && SylinkPath.IsDebugDisabled;
      }
    }
    // ----------------------------------INFRA_METHODS__START---------------------------------

    public override void PreCommit()
    {
      // A path that is already present is reset to the default enabled path before commit; with no
      // path, nothing changes.
      if (!string.IsNullOrEmpty(SylinkPath.DisplayStringValue))
      {
        SylinkPath.SetDefaultEnabledValue();
      }
    }
  }
  // ---------------------------------MODEL_clas_Start_HEre-------------------------//


  public class EpSyLinkModel2 : DebugSubmodel
  {
    /// <summary>
    /// Shared by the hidden path control and the three text boxes, which all write their values
    /// under this key.
    /// </summary>
    internal const string SylinkKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC\SYLINK\Sylink";

    /// <summary>
    /// Index 0 is the hidden path; the accessors below assume the order 0 path, 1 level, 2 damper,
    /// 3 memory change and 4 disk change, as added in the constructor.
    /// </summary>
    DebugRegValue _RegValue_DumpSylink
    {
      get { return Controls[0] as DebugRegValue; }
    }

    public EpSylinkLevelModel RegValue_SylinkLevel
    {
      get { return (Controls[1] as EpSylinkLevelModel); }
    }

    public DebugRegValue RegValue_VolatileOpStateDamper
    {
      get { return (Controls[2] as DebugRegValue); }
    }

    public DebugRegValue RegValue_VolatileOpStateMemFreeChange
    {
      get { return (Controls[3] as DebugRegValue); }
    }

    public DebugRegValue RegValue_VolatileOpStateDiskFreeChange
    {
      get { return (Controls[4] as DebugRegValue); }
    }

    public EpSMCModel2 SMCModel { get; set; }

    public EpSyLinkModel2()
    {
      // the path to the Sylink log file
      string sylogpath = null;

      // Without a known log directory, the path control's DefaultDebugEnabledValue stays null.
      if (EPClient.Local.LogDir != null)
      {
          // The file name embeds ScEnableSepDebug.Timestamp(), so each construction computes its
          // own log file name.
          sylogpath = Path.Combine(EPClient.Local.LogDir,
                               "sylink-" + ScEnableSepDebug.Timestamp() + ".log");
      }

      // The Sylink key is passed to the three text boxes as their registry key.
      var DumpSylinkPath = SylinkKey;

      var controls = new List<DebugOption>
      {
        new DebugRegValue("",
                          SylinkKey,
                          "DumpSylink",
                          RegValueKind.sz,
                          EPClient.Local.SMCSystemView,
                          Alvovio.Help.DebugOption.NoChange)
        {
          DefaultDebugEnabledValue = sylogpath,// This is a path to the sylink log
          Visible = false,                  // Do not show directly by itself
        },
        new EpSylinkLevelModel(),
        new RegValueTextBox(LtString.Format("ParameterSecs_LT", "VolatileOpStateDamper"),
                              DumpSylinkPath,
                              "VolatileOpStateDamper",                                            // Value entries: VolatileOpStateDamper
                              RegValueKind.dword, Alvovio.Diag.Framework.SystemView.local,
                              NoChange)
        {
          DefaultDebugEnabledValue = NoChange,
        },
        new RegValueTextBox(LtString.Format("ParameterPercent_LT", "VolatileOpStateMemFreeChange"),
                              DumpSylinkPath,
                              "VolatileOpStateMemFreeChange",
                              RegValueKind.dword,
                              Alvovio.Diag.Framework.SystemView.local,
                              NoChange)
        {
          DefaultDebugEnabledValue = NoChange,
        },
        new RegValueTextBox(LtString.Format("ParameterPercent_LT", "VolatileOpStateDiskFreeChange"),
                              DumpSylinkPath,
                              "VolatileOpStateDiskFreeChange",
                              RegValueKind.dword,
                              Alvovio.Diag.Framework.SystemView.local,
                              NoChange)
        {
          DefaultDebugEnabledValue = NoChange,
        }
      };

      Controls = controls;
      // The link is made after Controls is assigned, so the level control refers to the same path
      // object that is held at index 0.
      RegValue_SylinkLevel.SylinkPath = _RegValue_DumpSylink;
    }

    public override void SaveValues(Dictionary<string, object> value_list)
    {
      // Each entry is keyed by "Sylink." plus the registry value name, e.g.
      // Sylink.DumpSylinkLevel; every control must be a DebugRegValue, or the cast yields null.
      Controls.ForEach(c => value_list["Sylink." + (c as DebugRegValue).ValueName] = c.Value);
    }

    public override void LoadValues(Dictionary<string, object> value_list)
    {
      // Reads back the same keys that SaveValues writes, so the two naming schemes must stay
      // identical.
      Controls.ForEach(c => c.LoadValue(value_list, "Sylink." + (c as DebugRegValue).ValueName));
    }

    public EpSyLinkModel2(EpSyLinkModel2 that)
      : base(that)
    {
      // The copy re-links its own level control to its own path control at index 0.
      RegValue_SylinkLevel.SylinkPath = _RegValue_DumpSylink;
    }

    public bool Equals(EpSyLinkModel2 that)
    {
      // The five controls are compared in accessor order, and the first mismatch returns false.
      if (!_RegValue_DumpSylink.Equals(that._RegValue_DumpSylink))
        return false;

      if (!RegValue_SylinkLevel.Equals(that.RegValue_SylinkLevel))
        return false;

      if (!RegValue_VolatileOpStateDamper.Equals(that.RegValue_VolatileOpStateDamper))
        return false;

      if (!RegValue_VolatileOpStateMemFreeChange.Equals(that.RegValue_VolatileOpStateMemFreeChange))
        return false;

      if (!RegValue_VolatileOpStateDiskFreeChange.Equals(that.RegValue_VolatileOpStateDiskFreeChange))
        return false;

      return true;
    }

    // -----------------------------INFRA_METHODS_START_HERE------------------------//

    public override void PreCommit()
    {
      // While the SMC model is disabled, every control is set to NoChange so that none of these
      // values is written; SMCModel must be set before this runs.
      if (SMCModel.Status == DebugStatus.Disabled)
      {
        Controls.ForEach(c => c.Value = NoChange);
      }
    }


    public override void Commit(bool restoring)
    {
      // Recording is skipped on restore, when the path control is not enabled, and when no
      // database is available.
      if (!restoring)
      {
        if (_RegValue_DumpSylink != null && _RegValue_DumpSylink.IsEnabled)
        {
          var sdb = App.Current.Sdb;
          if (sdb != null)
          {
            using (var db = sdb.OpenDb())
            {
              // Stores the path under DumpSylinkLog, tied to this object's name, before
              // base.Commit runs; a null path is stored as an empty string.
              DbVar.Set(db, "DumpSylinkLog", (_RegValue_DumpSylink.Value ?? "").ToString(), new ObjectName(this));
            }
          }
        }
      }
      base.Commit(restoring);
    }

    public override DebugStatus Status
    {
      get
      {
        // A disabled SMC model overrides this submodel's own status.
        if (SMCModel.Status == DebugStatus.Disabled)
          return DebugStatus.Disabled;
        else
          return base.Status;
      }
    }

    public string TestValue
    {
      get
      {
        var retval = new StringBuilder();
        retval.Append("{Syl:" + (_RegValue_DumpSylink.Value ?? "<d>").ToString() + " Lvl:" + (RegValue_SylinkLevel.Value ?? "<d>").ToString() + " VOD:" + (RegValue_VolatileOpStateDamper.Value ?? "<d>").ToString() + " VOMFC:" + (RegValue_VolatileOpStateMemFreeChange.Value ?? "<d>").ToString() + " VODFC:" + (RegValue_VolatileOpStateDiskFreeChange.Value ?? "<d>").ToString() + "}");
        return retval.ToString();
      }
    }

    public override ICollection<IDebugActionItem> DebugActionsOn
    {
      get
      {
        // A missing control list yields null, while a list whose level is unchanged yields an
        // empty list.
        if (Controls == null)
          return null;   //because we don't actions when we don't have anything

        var retval = new List<IDebugActionItem>();

        // Actions are added only when the level holds a real value, meaning neither null nor
        // NoChange.
        if (RegValue_SylinkLevel.Value != null && RegValue_SylinkLevel.Value != NoChange)
        {
          string smcPath = GetSMCPath();

          // SymCorpUI will respawn if you stop smc so you have to stop it first.
          StartApp symcorpui = new StartApp("SymCorpUI", false);
          retval.Add(new StopApp("SymCorpUI", symcorpui));//stop symcorpui first
          // The stop command followed by the start command restarts the program in the folder that
          // GetSMCPath returns; each command recommends a reboot rather than forcing one.
          retval.Add(new DebugExecCommand(new ScExternalCmd
          {
            Name = "Stop SMC",
            ExeName = "smc.exe",
            ExePath = smcPath,
            ExeOptions = "-stop",
            RunUnrestricted = true
          }, DebugActionRebootType.Recommend));
          retval.Add(new DebugExecCommand(new ScExternalCmd
          {
            Name = "Start SMC",
            ExeName = "smc.exe",
            ExePath = smcPath,
            ExeOptions = "-start",
            RunUnrestricted = true
          }, DebugActionRebootType.Recommend));
        }

        return retval;
      }
    }

    public override ICollection<IDebugActionItem> DebugActionsOff
    {
      get
      {
        if (Controls == null)
          return null;   //because we don't actions when we don't have anything

        var retval = new List<IDebugActionItem>();

        // Turning the setting off restarts the program the same way, but it does not stop
        // SymCorpUI first.
        if (RegValue_SylinkLevel.Value != null && RegValue_SylinkLevel.Value != NoChange)
        {
          string smcPath = GetSMCPath();

          // args here are the same as above because we just want to restart SMC
          retval.Add(new DebugExecCommand(new ScExternalCmd
          {
            Name = "Stop SMC",
            ExeName = "smc.exe",
            ExePath = smcPath,
            ExeOptions = "-stop",
            RunUnrestricted = true
          }, DebugActionRebootType.Recommend));
          retval.Add(new DebugExecCommand(new ScExternalCmd
          {
            Name = "Start SMC",
            ExeName = "smc.exe",
            ExePath = smcPath,
            ExeOptions = "-start",
            RunUnrestricted = true
          }, DebugActionRebootType.Recommend));
        }

        return retval;
      }
    }

    public override bool RequiresServiceRestart(bool Restoring = false)
    {
      // Only the path control decides the result; the Restoring argument has no effect, e.g. an
      // enabled path returns true even when restoring.
      if (!_RegValue_DumpSylink.IsEnabled)
      {
        // DumpSylink is DISABLED! Don't need a restart if restoring or disabling
        return false;
      }

      return true; 
    }





    /// <summary>
    /// Gets the "installdir" for the smc.exe program.
    ///
    /// For 64-bit we use the SerSilos directory because the installdir
    /// registry value gets wacked by 12.1 build 4254.
    /// </summary>
    internal static string GetSMCPath()
    {
      string smcPath;
      // Unknown and the 12.0 release read the InstallDir entry, and every other release reads
      // SiloBaseDir; both come from Other32bitDirs.
      if ((EPClient.Local.MajorRelease == EPClient.MajorRelease.Unknown) || (EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_0))
      {
        smcPath = EPClient.Local.Other32bitDirs["EPClient.Folder.InstallDir"];
      }
      else
      {
        smcPath = EPClient.Local.Other32bitDirs["EPClient.Folder.SiloBaseDir"];
      }
      return smcPath;
    }
  }

}
