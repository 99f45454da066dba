/*
 * A run whose displayed Text is the translation of LtText into the current language. Setting
 * LtText or LocalizeFrom clears the remembered language and translates again, while Translate
 * skips the work when the remembered language already matches. On load, a run given only Text
 * adopts that text as LtText, which triggers translation.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace Alvovio.Diag.Framework
{
    /**
     * Automatically localizes the text with the dbLang
     */
    public class RunLt : Run
    {
        private FlowDoc3.LocalizeType _LocalizeFrom;
        private string _LtText;

        public FlowDoc3.LocalizeType LocalizeFrom
        {
            get { return _LocalizeFrom; }
            set
            {
                _LocalizeFrom = value;
                // Clearing the remembered language forces Translate to run even if the language
                // has not changed.
                current_translation = "";
                Translate();
            }
        }


        string current_translation = "";


        public RunLt()
        {

            // Default source is the document's language data; setting it here already runs
            // Translate before any text exists.
            LocalizeFrom = FlowDoc3.LocalizeType.Sdb;
            this.Loaded += new RoutedEventHandler(RunLt_Loaded);

        }

        public string LtText
        {
            get { return _LtText; }
            set
            {
                _LtText = value;
                current_translation = "";
                Translate();
            }
        }

        public RunLt(string ltText) : this()
        {
            this.LtText = ltText;
        }

        void RunLt_Loaded(object sender, RoutedEventArgs e)
        {
            // Only when LtText is unset, so a Text value set directly becomes the source string.
            if (this.LtText == null && this.Text != null)
            {
                this.LtText = Text;
            }

        }

        private void Translate()
        {
            if (App.Current.Iso != current_translation)
            {
                string text = this.LtText ?? ""; // DB c# wrapper cannot handle null
                string finalText = text;
                // Empty source skips the database and leaves the remembered language unset, so a
                // later call translates again.
                if (!String.IsNullOrEmpty(text))
                {
                    // Only Local uses the program's own language data; Sdb, DoNotLocalize and the
                    // other values use the document's.
                    TranslationContext tc = LocalizeFrom == FlowDoc3.LocalizeType.Local ? TranslationContext.Local : TranslationContext.FlowDoc;
                    using (DbLang dbLang = App.Current.OpenDbLang(tc))
                    {
                        this.current_translation = App.Current.Iso;
                        finalText = dbLang.Text(text, current_translation);
                    }
                }
                // This SDS automaticaly HTML encodes buffers that are unicode values
                this.Text = finalText;
            }
        }
        
    }
}
