/*
 * Exposes the debug action items a reporter offers for autofix.
 */
using System.Collections.Generic;

using Alvovio.Help;
namespace Alvovio.Diag.Framework
{
    public interface IReporterWithAutofixActions
	{
		ICollection <IDebugActionItem> AutofixActions {
			get;
		}

	}
}
