/*
 * Variant of RegKeyList that shows each key's values in a status-coloured table, passing its
 * ElementStatus and optional script and applying no value filter.
 */
using Alvovio.Diag.Os;
using System.Windows;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class RegKeyListStatus : RegKeyList
    {

        public ElementStatus ElementStatus { get; set; }
        public RegValueStatusScript Script { get; set; }

        public RegKeyListStatus() : base()
        {
            this.ElementStatus = new ElementStatus();
            // Status colouring is switched on by default for this list.
            this.ElementStatus.UseStatus = true;
        }

        protected override void AddRegValues(StRegKey regKey)
        {
            this.Blocks.Add(new TableRegValuesWithStatus(regKey, null, ElementStatus, Script));
        }

    }
}
