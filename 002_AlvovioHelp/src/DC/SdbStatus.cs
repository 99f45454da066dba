/*
 * Takes the SDB's temp file name when an SDB exists; otherwise SdbFileName keeps its default.
 */
namespace Alvovio.Help.DC
{
  public class SdbStatus : Alvovio.Help.Cmds.SdbStatus
  {
    public SdbStatus()
    {
      if(DcProperties.Current.Sdb != null)
        this.SdbFileName = DcProperties.Current.Sdb.FileNameInTemp;
    }
  }
}
