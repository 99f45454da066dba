namespace Alvovio.Diag.Products
{
// Disable "Hiding without new" warning - there's nothing to hide because this should override it from ScriptCmd
#pragma warning disable 108
    public class ScParseBinaryFilesForWPPLogs :
        Diag.Os.ScBinaryFiles
    {
        /// <summary>
        /// Runs the base collection first so that Groups and ItemUIDs are filled in before the WPP
        /// log view is considered.
        /// </summary>
        protected override void PostCollect(Alvovio.Help.DC.IFileInfoCollector collector)
        {
            base.PostCollect(collector);

            // If the WPP logs collection has been collected,
            // view them up in the common "collected files" directory
            if (this.Groups.Contains("EPClient.WppLogs") && this.ItemUIDs != null && this.ItemUIDs.Count > 0)
            {
                // The view is added only when the WPP log group yielded at least one item, so an
                // empty collection adds no view.
                Diag.Os.ViewBinaryFileList viewWppLogFiles = new Diag.Os.ViewBinaryFileList();
                viewWppLogFiles.Path = @"\\\CollectedFiles_LT\WppLogs_LT";
                viewWppLogFiles.Groups.Add("EPClient.WppLogs");
                this.Views.Add(viewWppLogFiles);
            }
        }
    }
}
