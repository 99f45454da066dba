/*
 * Adds a styled element to a proactive service flow document.
 */
using System.Windows;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public interface IFlowDocCreate
    {
        void Add(ProactiveServiceFlowDoc proactiveServiceFlowDoc, PsStyles psStyles, PsElement psElement);
    }
}
