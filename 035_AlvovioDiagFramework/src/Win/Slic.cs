using System;
using System.IO;

namespace Alvovio.Diag.Framework.Win
{
  /// <summary>
  /// The shared license folder that licensed products keep their license files (*.slf) in.
  /// </summary>
  public class Slic
  {
    /// <summary>
    /// The default license folder, or null when this machine has none.
    /// </summary>
    public static string GetDefaultDir()
    {
      string dir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Alvovio Shared"), "Licenses");
      return Directory.Exists(dir) ? dir : null;
    }
  }
}
