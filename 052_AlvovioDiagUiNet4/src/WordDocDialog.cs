using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    public partial class WordDoc : IPsWordDoc
    {
        /// <summary>
        /// Shows the dialog that makes the service's document on a background worker.
        /// </summary>
        public void Create(ProactiveService proactiveService)
        {
            new CreateWordDocVM(proactiveService).ShowDialog();
        }
    }
}
