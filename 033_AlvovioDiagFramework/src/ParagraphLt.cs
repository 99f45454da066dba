/*
 * A paragraph that, when loaded, replaces the text of each top-level Run in its inlines with that
 * text's translation into the current language. It reads the program's own language data when
 * LocalizeFrom is Local and the document's language data otherwise.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace Alvovio.Diag.Framework
{
    /**
     * This paragraph will update the Run elements in the InlineCollection to current followdoc language
     */
    public class ParagraphLt : System.Windows.Documents.Paragraph
    {
        public FlowDoc3.LocalizeType LocalizeFrom { get; set; }
        public ParagraphLt()
        {
            this.Loaded += new RoutedEventHandler(ParagraphLt_Loaded);
        }


        void ParagraphLt_Loaded(object sender, RoutedEventArgs e)
        {
            // Every value other than Local, including the default DoNotLocalize, uses the document
            // context.
            TranslationContext tc = LocalizeFrom == FlowDoc3.LocalizeType.Local ? TranslationContext.Local : TranslationContext.FlowDoc;

            using (DbLang dbLang = App.Current.OpenDbLang(tc))
            {
                InlineCollectionLt(dbLang, this.Inlines);
            }
        }

        internal static void InlineCollectionLt(DbLang dbLang, InlineCollection inlines)
        {
            // Works on a list copy of the collection; nested inlines such as Spans are not
            // entered, so only direct Run children change.
            List<Inline> runsList = new List<Inline>((IEnumerable<Inline>)inlines);
            foreach (Inline item in runsList)
            {
                if (item is Run)
                {
                    (item as Run).Text = dbLang.Text((item as Run).Text, App.Current.Iso);
                }
               
            }
        }

    }
}
