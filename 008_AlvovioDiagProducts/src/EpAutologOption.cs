/*
 * Models a three-way log setting shown as a combo box whose index is the numeric value of
 * AutoLogType. Full is read from a registry value that the subclass supplies through
 * IsEnabledInRegistry. WppOnly exists only as an in-memory flag with the registry value cleared,
 * so that mode is carried out by the enable and disable actions rather than by the registry.
 * Setting Action or SelectedIndex writes the pending value and raises change notices for both
 * properties, and DebugActionsOn, DebugActionsOff and RequiresReboot each branch on the current
 * Action. SepAutologOptionModel supplies the concrete registry location and treats any nonzero
 * DWORD as enabled.
 */
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using math = System.Math;
using SDF = Alvovio.Diag.Framework;
using SO = Alvovio.Diag.Os;
using U = Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;
using System.Collections.Generic; // list
using static Alvovio.Diag.Framework.WinApi.EventTracing;

namespace Alvovio.Diag.Products
{

  public abstract class AutologOptionModel : RegValueComboBox
  {

    /// <summary>
    /// The first three members are 0, 1 and 2 and match the order of _DisplayValues; the last three
    /// are aliases, so casting index 1 gives WppOnly, the same value as Normal.
    /// </summary>
    public enum AutoLogType
    {
        Disabled,
        WppOnly,
        Full,
        Normal = WppOnly,
        OnReboot = Full,
        Off = Disabled
    }
    public override string DisplayType { get { return "ComboBoxNoLabel"; } }

    /// <summary>
    /// Passed to the base constructor as the combo box entries; their order must stay aligned with
    /// AutoLogType because SelectedIndex is a straight cast of Action.
    /// </summary>
    new static List<LtString> _DisplayValues = new List<LtString>
    {
        "Disabled_LT",
        "EPClient_WppLogging_LT",
        "EPClient_WppRebootLogging_LT"
    };

    /// <summary>
    /// Static, so every instance and clone shares one wrapper; both the enable and the disable
    /// action receive it, which lets the disable action reach the logger that the enable action
    /// produced.
    /// </summary>
    static Wrapper<WppLogger> _wpp = new Wrapper<WppLogger>();

    Framework.DebugRegValue max_filesize_value;

    public Framework.DebugRegValue MaxFilesizeValue
    {
      get { return max_filesize_value; }
      set { max_filesize_value = value; }
    }

    /// <summary>
    /// Holds the WppOnly choice, which has no registry representation of its own.
    /// </summary>
    bool _enable_wpp_now = false;

    Framework.WinApi.EventTracing.TraceLevel _log_tracelevel;

    public Framework.WinApi.EventTracing.TraceLevel LogTraceLevel
    {
      get { return _log_tracelevel; }
      set { _log_tracelevel = value; }
    }

    protected abstract bool IsEnabledInRegistry { get; }

    public AutoLogType Action
    {
      get
      {
        // The registry is checked first, so an enabled registry value reports Full even when the
        // in-memory flag is also set.
        if (IsEnabledInRegistry)
          return AutoLogType.Full;
        else if (_enable_wpp_now)
          return AutoLogType.WppOnly;
        else
          return AutoLogType.Disabled;
      }

      set
      {
        AutoLogType action = value;

        switch (action)
        {
          // The registry value is cleared before the flag is raised, so a previously written Full
          // value cannot make the getter return Full.
          case AutoLogType.WppOnly:
            SetDisabledValue();
            _enable_wpp_now = true;
            break;

          case AutoLogType.Full:
            _enable_wpp_now = false;
            Value = 1;
            break;

          // default also catches out-of-range indices, e.g. SelectedIndex = 7 casts to an
          // undefined AutoLogType and lands here as Disabled.
          case AutoLogType.Disabled:
          default:
            _enable_wpp_now = false;
            SetDisabledValue();
            break;
        }

        // Both names are raised because SelectedIndex is derived from Action, and bound views may
        // watch either one.
        OnPropertyChanged("Action");
        OnPropertyChanged("SelectedIndex");
      }
    }

