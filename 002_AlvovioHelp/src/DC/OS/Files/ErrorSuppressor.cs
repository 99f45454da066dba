/*
 * Default error suppressor whose disposal does nothing, so using-scopes around file work have no
 * effect here.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC.OS.Files
{
  [MultiOsClass]
  public class ErrorSuppressor : IErrorSuppressor
  {
    public ErrorSuppressor()
    {
    }

    #region IDisposable Members

    public virtual void Dispose()
    {
    }

    #endregion
  }
}
