using Alvovio.Diag.Tables;

namespace Alvovio.Help.DataCollector.FileSys
{
  /// <summary>
  /// Item type under which SdGroupsTbl names a file system entry.
  /// </summary>
  public enum SectionId
  {
    FileSysDir = (int)SdGroupsTbl.ItemType.Directory
  }
}
