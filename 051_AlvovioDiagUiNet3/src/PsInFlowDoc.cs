/*
 * Turns each kind of proactive-service element into WPF flow-document blocks and appends them
 * through ProactiveServiceFlowDoc.Add. Most handlers derive from the generic PsInFlowDoc<T>, which
 * exposes the typed element, the target document and the style set, and leaves OnAdd to
 * subclasses. TableInFlowDoc<T> adds helpers that build one-column tables with header and rule
 * rows. PsTextInFlowDoc instead implements IFlowDocCreate directly and casts the element itself.
 * Style names come from PsStyles and are resolved against the document's resources, so a name with
 * no matching Style leaves the block's Style null.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using Alvovio.Diag.Framework;
using Table = System.Windows.Documents.Table;
using TableRow = System.Windows.Documents.TableRow;

namespace Alvovio.Diag.Ui.Net3
{
    internal abstract partial class PsInFlowDoc<T> : IFlowDocCreate where T : PsElement
    {
        protected T PsElement { get; private set; }
        protected ProactiveServiceFlowDoc ProactiveServiceFlowDoc { get; private set; }
        protected PsStyles PsStyles { get; private set; }

        protected abstract void OnAdd();

        /// <summary>
        /// Maps the framework's localization enum onto FlowDoc3's; any value not listed falls back
        /// to None.
        /// </summary>
        protected FlowDoc3.LocalizeType Convert(PsElement.LocalizeType localizeType)
        {
            switch (localizeType)
            {
                case Alvovio.Diag.Framework.PsElement.LocalizeType.None:
                    return FlowDoc3.LocalizeType.None;
                case Alvovio.Diag.Framework.PsElement.LocalizeType.LtString:
                    return FlowDoc3.LocalizeType.LTString;
                case Alvovio.Diag.Framework.PsElement.LocalizeType.LtFile:
                    return FlowDoc3.LocalizeType.LTFile;
                default:
                    return FlowDoc3.LocalizeType.None;       
            }
        }
    }

    internal abstract class TableInFlowDoc<T> : PsInFlowDoc<T> where T : PsElement
    {
        /// <summary>
        /// Creates col columns and exactly one row group, which callers fill through RowGroups[0].
        /// </summary>
        protected Table CreateTable(int col)
        {
            var t = new Table();
            for (var i = 0; i < col; ++i)
            {
                var column = new TableColumn {Width = new GridLength(0)};
                t.Columns.Add(column);
            }

            t.RowGroups.Add(new TableRowGroup());
            return t;
        }

        /// <summary>
        /// Returns a single-cell row that holds header-styled localized text, with the given
        /// background applied.
        /// </summary>
        protected TableRow HeaderRow(string text, Brush background = null)
        {
            var r = SubHeaderRow(text);
            r.Background = background;
            return r;
        }

        /// <summary>
        /// Produces a row with one empty bordered cell spanning two columns, placed below a header
        /// as a rule line.
        /// </summary>
        protected TableRow Line(Brush borderBrush, Thickness borderThickness)
        {
            var r = new TableRow { FontSize = 0.008d };
            r.Cells.Add(new TableCell
            {
                ColumnSpan = 2, Padding = new Thickness(0),
                BorderBrush = borderBrush,
                BorderThickness = borderThickness
            });
            return r;
        }

        TableRow SubHeaderRow(string text)
        {
            var r = new TableRow();
            var c1 = new TableCell();
            c1.Blocks.Add(HeaderText(text));
            r.Cells.Add(c1);
            return r;
        }

        /// <summary>
        /// The header style comes from the document's PsStyles rather than this handler's, and it
        /// is applied only when a style name is configured.
        /// </summary>
        System.Windows.Documents.Paragraph HeaderText(string text)
        {
            var p = new ParagraphLt { LocalizeFrom = FlowDoc3.LocalizeType.LTString };
            p.Inlines.Add(new RunLt(text));

            var styleName = ProactiveServiceFlowDoc.PsStyles.Text.GetStyleString(PsStyleText.TextStyleType.Header);
            if(!string.IsNullOrEmpty(styleName))
                p.Style = ProactiveServiceFlowDoc.GetStyle(styleName);

            return p;
        }
    }

    internal sealed class PsSqlTableInFlowDoc : TableInFlowDoc<PsSqlTable>
    {
        protected override void OnAdd()
        {
            // With no explicit SQL, the query selects every column of SqlTable; for example,
            // SqlTable Orders gives select * from Orders.
            var sqlstr = String.IsNullOrEmpty(PsElement.Sql) ? 
                String.Format("select * from {0}", PsElement.SqlTable) : PsElement.Sql;
            var sql = new TableSql
            {
                SqlStr = sqlstr,
                DisplayHeaders = PsElement.IsHeadersDisplayed,
                IsLtAddedToHeader = PsElement.IsLtAddedToHeader,
                LocalizeHeadersFrom = Convert(PsElement.LocalizeHeadersFrom)
            };
            // The TableSql block is styled with the Text style, like ordinary text.
            ProactiveServiceFlowDoc.Add(sql, PsStyles.Text.GetStyleString(PsStyleText.TextStyleType.Text));
        }
    }

    internal sealed class PsTextHeaderInFlowDoc : TableInFlowDoc<PsTextHeader>
    {
        protected override void OnAdd()
        {
            // Builds a one-column table with no cell spacing: an orange header row followed by a
            // thin gray rule.
            var t = CreateTable(1);
            t.CellSpacing = 0;
            t.RowGroups[0].Rows.Add(HeaderRow(PsElement.Text, Brushes.Orange));
            t.RowGroups[0].Rows.Add(Line(Brushes.Gray, new Thickness(0.5)));
            ProactiveServiceFlowDoc.Add(t);
        }
    }

    internal class PsTextInFlowDoc : IFlowDocCreate
    {
        public void Add(ProactiveServiceFlowDoc proactiveServiceFlowDoc, PsStyles psStyles, PsElement psElement)
        {
            // This handler implements IFlowDocCreate directly, so it does its own cast and ignores
            // any element that is not a PsText.
            var psText = psElement as PsText;
            if (psText == null)
                return;

            var p = new ParagraphLt { LocalizeFrom = FlowDoc3.LocalizeType.LTString};
            p.Inlines.Add(new RunLt(psText.Text));
            // Unlike the table handlers, it uses the element's own Style to choose the style name.
            proactiveServiceFlowDoc.Add(p, psStyles.Text.GetStyleString(psText.Style));
        }
    }

    internal class PsTextSubheaderInFlowDoc : TableInFlowDoc<PsTextSubheader>
    {
        protected override void OnAdd()
        {
            var t = CreateTable(1);
            t.CellSpacing = 0;
            // Same layout as PsTextHeaderInFlowDoc, but the header row has no background.
            t.RowGroups[0].Rows.Add(HeaderRow(PsElement.Text));
            t.RowGroups[0].Rows.Add(Line(Brushes.Gray, new Thickness(0.5)));
            ProactiveServiceFlowDoc.Add(t);
        }
    }

    internal class PsTextTableInFlowDoc : PsInFlowDoc<PsTextTable>
    {
        protected override void OnAdd()
        {
            // Rendering of the text table is left to TablePsTextTable; only the Text style is
            // applied here.
            ProactiveServiceFlowDoc.Add(new TablePsTextTable(PsElement), PsStyles.Text.GetStyleString(PsStyleText.TextStyleType.Text));
        }
    }
}
