using System.Xml;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The sites' settings, their log storage (MaxLogSize and MaxLogDays per log type) among them,
    /// from each site's metadata XML into the table SemSite (TableSemSite),
    /// which each run fills anew.
    /// </summary>
    internal static class SEPM_LogRetention
    {
        internal static void Collect(IEpSql source_db, Db dest_db)
        {
            if (dest_db.IsValidTable("SemSite"))
                Sql.DeleteRows(dest_db, "SemSite");
            foreach (SemSite site in SemSite.GetSites(source_db))
            {
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(new BasicMetadataContent(source_db).GetContent(site));
                new TableSemSite(xmldoc, site).Insert(dest_db);
            }
        }
    }
}
