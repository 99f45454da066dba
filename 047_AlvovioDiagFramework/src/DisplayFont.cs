/*
 * Holds a font choice that is either a generic font family or a named family, plus a size and
 * style. Assigning GenericFamily or Family also sets UseGeneric, so whichever was assigned last
 * decides what GetFamily returns. A size of zero means no size was chosen, and GetSize then falls
 * back to the caller's default.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows;

using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class DisplayFont
    {
        private GenericFontFamilies _GenericFamily;

        public GenericFontFamilies GenericFamily
        {
            get { return _GenericFamily; }
            set
            {
                _GenericFamily = value;
                // Choosing a generic family makes it the active choice until Family is assigned.
                this.UseGeneric = true;
            }
        }
        public bool UseGeneric { get; set; }

        private string _Family;

        public string Family
        {
            get { return _Family; }
            set
            {
                _Family = value;
                this.UseGeneric = false;
            }
        }

        public float EmSize { get; set; }
        public System.Drawing.FontStyle Style { get; set; }

        public DisplayFont()
        {
            this.Style = System.Drawing.FontStyle.Regular;
        }

        public DisplayFont(string family) :
			this()
        {
            this.Family = family;
        }

        public DisplayFont(GenericFontFamilies genericFamily)
		{
			this.GenericFamily = genericFamily;
        }

        public string GetFamily()
        {
            // A generic family comes back as its enum member name, for example "Serif".
            return this.UseGeneric ? this.GenericFamily.ToString() : this.Family;
        }

        public float GetSize(float defaultSize)
        {
            // Example: EmSize 0 with defaultSize 12 returns 12; EmSize 9 returns 9.
            return (this.EmSize == 0 ? defaultSize : this.EmSize);
        }
    }
}
