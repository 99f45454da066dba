using Alvovio.Diag.Framework;

namespace Alvovio.Help.DC
{
  /// <summary>
  /// Checks for an update of the initial data. This base has no update source, so the check ends at
  /// once and applies nothing; a platform's patcher registered in its place does the download.
  /// </summary>
  public class InitialDataPatcher
  {
    /// <summary>abort (the NoUpdate option) asks for no check at all.</summary>
    public virtual void BeginUpdateCheck(string url, bool abort)
    {
    }

    /// <summary>True once the check has finished within timeoutMs.</summary>
    public virtual bool WaitForUpdateCheckToFinish(int timeoutMs)
    {
      return true;
    }

    /// <summary>True when an update was applied to db.</summary>
    public virtual bool ApplyUpdate(Db db)
    {
      return false;
    }
  }
}
