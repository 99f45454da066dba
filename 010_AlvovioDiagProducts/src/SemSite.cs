/*
 * Loads IDENTITY_MAP rows of type SemSite into SemSite objects. Any query or read failure is
 * swallowed, so callers get an empty or partly filled list instead of an exception.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    class SemSite
    {
        internal string Id { get; private set; }
        internal string Name { get; private set; }
        internal string Type { get; private set; }
        internal string DomainId { get; private set; }

        internal static List<SemSite> GetSites(IEpSql iEpSql)
        {
            List<SemSite> semSites = new List<SemSite>();

            try
            {
                // Column order matches the ItemArray indices used below. A database null converts
                // to an empty string through DBNull.ToString.
                var dt = iEpSql.ExecuteRows("SELECT ID,NAME,TYPE,DOMAIN_ID FROM IDENTITY_MAP WHERE TYPE = 'SemSite';");
                foreach (System.Data.DataRow row in dt.Rows)
                    semSites.Add(new SemSite() { Id = row.ItemArray[0].ToString(), Name = row.ItemArray[1].ToString(), Type = row.ItemArray[2].ToString(), DomainId = row.ItemArray[3].ToString() });
            }
            catch {}

            return semSites;
        }
    }
}
