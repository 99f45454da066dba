/*
 * A RegKey whose value table adds script-computed Status and Message columns, with all rows
 * sharing this ElementStatus; unlike the base, the table is added even for a null key, where it
 * stays empty.
 */
using System.Windows;

using Alvovio.Help;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Framework
{
    public class RegKeyStatus : RegKey
    {
        public ElementStatus ElementStatus { get; set; }
        public RegValueStatusScript Script { get; set; }

        public RegKeyStatus()
        {
            this.ElementStatus = new ElementStatus();
            this.ElementStatus.UseStatus = true;
        }

        protected override void AddRegValues(Alvovio.Diag.Os.StRegKey regKey)
        {
            Blocks.Add(new TableRegValuesWithStatus(regKey, Values, this.ElementStatus, this.Script));
        }
    }
}
