/*
 * A flow-document paragraph that can carry a ParagraphScript and runs it on itself each time its
 * Loaded event fires; with no script set it acts as a plain paragraph.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

namespace Alvovio.Diag.Framework
{
    public class Paragraph : System.Windows.Documents.Paragraph

    {

        public ParagraphScript Script { get; set; }

        public Paragraph()

        {

            this.Loaded += new RoutedEventHandler(Paragraph_Loaded);

        }

        /// <summary>
        /// Chains to the parameterless constructor so the Loaded handler is attached before the
        /// inline is added.
        /// </summary>
        public Paragraph(Inline inline) : this()
        {
            Inlines.Add(inline);
        }

        private void Paragraph_Loaded(object sender, RoutedEventArgs e)

        {

            if (Script != null)

            {

                try

                {

                    Script.Run(this);

                }

                catch (System.Exception ex)

                {

                    // Script failures are shown in a message box rather than stopping the document
                    // from loading.
                    SdMessageBox.Show("Script exception: " + ex.ToString());

                }

            }

        }

    }
}
