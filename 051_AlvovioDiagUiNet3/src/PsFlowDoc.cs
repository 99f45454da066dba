/*
 * Builds a WPF FlowDocument from a PsDoc Document during construction. It merges shared resource
 * dictionaries, applies the keyed font style and a white background, then writes the preface
 * sections without numbers, the body sections numbered 1, 2, 3, and the appendices lettered A, B,
 * C. Each section becomes a title paragraph, then a rule line for the top two levels, then its
 * elements formatted by PsFormatter, then its subsections handled recursively with extended
 * ordinals.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Section = Alvovio.Diag.Framework.PsDoc.Section;
using FontStyle = Alvovio.Diag.Framework.PsDoc.FontStyle;
using Paragraph = System.Windows.Documents.Paragraph;

namespace Alvovio.Diag.Ui.Net3
{
    public class PsFlowDoc : FlowDoc3
    {
        public PsFlowDoc(Document doc)
            : base(new FlowDocument())
        {
            CreateFrom(doc);
        }

        /// <summary>
        /// The document is built from the Document in the constructor, so there is nothing to add.
        /// </summary>
        public override void CreateDoc()
        {
        }

        private void CreateFrom(Document doc)
        {
            SetResourceDictionary();
            FlowDocument.SetResourceReference(FrameworkContentElement.StyleProperty, "SdFontStyle");
            FlowDocument.Background = Brushes.White;

            // Preface sections have a null ordinal, so their titles show no number. Their
            // subsections become ".1", ".2", because concatenating null with "." gives ".1".
            foreach (var section in doc.Preface)
            {
                AddSection(section);
            }

            int ordinal = 1;

            foreach (var section in doc.Sections)
            {
                AddSection(section, ordinal.ToString());
                ordinal++;
            }

            // Appendices are lettered by incrementing a char, so the labels run "Appendix_LT A",
            // "Appendix_LT B", and so on, with the key text used as is.
            char count = 'A';

            foreach (var section in doc.Appendices)
            {
                AddSection(section, "Appendix_LT " + count);
                count++;
            }
        }

        private void SetResourceDictionary()
        {
            // Merged into the document's own resources, so the keyed references below
            // ("SdFontStyle", "ColorAlvovioYellow") can resolve from the document itself.
            FlowDocument.Resources.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = new Uri("/SharedUi3;component/Resources/Dictionary.xaml", UriKind.RelativeOrAbsolute)
                });
            FlowDocument.Resources.MergedDictionaries.Add(new ResourceDictionary
                {
                    Source = new Uri("/SharedUi3;component/Resources/NorthStarUi.xaml", UriKind.RelativeOrAbsolute)
                });
        }

        private void AddSection(Section section, string ordinal = null, int level = 0)
        {
            // A hidden section is dropped together with all its subsections. The caller's counter
            // still advances, so if subsection 2 is hidden the visible ones read 1.1 and 1.3.
            if (!section.Display.IsFlowDoc())
            {
                return;
            }

            AddSectionTitle(ordinal, section.Title, level);

            foreach (var e in section.Elements)
            {
                AddElement(e);
            }

            var count = 1;

            foreach (var subsection in section.Subsections)
            {
                // Ordinals extend the parent's: section "2" gives "2.1", "2.2", and their children
                // get "2.1.1". The trailing dot added for level 0 titles is local to
                // AddSectionTitle and is not carried into these.
                AddSection(subsection, ordinal + "." + count, level + 1);
                count++;
            }
        }

        private void AddSectionTitle(string ordinal, SpanBase title, int level)
        {
            var para = new Paragraph
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Padding = new Thickness(0, 0, 0, 2)
                };

            var fontStyle = new FontStyle
                {
                    Bold = true
                };

            // Level 0 is 14pt on the yellow background, and its ordinal gains a dot ("2" is shown
            // as "2. "). Level 1 is 14pt. Deeper levels keep FontStyle's default size and get a
            // 2-unit bottom margin.
            switch (level)
            {
                case 0:
                    fontStyle.Size = 14;
                    para.SetResourceReference(Paragraph.BackgroundProperty, "ColorAlvovioYellow");
                    if (ordinal != null)
                        ordinal += ".";
                    break;
                case 1:
                    para.Margin = new Thickness(0, 10, 0, 0);
                    fontStyle.Size = 14;
                    break;
                default:
                    para.Margin = new Thickness(0, 10, 0, 2);
                    break;
            }

            if (ordinal != null)
            {
                var ordinalRun = new Run(ordinal + " ") { FontWeight = FontWeights.Bold };
                if (level < 2)
                    ordinalRun.FontSize = 14;
                para.Inlines.Add(ordinalRun);
            }

            foreach (var e in PsFormatter.SpanToRuns(title, fontStyle))
            {
                para.Inlines.Add(e);
            }

            FlowDocument.Blocks.Add(para);

            // Only level 0 and level 1 titles get a rule line underneath.
            if (level >= 2)
            {
                return;
            }

            var line = new Line
                {
                    X1 = 0,
                    Y1 = 0,
                    X2 = 1,
                    Y2 = 1,
                    Stroke = Brushes.Black,
                    StrokeThickness = 0.5,
                    Stretch = Stretch.Fill,
                    SnapsToDevicePixels = true
                };

            var block = new BlockUIContainer(line);

            // For level 0 the rule's container also takes the yellow background, so the title's
            // band continues behind the line.
            if (level < 1)
            {
                block.SetResourceReference(Paragraph.BackgroundProperty, "ColorAlvovioYellow");
            }

            FlowDocument.Blocks.Add(block);
        }

        private void AddElement(Element e)
        {
            PsFormatter.Format(FlowDocument, e);
        }
    }
}
