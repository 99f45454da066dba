/*
 * A file-list view whose DisplayedBy is always empty and which carries a settable Format.
 * Everything else comes from ViewFileList.
 */
using Alvovio.Diag;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    public class ViewHtmlFiles : ViewFileList
    {
        public ViewHtmlFiles()
        {

        }

        public override string DisplayedBy
        {
            get
            {
                return string.Empty;
            }
        }

        public FormatType Format { get; set; }
    }


}
