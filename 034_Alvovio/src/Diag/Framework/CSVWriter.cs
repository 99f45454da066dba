using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Alvovio.Diag.Framework
{
   /// <summary>Utility class to easily write CSV files/strings in C#/IronPython</summary>
   public class CSVWriter
   {
      private StreamWriter destfile;
      private StringBuilder deststring;
      private bool bs;
      /// <summary>
      /// Carriage returns and line feeds count as well, because ReadRow only keeps such a field
      /// together when it is quoted.
      /// </summary>
      private static char[] special_chars = new char[] { ',', '\"', '\r', '\n' }; // To be enclosed in a quoted string, a cell must contain one of these characters

      /// <summary>If true, all fields will be enclosed in double quotes.</summary>
      public bool AreAllFieldsQuoted { get => bs; set => bs = value; }

      bool written_bom = false;
      private CSVWriter() { this.AreAllFieldsQuoted = false; }
      /// <summary>Initializes a CSV writer for a given StreamWriter.</summary>
      public CSVWriter(StreamWriter out_stream, bool write_bom = true)
         : this()
      {
         // Setting the flag when no BOM is wanted means _WriteRow never writes one.
         written_bom = !write_bom;
         if (out_stream == null) throw new ArgumentNullException("out_stream");
         destfile = out_stream;
      }
      /// <summary>Initializes a CSV writer for a given StringBuilder.</summary>
      /// <param name="csv_string">Destination StringBuilder.</param>
      public CSVWriter(StringBuilder csv_string)
         : this()
      {
         if (csv_string == null) throw new ArgumentNullException("csv_string");
         deststring = csv_string;
      }

      /// <summary>Writes a row into the CSV file or StringBuilder.</summary>
      public void WriteRow(ICollection row)
      {
         _WriteRow(ToCSV(row, AreAllFieldsQuoted));
      }

      /// <summary>
      /// Converts a collection of 'things' to the CSV format
      /// </summary>
      /// <param name="quote_all_fields">If true quotes will always be put around field, otherwise they will only be shown if needed</param>
      public static string ToCSV(IEnumerable row, bool quote_all_fields = false)
      {
         StringBuilder lb = new StringBuilder(1024);
         foreach (object o in row)
         {
            // Every cell goes through EncodeCell, so commas, quotes and line breaks inside values
            // are quoted and stay readable by CSVReader.ParseRow.
            lb.AppendDelimited(EncodeCell(o, quote_all_fields), ",");
         }
         return lb.ToString();
      }

      /// <summary>
      /// Converts a collection of 'things' to the CSV format
      /// </summary>
      /// <param name="quote_all_fields">If true quotes will always be put around field, otherwise they will only be shown if needed</param>
      public static string ToCSV(IEnumerable<string> row, bool quote_all_fields = false)
      {
         StringBuilder lb = new StringBuilder(1024);
         foreach (object o in row)
         {
            lb.AppendDelimited(EncodeCell(o, quote_all_fields), ",");
         }
         return lb.ToString();
      }

      private static string EncodeCell(object item, bool quote_all_fields = false)
      {
         // A null item, or a null from ToString, becomes an empty field.
         string str = (item?? "").ToString()?? "";
         if (quote_all_fields || str.IndexOfAny(special_chars) >= 0)
         {                       // to be enclosed in a quoted string, the string has to contain at least a comma and/or a quote, we'll check for newlines too, why not?
            // Quotes inside the value are doubled. a"b is written as "a""b".
            return "\"" + str.Replace("\"", "\"\"") + "\"";
         }
         else return str;
      }
      private void _WriteRow(string row)
      {
         if (deststring != null)
         {
            deststring.AppendLine(row);
         }
         if (destfile != null)
         {
            // The mark is written only at position 0, so appending to a stream that already holds
            // data does not add one.
            if (!written_bom && destfile.BaseStream.Position == 0)
            {
               // The character is encoded by the writer's own Encoding, so the bytes on disk
               // depend on that encoding.
               destfile.Write('\uFEFF');  // UTF8 byte order mark
               written_bom = true;
            }
            destfile.WriteLine(row);
         }
      }
   }
}
