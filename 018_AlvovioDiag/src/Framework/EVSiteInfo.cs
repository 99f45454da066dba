using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Builds the table for a single site, picked by the numeric suffix after the last dot in the
    /// document name.
    /// </summary>
    public class EVSiteInfo: FlowDoc3
    {
        public override void CreateDoc()
        {
            try
            {
                var filename = FlowDocDb.Name;
                //We are trying to define here the SiteIndex.
                //The tablename which we use is Craft.0, Craft.1, etc for specific indexes, for some tables like the one we are trying to do
                //we want to add the sitename, we add that at the top... the rest of the tables need to be keyed off a common even though
                //the table names are different
                //filename comes in as tablename.extension (Craft.0.cs) - for some reason we are not going with .0 at the end, but the 0 we do go with... so we get 
                //some information from the filename that we are going to use in queries
                //eg EVServerInfo_1
                string SDLindex;
                // The text after the last '.' is the site index, for example "Craft.0" gives "0".
                SdString.BisectAtLast(filename, '.', out SDLindex);
                // A suffix that is not a number throws here, and the empty catch below then skips
                // the section silently.
                var SDLNumber = int.Parse(SDLindex);

                //Get the site name
                var SiteName = Sql.ExecuteScalar<string>(Db, string.Format("SELECT SiteName from dbo_SiteEntry where rowid = '{0}'", SDLNumber + 1));

                var MainTable = EVFlowDocUtils.CreateTable(1);
                MainTable.Style = FlowDocument.Resources["SdFontStyle"] as Style;

                // SiteName may be null if no row matches; it is still passed to the header format.
                var tr = EVFlowDocUtils.EVHeaderRow(LtString.Format("EVSiteInfoName_LT", SiteName));
                tr.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                MainTable.RowGroups[0].Rows.Add(tr);

                // Data rows use the 0-based index, while the SiteEntry lookup above uses index + 1
                // because rowid starts at 1.
                var tr1 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVSiteGen");
                MainTable.RowGroups[0].Rows.Add(tr1);


                tr = EVFlowDocUtils.EVHeaderRow(LtString.Format("IndexingTab_LT", SiteName));
                tr.Style = FlowDocument.Resources["SdBigBoldFontStyle"] as Style;
                MainTable.RowGroups[0].Rows.Add(tr);

                var tr2 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVSiteInfoIdx");
                MainTable.RowGroups[0].Rows.Add(tr2);

                tr = EVFlowDocUtils.EVSubHeaderRow("AdvancedIndexingTab_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                MainTable.RowGroups[0].Rows.Add(tr);

                var tr3 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVSiteInfoAdvIdx");
                MainTable.RowGroups[0].Rows.Add(tr3);

                tr = EVFlowDocUtils.EVSubHeaderRow("ArchiveSettinsTab_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                MainTable.RowGroups[0].Rows.Add(tr);

                var tr4 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVSiteInfoArchive");
                MainTable.RowGroups[0].Rows.Add(tr4);

                tr = EVFlowDocUtils.EVSubHeaderRow("StorageExpiryTab_LT");
                tr.Style = FlowDocument.Resources["SdBoldFontStyle"] as Style;
                MainTable.RowGroups[0].Rows.Add(tr);

                var tr5 = EVFlowDocUtils.EVDataRow(SDLNumber, "EVSiteInfoStorage");
                MainTable.RowGroups[0].Rows.Add(tr5);

                // The table is added only if every step succeeds; any exception leaves out the
                // whole site section.
                FlowDocument.Blocks.Add(MainTable);
            }
                
            catch(Exception)
            {
            }
        }
    }
}
