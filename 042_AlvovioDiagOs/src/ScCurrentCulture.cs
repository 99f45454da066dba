using System.Globalization;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Writes the culture this program runs under: its English name and ISO language.
    /// </summary>
    public class ScCurrentCulture : MultiThreadCollector
    {
        private readonly CurrentCulture _Culture = new CurrentCulture();

        public override void OnPreCollect()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            _Culture.EnglishCulture = culture.EnglishName;
            _Culture.IsoLang = culture.TwoLetterISOLanguageName;
            OsInfo.Current.OsEnglishName = _Culture.EnglishCulture;
            OsInfo.Current.OsIsoLang = _Culture.IsoLang;
        }

        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);
            _Culture.Write(Db);
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.RanOk;
        }
    }
}
