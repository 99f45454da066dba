using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
  //----------------------------------------------------------------------------
  /// <summary>A collected text file to be displayed in the report</summary>
  //----------------------------------------------------------------------------
  public class ViewTextFile : ViewSingleFile, IFontForDisplay
  {
    //--------------------------------------------------------------------------------
    /// <summary>Determines if text should be converted to Unicode</summary>
    //--------------------------------------------------------------------------------
    public FormatType Format { get; set; }

    public DisplayFont DisplayFont { get; set; }

    public override string DisplayedBy { get { return "SdvData.TextFile"; } }

    public string IfNameMatches { get; set; }

    public ViewTextFile()
    {
      Source = new ObjectName();
    }

    /// <summary>
    /// With no name filter set, any file whose contents were collected matches.
    /// </summary>
    public bool Matches(FileInfo info)
    {
      if (info == null)
        return false;

      if (string.IsNullOrEmpty(IfNameMatches))
        return info.AreContentsCollected;

      // The long name and the short name are compared without regard to case. A match still needs
      // the contents to be collected.
      return (IfNameMatches.Equals(info.Name, StringComparison.InvariantCultureIgnoreCase) ||
        IfNameMatches.Equals(info.ShortName, StringComparison.InvariantCultureIgnoreCase)) &&
        info.AreContentsCollected;
    }
  }
}
