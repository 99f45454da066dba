using System;

namespace Alvovio.Help.DC.OS.Files
{
  /// <summary>
  /// Created around calls that may raise OS error dialogs; disposing it ends the suppression.
  /// </summary>
  public interface IErrorSuppressor : IDisposable
  {
  }
}
