/*
 * Exposes one product-control combo box as a debug submodel and persists its value in a
 * dictionary. The default constructor makes it the only control, RegValue_ProductControl reads it
 * back from index 0, and SaveValues and LoadValues use the same key, so a saved value loads back
 * into the same control.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
	public class EpProductControlModel2 : DebugSubmodel
	{
        public RegValueComboBox RegValue_ProductControl
        {
            get { return Controls[0] as RegValueComboBox; }
        }

		public EpProductControlModel2()
		{
			Controls = new List<DebugOption>() { 
                new EpProductCtrlControlModel2()
			};
		}

		public EpProductControlModel2(EpProductControlModel2 that) : base(that)
		{
		}

        public string TestValue
        {
            get
            {
                // A null Value prints as "<d>", giving "{PC:<d>}".
                return "{PC:" + (RegValue_ProductControl.Value ?? "<d>").ToString() + 
                    "}";
            }
        }

        public override void SaveValues(Dictionary<string, object> value_list)
        {
            value_list["ProductControl.Debug"] = this.RegValue_ProductControl.Value;
        }

        public override void LoadValues(Dictionary<string, object> value_list)
        {
            RegValue_ProductControl.LoadValue(value_list, "ProductControl.Debug");
        }
    }
}
