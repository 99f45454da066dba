using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    public partial class ChkPremiumAntiSpam
    {
        /// <summary>
        /// The text of the file that the script's text file item of that name collected (as
        /// AntiSpamRegistryValue names the script's registry value item).
        /// </summary>
        private string GetXmlText(string itemName)
        {
            return TextFileCollector.GetFile(Db, ((ScTextFile)ScriptItemList[itemName]).FileUID, FormatType.Text);
        }
    }
}
