/*
 * A paragraph that, on its first load, looks up a registry key by path and view in the system
 * database, then writes the key path in bold followed by an italic status line. The status reports
 * that the key was not collected, was not found, or failed with an error; otherwise it gives the
 * key's age in days since last change and notes when no values were collected. RegKey stays null
 * until the Loaded event, so anything reading it earlier sees null.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Framework
{
    public class ParagraphRegKey : System.Windows.Documents.Paragraph
    {
        public StRegKey RegKey { get; private set; }
        public string Key { get; set; }
        public SystemView View { get; set; }

        public ParagraphRegKey()
        {
            this.Loaded += new RoutedEventHandler(ParagraphRegKey_LoadedNoDb);
        }
        public ParagraphRegKey(Db db, string key, SystemView view)
        {
            this.Key = key;
            this.View = view;
            this.Loaded += new RoutedEventHandler(ParagraphRegKey_LoadedNoDb);
        }


        void ParagraphRegKey_LoadedNoDb(object sender, RoutedEventArgs e)
        {
            // Detaches itself so the heading and status are added only once, even if the paragraph
            // is loaded again.
            this.Loaded -= new RoutedEventHandler(ParagraphRegKey_LoadedNoDb);
            using (Db db = App.Current.Sdb.OpenDb())
            {
                this.RegKey = StRegKey.LookupByPath(db, Key, View);
                AddKeyName();
            }
        }

        private void AddKeyName()
        {
            Span key = new Span { FontWeight = FontWeights.Bold };
            key.Inlines.Add(Key);
            this.Inlines.Add(key);

            Span span = new Span { FontStyle = FontStyles.Italic, FontSize = 11 };
            // Checks run in order: no record, key absent, access error, and only then the success
            // details.
            if (this.RegKey == null)
            {
                span.Inlines.Add(Environment.NewLine + "Registry key was not collected");
            }
            else if (!this.RegKey.Exists)
            {
                span.Inlines.Add(Environment.NewLine + "Registry key was not found");
            }
            else if (this.RegKey.Error != Win.WinError.Success)
            {
                span.Inlines.Add(Environment.NewLine + "Error accessing registry key: " + this.RegKey.Error.ToString());
            }
            else
            {
                // Compares calendar dates, not times: a change late yesterday read early today
                // counts as 1 day.
                long days = (long)(DateTime.Now.Date - this.RegKey.LastModifiedTime.Date).TotalDays;
                span.Inlines.Add(Environment.NewLine + "Key last modified " + days + " days ago (" + this.RegKey.LastModifiedTime.ToString() + ")");

                // A key can exist with its details collected but no values, which gets its own
                // note.
                if (this.RegKey.GetValues().Count == 0)
                {
                    span.Inlines.Add(Environment.NewLine + "No values were collected for this key");
                }
            }

            this.Inlines.Add(span);
        }

    }


}
