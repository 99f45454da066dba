using System.Collections.Generic;
using System.Reflection;
using System.Windows.Markup;
using System.Xaml;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// A query that reads its rows from a source database and writes them into the table
    /// DestTableName of the destination database.
    /// </summary>
    public abstract class DbQuery
    {
        public string DestTableName { get; set; }

        internal void Run(IExecuteRows source_db, Db destination_db)
        {
            RunQuery(source_db, destination_db);
        }

        protected abstract void RunQuery(IExecuteRows source_db, Db destination_db);
    }

    /// <summary>
    /// The queries of one XAML resource, run in their order.
    /// </summary>
    [ContentProperty("Queries")]
    public class DbQueryList
    {
        private readonly List<DbQuery> _Queries = new List<DbQuery>();
        public List<DbQuery> Queries { get { return _Queries; } }

        /// <summary>
        /// Reads the list from the resource resourceName embedded in the assembly assemblyName.
        /// </summary>
        public static DbQueryList LoadFromXaml(string assemblyName, string resourceName)
        {
            using (var stream = Assembly.Load(assemblyName).GetManifestResourceStream(resourceName))
                return (DbQueryList)XamlServices.Load(stream);
        }

        public void RunQueries(IExecuteRows source_db, Db destination_db)
        {
            foreach (DbQuery query in Queries)
                query.Run(source_db, destination_db);
        }
    }
}
