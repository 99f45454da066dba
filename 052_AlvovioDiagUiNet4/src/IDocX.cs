/*
 * Defines a hook that applies changes to a DocX document for a given PsElement.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
	interface IDocX
	{
		void Modify(Novacode.DocX docX, PsElement psElement);
	}
}
