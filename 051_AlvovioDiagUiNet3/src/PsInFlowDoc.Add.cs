using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    internal abstract partial class PsInFlowDoc<T>
    {
        /// <summary>
        /// Keeps the document, styles and element for OnAdd, which writes the element.
        /// </summary>
        public void Add(ProactiveServiceFlowDoc proactiveServiceFlowDoc, PsStyles psStyles, PsElement psElement)
        {
            ProactiveServiceFlowDoc = proactiveServiceFlowDoc;
            PsStyles = psStyles;
            PsElement = (T)psElement;
            OnAdd();
        }
    }
}