    protected AutologOptionModel(string keyname,
                      string valuename,
                      Alvovio.Diag.Framework.Win.RegValueKind valuekind,
                      Alvovio.Diag.Framework.SystemView systemview,
                      object initialdisabledvalue) : base("", keyname, valuename, valuekind, systemview, initialdisabledvalue, _DisplayValues)
    {
      ToolTip = "EpClientDebugAutologTip_LT";
    }

    public override int SelectedIndex
    {
      get { return (int)Action; }
      set { Action = (AutoLogType)value; }
    }

    protected AutologOptionModel(AutologOptionModel that)
      : base(that)
    {
      _enable_wpp_now = that._enable_wpp_now;
      max_filesize_value = that.max_filesize_value;
      _log_tracelevel = that._log_tracelevel;
    }

    /// <summary>
    /// WppOnly writes the cleared registry value, so a Full value from an earlier choice does not
    /// stay in effect. Full and Disabled both write the current value.
    /// </summary>
    public override void Commit()
    {
      switch (Action)
      {
        case AutoLogType.Full:
          base.Commit();
          break;
        case AutoLogType.WppOnly:
          // WppOnly keeps the registry value cleared
          base.Commit();
          break;
        default:
          base.Commit();
          break;
      }
    }

    public override ICollection<IDebugActionItem> DebugActionsOn
    {
      get
      {
        // Only the in-memory WppOnly mode needs a runtime action; every other mode returns null
        // rather than an empty list.
        if (Action == AutoLogType.WppOnly)
        {
          var retval = new List<IDebugActionItem>();

          // CreateWppLogger is passed as a factory, so the file size and trace level are read when
          // the action builds the logger, not at this point.
          retval.Add(new DebugEnableWppAction(_wpp,
                                            CreateWppLogger,
                                            "EPClient_LT"));
          return retval;  // short circuiting return...
        }
        else
          // no debug actions to perform
          return null;
      }
    }

    public override ICollection<IDebugActionItem> DebugActionsOff
    {
      get
      {
        if (Action == AutoLogType.WppOnly)
        {
          var retval = new List<IDebugActionItem>();
          retval.Add(new DebugDisableWppAction(_wpp, "EPClient_LT"));
          return retval;  // short circuiting return...
        }
        else

          // no debug actions to perform
          return null;
      }
    }

    WppLogger CreateWppLogger()
    {
      // The DWORD size is clamped to int.MaxValue before the cast, e.g. 0xFFFFFFFF (4294967295)
      // becomes 2147483647 instead of a negative int; MaxFilesizeValue must be assigned before
      // this runs.
      return new EPWppLogger()
      {
        MaxFileSize = (int)math.Min(MaxFilesizeValue.DisplayDwordValue, int.MaxValue),
        LogTraceLevel = LogTraceLevel,
      };
    }


    public override bool RequiresReboot
    {
      get
      {
        // Only Full depends on a reboot; WppOnly is started directly through DebugActionsOn.
        return Action == AutoLogType.Full;
      }
    }

    /// <summary>
    /// A registry value change can move Action between Full and the other states, so dependents of
    /// Action and SelectedIndex are notified after the base handling.
    /// </summary>
    protected override void OnValueChanged()
    {
      base.OnValueChanged();
      OnPropertyChanged("Action");
      OnPropertyChanged("SelectedIndex");
    }
  }

  public class SepAutologOptionModel : AutologOptionModel
  {
    public SepAutologOptionModel(): base(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\DebugLogging",
                                          "Enabled",
                                          RegValueKind.dword,
                                          Framework.SystemView.both,
                                          0)
    {
      InterpretIfMissingValue = 0;                  // A "missing" registry value indicates this data is diabled
      DefaultDebugEnabledValue = NoChange;          // Provides a setting for Default action
    }

    public SepAutologOptionModel(SepAutologOptionModel that)
      : base(that)
    { }

    public override DebugOption Clone()
    {
      return new SepAutologOptionModel(this);
    }

    protected override bool IsEnabledInRegistry
    {
      get
      {       
        // Any nonzero DWORD counts as enabled, e.g. 2 gives Full just as 1 does.
        if (DisplayDwordValue == 0)
          return false;

        return true;
      }
    }

  }
  // ------------------------------------------------------EpAutologOption.cs Ends Here--------------------------------------//
}
