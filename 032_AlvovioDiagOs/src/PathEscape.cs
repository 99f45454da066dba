/*
 * Holds a pair of strings, OldValue and NewValue, set together by the constructor and changeable
 * afterwards.
 */
using System;

namespace Alvovio.Diag.Os {
  public class PathEscape {
    #region Constructor

    public PathEscape(String oldValue, String newValue) {
      OldValue = oldValue;
      NewValue = newValue;
    }

    #endregion

    #region Public Instance Properties

    public String OldValue { get; set; }
    public String NewValue { get; set; }

    #endregion
  }
}
