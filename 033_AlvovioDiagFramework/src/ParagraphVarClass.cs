/*
 * Builds document tables from an object found by name through SdVarClass.Lookup. Fd3Table delays
 * filling until the first Loaded event and then calls TableLoaded once. TableVarClass fills either
 * one two-cell row per public property of the object, or, when PropertyList names a list property,
 * one row per list item with cells taken in PropertyColumnOrder. Each cell's alignment comes from
 * the table column at the same position, and a status-typed property value updates the shared
 * ElementStatus that colors cells.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Reflection;
using System.Windows;
using System.Linq;
using System.Windows.Markup.Primitives;

using Alvovio.Help;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Framework
{
    public abstract class Fd3Table : FitTable
    {
        public Fd3Table() : base()
        {
            this.Loaded += new RoutedEventHandler(Fd3Table_Loaded);
        }

        void Fd3Table_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes TableLoaded run once even if the element is loaded again.
            // FitTable's own Loaded handler, added earlier in the base constructor, runs before
            // this one on the still-empty table, so implementations call ResizeColumns after
            // filling.
            this.Loaded -= Fd3Table_Loaded;
            TableLoaded();
        }

        protected abstract void TableLoaded();
    }

    public class TableVarClass : Fd3Table
    {
        /// <summary>
        /// Source is the object name passed to SdVarClass.Lookup; PropertyList names one property
        /// of that object whose value must be an IList.
        /// </summary>
        public string Source { get; set; }
        public string PropertyList { get; set; }

        /// <summary>
        /// Property names read from each list item; one cell per name, in this order.
        /// </summary>
        public List<string> PropertyColumnOrder { get; set; }
        public ElementStatus ElementStatus { get; set; }
        public ElementHeader ElementHeader { get; set; }

        public TableVarClass() : base()
        {
            this.ElementStatus = new ElementStatus();
            this.ElementHeader = new ElementHeader();
            this.PropertyColumnOrder = new List<string>();
        }

        protected override void TableLoaded()
        {
            // Define 1 column.
            TableColumn column1 = new TableColumn();
            // Only this one column is created here; columns already present before load are kept
            // and also drive per-position alignment in CollectionTable.
            this.Columns.Add(column1);

            // Add a row group in which the data rows will go
            this.RowGroups.Add(new TableRowGroup());

            using (DbLang d = App.Current.Sdb.OpenDbLang())
            {
                try
                {
                    // No list property named, so every public property of the object is listed; a
                    // null value is shown as empty text.
                    if (String.IsNullOrEmpty(this.PropertyList))
                    {
                        object varclass = SdVarClass.Lookup(d, new ObjectName(this.Source), App.Current.ExecutionDir);

                        foreach (PropertyInfo pi in varclass.GetType().GetProperties())
                        {
                            System.Windows.Documents.TableRow r = new System.Windows.Documents.TableRow();
                            r.Cells.Add(new TableCell(new Paragraph(new Run(pi.Name))));
                            r.Cells.Add(new TableCell(new Paragraph(new Run(Convert.ToString(pi.GetValue(varclass, null))))));
                            this.RowGroups[0].Rows.Add(r);
                        }
                    }
                    else
                    {
                        CollectionTable(d);
                    }
                }
                catch (System.NullReferenceException)
                {
                }
                catch(Exception e)
                {
                   Alvovio.Diag.Framework.SdMessageBox.Show("TableVarClass exception: " + e.ToString());
                }
            }

            // Runs after the database handle is released and also after caught exceptions, sizing
            // whatever rows were added.
            ResizeColumns();
        }

        private void CollectionTable(DbLang dbLang)
        {
            try
            {
                // A null object or an unknown property name leads to a NullReferenceException that
                // is swallowed below, leaving the table without rows; a property value that is not
                // an IList throws InvalidCastException, which is reported.
                object varclass = SdVarClass.Lookup(dbLang, new ObjectName(this.Source), App.Current.ExecutionDir);

                PropertyInfo property = varclass.GetType().GetProperty(this.PropertyList);
                System.Collections.IList listProperty = (System.Collections.IList)property.GetValue(varclass, null);

                // The header goes in before any item rows so it stays first.
                if (this.ElementHeader.IsHeaderDisplayed)
                {
                    this.ElementHeader.AddHeader(this.RowGroups);
                }

                foreach (object pointer in listProperty)
                {
                    System.Windows.Documents.TableRow row = new System.Windows.Documents.TableRow();
                    // counter rises only when a cell is actually added, because a failing property
                    // read skips the increment; with order A, B, C and B missing, A takes column
                    // 0's alignment and C takes column 1's.
                    int counter = 0;
                    foreach (string s_pointer in this.PropertyColumnOrder)
                    {
                        try
                        {

                            PropertyInfo pi = pointer.GetType().GetProperty(s_pointer);
                            object valueProperty = pi.GetValue(pointer, null);
                            Run r = null;

                            if (valueProperty != null)
                            {
                                // First we check if the ElementStatus is set.
                                if (valueProperty.GetType().Equals(typeof(SdRptTbl.StatusType)))
                                {
                                    // A status-typed value sets the shared status that colors this
                                    // cell and every later cell, including those in following
                                    // rows, until another status value is read; cells already
                                    // added keep their earlier color.
                                    this.ElementStatus.Status = (SdRptTbl.StatusType)valueProperty;
                                }
                                // Every non-null value, the status included, is shown through
                                // DbLang.Text of its string form.
                                valueProperty = dbLang.Text(valueProperty.ToString());
                                r = new Run(valueProperty.ToString());
                            }
                            else
                            {
                                r = new Run(String.Empty);
                            }
                            Paragraph p = new Paragraph(r);

                            // Handle Column Format
                            if (counter < this.Columns.Count)
                            {
                                // Alignment comes from the column at the same position; cells past
                                // the last column keep the default alignment.
                                TableColumn c = this.Columns[counter];
                                // Only the dependency properties that MarkupWriter would serialize
                                // for the column are listed, so TextAlignment is found only when
                                // it was set on that column.
                                List<DependencyProperty> listDepProp = this.GetDependencyProperties(c);

                                DependencyProperty depTextAlignment = listDepProp.Find(p1 => p1.Name.Equals("TextAlignment"));

                                if (depTextAlignment != null)
                                {
                                    p.TextAlignment = (TextAlignment)c.GetValue(depTextAlignment);
                                }
                            }

                            TableCell cell = new TableCell(p);

                            // With UseStatus off, cells stay uncolored even if a status value was
                            // read.
                            if (this.ElementStatus.UseStatus)
                            {
                                this.ElementStatus.SetColor(cell);
                            }

                            row.Cells.Add(cell);

                            counter++;
                        }
                        catch (Exception) { }
                    }

                    this.RowGroups[0].Rows.Add(row);
                }
            }
            catch (System.NullReferenceException)
            {
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.Error);
            }
        }

        /// <summary>
        /// An element can call the method to get its dependency properties.
        /// </summary>
        private List<DependencyProperty> GetDependencyProperties(object element)
        {
            List<DependencyProperty> listDependencyProperties = new List<DependencyProperty>();
            // We use the markup services
            MarkupObject markupObject = MarkupWriter.GetMarkupObjectFor(element);

            // If there are dependency properties
            if (markupObject != null)
            {
                // Properties without a DependencyProperty, such as plain CLR properties, are
                // skipped.
                foreach (MarkupProperty mp in markupObject.Properties)
                {
                    if (mp.DependencyProperty != null)
                    {
                        listDependencyProperties.Add(mp.DependencyProperty);
                    }
                }
            }

            return listDependencyProperties;
        }
    }
}
