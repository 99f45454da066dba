using System.Linq;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// A file type offered by the open and save dialogs: its description and its patterns.
    /// </summary>
    public class SaveFormat
    {
        public string Description { get; private set; }
        public string Pattern { get; private set; }

        public SaveFormat(string description, string pattern)
        {
            Description = description;
            Pattern = pattern;
        }

        /// <summary>
        /// The Filter string of a file dialog: "Description (pattern)|pattern" for each format.
        /// </summary>
        public static string FilterString(params SaveFormat[] formats)
        {
            return string.Join("|", formats.Select(f => f.Description + " (" + f.Pattern + ")|" + f.Pattern));
        }
    }

    public static class SaveFormats
    {
        public static readonly SaveFormat AllFiles = new SaveFormat("All files", "*.*");
        public static readonly SaveFormat WordDoc = new SaveFormat("Word documents", "*.docx");
        public static readonly SaveFormat SdbzOrSdDb = new SaveFormat("Reports", "*.sdbz;*.SdDb");
    }
}
