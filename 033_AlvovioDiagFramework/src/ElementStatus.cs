/*
 * Colours flow-document text elements, runs, text blocks and table rows by a status value of type
 * SdRptTbl.StatusType. Each SetColor overload gets a brush from ColorBrush and applies it to the
 * background or the foreground, as TextColor selects. The Run and TextBlock overloads can also
 * prefix the text with the status name in brackets when AddStatusToText is set. Status and the
 * brushes must be set before SetColor is called; the brushes default to green, yellow, red and
 * blue and can each be replaced.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class ElementStatus
    {
        public enum ColorType { Background, Foreground};
        public bool UseStatus { get; set; }
        public SdRptTbl.StatusType Status { get; set; }
        public ColorType TextColor { get; set; }
        public bool AddStatusToText { get; set; }

        // Solid Brush colors for the different status types
        public Brush BrushOk { get; set; }
        public Brush BrushWarning { get; set; }
        public Brush BrushError { get; set; }
        public Brush BrushNoData { get; set; }

        public ElementStatus()
        {
            this.BrushOk = new SolidColorBrush(Colors.Green);
            this.BrushWarning = new SolidColorBrush(Colors.Yellow);
            this.BrushError = new SolidColorBrush(Colors.Red);
            this.BrushNoData = new SolidColorBrush(Colors.Blue);
            // Defaults colour the text itself and leave its content unchanged.
            TextColor = ColorType.Foreground;
            AddStatusToText = false;
        }

        internal void SetColor(TextElement textElement)
        {

            Brush brush = ColorBrush();
            if (TextColor == ElementStatus.ColorType.Background)
            {
                textElement.Background = brush;
            }
            else
            {
                textElement.Foreground = brush;
            }
          
        }
        internal void SetColor(Run run)
        {
            // The cast selects the TextElement overload for the shared colouring; without it,
            // overload resolution would pick this Run overload again and recurse without end.
            SetColor((TextElement)run);
            if (AddStatusToText)
            {
                // Example: Status Warning and text "Disk" give "[Warning]  Disk"; every call adds
                // another prefix, so call it once per run.
                run.Text = String.Format("[{0}]  {1}", Status.ToString(), run.Text);
            }

        }
        internal void SetColor(TextBlock textBlock)
        {
            Brush brush = ColorBrush();

            if (TextColor == ElementStatus.ColorType.Background)
            {
                textBlock.Background = brush;
            }
            else
            {
                textBlock.Foreground = brush;
            }
            if (AddStatusToText)
            {
                // Same bracketed prefix as the Run overload, applied to the TextBlock's Text.
                textBlock.Text = String.Format("[{0}]  {1}", Status.ToString(), textBlock.Text);
            }
        }

        /// <summary>
        /// Rows receive colour only; AddStatusToText has no effect on a row.
        /// </summary>
        internal void SetColor(System.Windows.Documents.TableRow row)
        {
            Brush brush = ColorBrush();
            if (TextColor == ElementStatus.ColorType.Background)
            {
                row.Background = brush;
            }
            else
            {
                row.Foreground = brush;
            }       
        }

        private Brush ColorBrush()
        {
            Brush brush = null;

            switch (Status)
            {
                case Alvovio.Diag.Tables.SdRptTbl.StatusType.NoData:
                    brush = BrushNoData;
                    break;
                case Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok:
                    brush = BrushOk;
                    break;
                case Alvovio.Diag.Tables.SdRptTbl.StatusType.Warning:
                    brush = BrushWarning;
                    break;
                case Alvovio.Diag.Tables.SdRptTbl.StatusType.Error:
                    brush = BrushError;
                    break;
                default:
                    // Any status not listed above gets a black brush, newly created on each call.
                    brush = new SolidColorBrush(Colors.Black);
                    break;
            }
            return brush;
        }
    }
}
