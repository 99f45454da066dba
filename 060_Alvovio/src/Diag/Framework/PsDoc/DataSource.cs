/*
 * Abstract tabular source for the document model: subclasses supply the columns and rows, and the
 * XmlInclude attributes let XmlSerializer round-trip the listed subclasses through a member typed
 * as DataSource.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Xml.Serialization;
using Alvovio.Diag.Reporting;
using Alvovio.Help;

namespace Alvovio.Diag.Framework.PsDoc
{
    [Serializable]
    [XmlInclude(typeof(SqlDataSource))]
    [XmlInclude(typeof(TableDataSource))]
    [XmlInclude(typeof(FixedDataSource))]
    [XmlInclude(typeof(SqlDataSourceWithSectionLinks))]
    public abstract class DataSource
    {
        public abstract IEnumerable<DataSourceColumn> Columns { get; }

        public abstract IEnumerable<IEnumerable<object>> Rows { get; }

        /// <summary>
        /// Internal, so only this assembly can derive new sources.
        /// </summary>
        internal DataSource() 
        {
        }

        /// <summary>
        /// By default the child elements are just the columns.
        /// </summary>
        public virtual IEnumerable<Element> GetChildElements()
        {
            foreach (var col in Columns)
            {
                yield return col;
            }
        }

        internal virtual void MergeData(DataSource dataSource)
        {
        }
    }
}
