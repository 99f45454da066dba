/*
 * A TextBlock whose ToString returns its Text, so string conversion yields the visible header
 * text.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3.Obsolete {
    public class SortableTextBlockHeader : TextBlock{
        public override string ToString() {
            return Text;
        }
    }
}
