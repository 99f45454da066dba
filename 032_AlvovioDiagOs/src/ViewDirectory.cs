using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Determines which directory objects are displayed in Slim Doctor
    /// </summary>
    public class ViewDirectory : ViewFiles
    {
        public string DirPath { get; set; }

        // overrides SdvView
        public override string DisplayedBy { get { return "SdvData.FileExp"; } }

        public bool DisplayIfNotPresent { get; set; }

        public ViewDirectory() : base()
        {
            Source = new ObjectName();
            // Folders are shown by default even when they are missing.
            DisplayIfNotPresent = true;
        }
    }
}
