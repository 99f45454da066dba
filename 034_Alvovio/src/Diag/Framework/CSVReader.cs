using System;
using System.Collections.Generic;
using System.IO;

namespace Alvovio.Diag.Framework
{
   /// <summary>CSV utility class to easily read CSV files in C#/IronPython.</summary>
   public class CSVReader
   {
      /// <summary>Defines which character is used to quote fields containing
      /// quotes or commas in CSV</summary>
      char _QuoteCharacter = '\"';
      /// <summary>Character used to quote fields containing quotes or commas in CSV</summary>
      public char QuoteCharacter {get{return _QuoteCharacter;} set{_QuoteCharacter=value;}}

      /// <summary>
      /// Exactly one of sourcestring or sourcefile is set by the constructors, and ReadLine uses
      /// that to pick its input.
      /// </summary>
      private string sourcestring = null;
      private int sourcestringpos = 0;
      private StreamReader sourcefile = null;
      /// <summary>
      /// True until the first line is read from the stream, so a byte order mark is stripped from
      /// the first line only.
      /// </summary>
      private bool sof = true;

      /// <summary>CSV Reader class constructor.</summary>
      public CSVReader(StreamReader in_stream)
      {
         if (in_stream == null) throw new ArgumentNullException("in_stream");
         sourcefile = in_stream;
      }

      /// <summary>CSV Reader class constructor.</summary>
      public CSVReader(string csv_string)
      {
         if (csv_string == null) throw new ArgumentNullException("csv_string");
         // Line endings are turned into "\n" so that ReadLine only has to split on '\n'.
         // "a\r\nb\rc" becomes "a\nb\nc".
         sourcestring = csv_string.Replace("\r\n", "\n");
         sourcestring = sourcestring.Replace("\r", "\n");
      }

      /// <summary>Reads a row from a CSV file (crossing line breaks if neccessary), and splits it into a list of fields.</summary>
      public List<string> ReadRow()
      {
         string row = ReadLine();
         if (row == null) return null;

         // An odd quote count means a quoted field is still open and carries on onto the next
         // line.
         bool balanced = (CountQuotes(row) & 1) == 0;
         // Empty lines are skipped as well, so a blank line never comes back as a row.
         while (!balanced || row == "")
         {                     // Unbalanced quote count or empty row, we need to
                               //  keep reading lines to get to the end
            string newline = ReadLine();
            if (newline == null)
            {                  // End of input
               // Reached only when every line read so far was empty, so blank lines at the end of
               // input give null rather than an empty row.
               if (balanced) return null; // There was no row (only empty lines)
               else throw new CSVException("Unterminated CSV row");
            }
            // The row stays unbalanced while the total quote count is odd. With the row open (+1),
            // a line holding one quote closes it: 1+1=2, which is even.
            balanced = ((CountQuotes(newline) + (balanced ? 0 : 1) & 1) == 0); // CountQuotes(newline) + (balanced?0:1) must be even
            // Puts back the line break that ReadLine removed, but not in front of the first
            // non-empty line.
            if (row != "") row += "\n";
            row += newline;
         }

         return ParseRow(row, QuoteCharacter);
      }

      /// <summary>Reads a row from a CSV file (crossing line breaks if neccessary), and splits it into a list of fields.</summary>
      public bool ReadRow(out List<string> row)
      {
         row = ReadRow();
         return (row != null);
      }

