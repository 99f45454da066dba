using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
  //----------------------------------------------------------------------------
  /// <summary>List of collected text files to be shown in the report</summary>
  //----------------------------------------------------------------------------
  public class ViewTextFileList : ViewFileList
  {
    //--------------------------------------------------------------------------------
    /// <summary>Determines if text should be converted to Unicode</summary>
    //--------------------------------------------------------------------------------
    public FormatType Format { get; set; }

    //--------------------------------------------------------------------------------
    // Report XML only. Not used during collection
    //--------------------------------------------------------------------------------

    public override object XmlObject { get { return this; } }

    /// <summary>
    /// Assembly named in the report XML, used to resolve this view type.
    /// </summary>
    public override string XmlAssembly { get { return "FileSystem.dll"; } }

    public override string DisplayedBy { get { return "SdvData.TextFileList"; } }

    /// <summary>XML Constructor - cannot pass data elements</summary>
    public ViewTextFileList()
    {
      // The XML serializer can only use the parameterless constructor, so Source starts as an
      // empty name.
      Source = new ObjectName();
    }
  }
}
