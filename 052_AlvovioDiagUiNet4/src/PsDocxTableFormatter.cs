/*
 * Renders a document Table into a DocX document as a Word table, with an optional title paragraph,
 * an optional merged header row, a column-name row, and one row per data row or a single "no data"
 * row. DoFormat first sizes the table from the data source and header, then fills rows top to
 * bottom using a running row index. It then walks every row again and styles each cell by its row
 * position before inserting the finished table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Novacode;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using System.Xml.Linq;
using System.Drawing;
using Alvovio.Help.Factory;
using Heb = Alvovio.Help;
using Alvovio.Help;
using Table = Alvovio.Diag.Framework.PsDoc.Table;
using Paragraph = Alvovio.Diag.Framework.PsDoc.Paragraph;
using FontStyle = Alvovio.Diag.Framework.PsDoc.FontStyle;
using Display = Alvovio.Diag.Framework.PsDoc.Display;

namespace Alvovio.Diag.Ui.Net4
{
   /// <summary>
   /// DoFormat is the override the PsDocxFormatter base calls for Table elements, and the two
   /// private helpers style individual cells.
   /// </summary>
   internal class PsDocxTableFormatter : PsDocxFormatter<Table>
   {
      /// <summary>
      /// Counts by enumerating the whole sequence, so it works on any IEnumerable, including ones
      /// that have no Count property.
      /// </summary>
      private static Int32 Count<T>( IEnumerable<T> set )
      {
         Int32 c = 0;
         foreach ( var e in set ) ++c;
         return c;
      }

      protected override void DoFormat( DocX doc, Table table, Display context, FontStyle parent_style )
      {
         // The language database stays open for the whole method because column values and the "no
         // data" text are translated through lcx while rows are filled.
         using ( var lcx = App.Current.Sdb.OpenDbLang() )
         {
            Boolean has_title = !SpanBase.IsNullOrEmpty( table.Title );
            if ( has_title )
            {
               var title = doc.InsertParagraph( table.Title.TranslatedText, false, new Formatting() { Size = 12 } );
               title.LineSpacingBefore = 12;
               title.KeepWithNext( true );
            }

            // Create the table in doc.
            Boolean has_header = false;
            int nRows = 0;
            int nColumns = 0;
            int nDataRows = 0;
            if ( table.DataSource != null )
            {
               // The row count reserves one row for column names and at least one body row, which
               // becomes the "no data" row when the source is empty, so 3 data rows give 4 rows
               // and 0 data rows give 2.
               nColumns = Count( table.DataSource.Columns );
               nDataRows = Count( table.DataSource.Rows );
               // Adding one for the header.
               nRows = Math.Max( nDataRows, 1 ) + 1;
            }
            // A header adds a row on top, so 3 data rows with a header give 5 rows.
            if ( !SpanBase.IsNullOrEmpty( table.Header ) )
            {
               has_header = true;
               nRows++;
               if ( nColumns < 0 )
                  nColumns = 1;
            }

            // No table is built unless it has at least one row and one column.
            if ( nRows > 0 && nColumns > 0 )
            {
               var t = doc.AddTable( nRows, nColumns );

               int r = 0;
               if ( has_header )
               {
                  // Full row merge and assign header text.
                  t.Rows[ r ].MergeCells( 0, nColumns - 1 );
                  while ( t.Rows[ r ].Cells[ 0 ].RemoveParagraphAt( 1 ) ) ;
                  t.Rows[ r ].Cells[ 0 ].Paragraphs[ 0 ].Append( table.Header.TranslatedText );
                  r++;
               }

               // Set the header text.
               if ( table.DataSource != null )
               {
                  // Create a lookup for columns that need to be translated.
                  var translate_indices = new Set<Int32>();
                  int c = 0;
                  foreach ( var col in table.DataSource.Columns )
                  {
                     t.Rows[ r ].Cells[ c ].Paragraphs[ 0 ].Append( SpanBase.TranslateSpan( col ) );
                     // A column's cells are translated when its setting is Translate.Default or
                     // its text ends with "_LTHD", and translate_indices records the column
                     // positions that qualify.
                     if ( col.TranslateCellsInColumn == Translate.Default || ( col.Text ?? "" ).EndsWith( "_LTHD" ) )
                        translate_indices.Add( c );
                     ++c;
                  }
                  ++r;

                  // Add all data rows to the data table.
                  foreach ( var row in table.DataSource.Rows )
                  {
                     var tr = t.Rows[ r ];
                     c = 0;
                     foreach ( var e in row )
                     {
                        var p = e as Paragraph;
                        var es = e as SpanBase;
                        if ( p != null )
                        {
                           var st = p.Style ?? new FontStyle();
                           foreach ( var span in p.Spans )
                           {
                              // Every span of the paragraph goes into the cell's first paragraph,
                              // styled by merging the paragraph style with the span's own style.
                              PsDocxFormatter.Format( doc, tr.Cells[ c ].Paragraphs[ 0 ], span, context, FontStyle.Merge( st, span.Style ) );
                           }

                        }
                        else if ( es != null )
                        {
                           var p2 = tr.Cells[ c ].Paragraphs[ 0 ];
                           PsDocxFormatter.Format( doc, p2, es, context, es.Style ?? new FontStyle() );
                        }
                        else
                        {
                           // A null element becomes an empty string, and any other non-span value
                           // is written as its ToString() text.
                           string s = ( e ?? "" ).ToString();
                           // Only translate the columns that were marked for translation.
                           if ( translate_indices.Contains( c ) )
                              s = s.Translate( lcx );
                           tr.Cells[ c ].Paragraphs[ 0 ].Append( s );
                        }
                        ++c;
                     }
                     ++r;
                  }

                  // Show a "no data" row when the source has no rows.
                  if ( nDataRows == 0 )
                  {
                     var data_row = t.Rows[ r ];
                     // Spreads the "no data" text across all columns, but only when the row has
                     // more than one cell to merge.
                     if ( data_row.Cells.Count > 1 )
                        data_row.MergeCells( 0, data_row.Cells.Count - 1 );
                     var p = data_row.Cells[ 0 ].Paragraphs[ 0 ];
                     p.Alignment = Alignment.center;
                     p.Append( "NoDataFound_LT".Translate( lcx ) ).Italic();
                     // Deletes trailing paragraphs so the merged cell holds only the "no data"
                     // paragraph.
                     while ( data_row.Cells[ 0 ].Paragraphs.Count > 1 )
                        data_row.Cells[ 0 ].Paragraphs[ 1 ].Remove( false );
                     r++;
                  }
               }


               // Format the header and data rows.
               int last_header_row = has_header ? 2 : 1;
               // The second pass counts rows from 0 again, so with a header rows 0 and 1 get
               // header styling and without one only row 0 does.
               r = 0;
               foreach ( var row in t.Rows )
               {
                  row.BreakAcrossPages = false;
                  int cell_index = 0;
                  foreach ( var cell in row.Cells )
                  {
                     if ( r < last_header_row )
                        FormatHeaderCell( cell, cell_index, table.AlternateStyle );
                     else
                        FormatDataCell( cell, cell_index, table.AlternateStyle, r == nRows - 1 );
                     cell_index++;
                  }
                  r++;
               }

               // Without a title, an empty paragraph kept with the next item is inserted before
               // the table to control spacing.
               if ( !has_title )
               {
                  // Control the space between a table and a following item if there's no title.
                  doc.InsertParagraph().KeepWithNext( true );
               }

               t.SetAutofit();
               doc.InsertTable( t );
            }
         }
      }

      /// <summary>
      /// In alternate style the cell is only centred and filled, and the early return skips bolding
      /// and border clearing.
      /// </summary>
      private void FormatHeaderCell( Cell cell, Int32 column, Boolean is_alternate_style )
      {
         cell.Paragraphs[ 0 ].Alignment = Alignment.center;

         if ( is_alternate_style )
         {
            cell.FillColor = Color.FromArgb( 214, 227, 188 );
            return;
         }

         // Bold the header paragraph.
         cell.Paragraphs[ 0 ].Bold();

         // Clear the cell's right border, and the left one in the first column.
         var border = new Border();
         border.Tcbs = BorderStyle.Tcbs_nil;
         cell.SetBorder( TableCellBorderType.Right, border );

         if ( column == 0 )
         {
            cell.SetBorder( TableCellBorderType.Left, border );
         }
      }

      /// <summary>
      /// Any exception from setting the font size is ignored, so border formatting still runs.
      /// </summary>
      private void FormatDataCell( Cell cell, Int32 column, Boolean is_alternate_style, Boolean is_last_row )
      {
         try
         {
            cell.Paragraphs[ 0 ].FontSize( 10 );
         }
         catch { }

         // In the default style, right and top borders are cleared, and bottom borders are cleared
         // on every row except the last. The first column loses its left border, and every other
         // column gets a size-one left line between columns.
         if ( !is_alternate_style )
         {
            var border = new Border();
            border.Tcbs = BorderStyle.Tcbs_nil;
            cell.SetBorder( TableCellBorderType.Right, border );
            cell.SetBorder( TableCellBorderType.Top, border );
            if ( !is_last_row )
               cell.SetBorder( TableCellBorderType.Bottom, border );

            if ( column == 0 )
               cell.SetBorder( TableCellBorderType.Left, border );
            else
            {
               var borderN = new Border() { Size = BorderSize.one };
               cell.SetBorder( TableCellBorderType.Left, borderN );
            }
         }
      }
   }
}
