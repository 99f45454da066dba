/*
 * Abstract script node tied to a named content control, holding office elements in a list that
 * starts empty.
 */
using System.Collections.Generic;
using Alvovio.Help.OfficeDoc;

namespace Alvovio.Diag.Framework
{
    public abstract class WordElement : Node
    {
        public string ContentControl { get; set; }
        public List<OfficeElement> Items { get; set; }

        protected WordElement()
        {
            Items = new List<OfficeElement>();
        }
    }
}