      /// <summary>Takes a record in the form of a string, and returns a list of strings split according to CSV rules.</summary>
      /// <param name="row">Row of text.</param>
      /// <param name="quote">CSV Quote character.</param>
      /// <returns>A list of fields</returns>
      public static List<string> ParseRow(string row, char quote = '\"')
      {
         List<string> rowsplit = new List<string>();

         int cursor = 0;
         string qstr = quote.ToString();
         string qqstr = qstr + quote;
         bool unended = false;

         while (cursor < row.Length)
         {
            if (row[cursor] == quote)
            {                     // This is a quoted string
               // The search starts after the opening quote so that the same quote is not found as
               // the closing one.
               int lastoccurance = cursor + 1;
               while (true)
               {
                  lastoccurance = row.IndexOf(quote, lastoccurance);
                  // The row handed in by ReadRow always has an even quote count, but a direct call
                  // to ParseRow can leave a field open.
                  if (lastoccurance < 0) throw new CSVException("Quoted field not closed: " + row);
                  // Quotes can be escaped by putting 2 of them in a row
                  if (row.IndexOf(quote, lastoccurance + 1) == lastoccurance + 1)
                  {
                     // A doubled quote is an escaped quote, so the search for the closing quote
                     // goes on past both characters.
                     lastoccurance += 2;  // Skip 2 chars
                  }
                  else break;
               }

               // Check that quote is properly followed by a comma or eol
               if (row.Length > lastoccurance + 1 && row[lastoccurance + 1] != ',')
                  throw new CSVException("Quoted field is not immediately follewed by a comma: " + row);

               string val;
               if (lastoccurance > cursor + 1)
               {                  // There is data inside the quotes
                  val = row.Substring(cursor + 1, lastoccurance - cursor - 1);
                  // Doubled quotes become single ones. "a""b" inside the quotes gives a"b.
                  val = val.Replace(qqstr, qstr);
                  rowsplit.Add(val);
               }
               else rowsplit.Add("");

               // The field that follows starts after the comma. When no comma is left, the row
               // ends here.
               int nextcomma = row.IndexOf(',', lastoccurance + 1); // Now let's see if there is something after the comma
               if (nextcomma < 0)
               {
                  cursor = row.Length;
                  unended = false;
               }
               else
               {
                  cursor = nextcomma + 1;
                  // A comma was found, so at least one more field comes after it, even if the row
                  // ends straight after that comma.
                  unended = true;
               }
            }
            else
            {                              // This is an unquoted string
               int nextcomma = row.IndexOf(',', cursor);
               int nextquote = row.IndexOf(quote, cursor);
               // When no comma is left, nextcomma is -1 and this test cannot fire, so a quote in
               // the last unquoted field is accepted as is.
               if (nextquote >= cursor && nextquote < nextcomma) throw new CSVException("Field containing a quote is not enclosed in quotes: " + row);
               if (nextcomma < 0)
               {
                  rowsplit.Add(row.Substring(cursor));
                  cursor = row.Length;
                  unended = false;
               }
               else if (nextcomma == cursor)
               {
                  rowsplit.Add("");    // Empty unquoted string
                  cursor++;
                  unended = true;
               }
               else
               {
                  rowsplit.Add(row.Substring(cursor, nextcomma - cursor));
                  cursor = nextcomma + 1;
                  unended = true;
               }
            }
         }

         // A trailing comma stands for one last empty field. "a," gives ["a", ""].
         if (unended) rowsplit.Add("");   // If there is a comma  at the end of the line, we have an unended field ""

         return rowsplit;
      }

      int CountQuotes(string s)
      {
         // The count starts at -1 because the loop body runs once more than the number of matches.
         // For "a\"b" the loop runs twice and returns 1.
         int count = -1;
         int index = -1;
         do
         {
            count++;
            index = s.IndexOf(QuoteCharacter, index + 1);
         } while (index >= 0);
         return count;
      }

      /// <summary>
      /// Gets a line from either a file or a string, updates the read pointers, 
      /// and deals with non-unix files
      /// </summary>
      private string ReadLine()
      {
         if (sourcefile != null)
         {
            // Checking EndOfStream first means ret cannot be null on the line below.
            if (sourcefile.EndOfStream) return null;
            string ret = sourcefile.ReadLine();
            if (sof && ret.Length > 0 && ret[0] == '\uFEFF')
            {        // Get rid of any BOM at the head of a file
               ret = ret.Substring(1);
            }
            sof = false;
            return ret;
         }

         if (sourcestringpos >= sourcestring.Length) return null;
         int linebreak = sourcestring.IndexOf('\n', sourcestringpos);
         string outstring = null;
         if (linebreak < 0)
         {
            outstring = sourcestring.Substring(sourcestringpos);
            // linebreak is set as if a '\n' came after the last line, so sourcestringpos goes past
            // the end and the next call returns null.
            linebreak = sourcestring.Length;
         }
         else
         {
            outstring = sourcestring.Substring(sourcestringpos, linebreak - sourcestringpos);
         }
         // The position skips over the '\n', so the next line starts after it.
         sourcestringpos = linebreak + 1;
         return outstring;
      }
   }
}
