/*
 * Turns framework grid descriptions into WPF pieces. It builds a left-aligned LtTextBlock using
 * the DbLang passed to the constructor and the app's current language, with bold and margin taken
 * from the description. It also builds auto-height rows and converts margins.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using DbLangLib = Alvovio.Diag.Framework.DbLang;

using ShGrdw = Alvovio.Diag.Framework.Grid;

namespace Alvovio.Diag.Ui.Net3
{
	public class ShGridUi
	{
		public DbLangLib DbLang { get; private set; }

		public ShGridUi(DbLangLib dbLang)
		{
			this.DbLang = dbLang;
		}

		public LtTextBlock CreateTextBlock(ShGrdw.ShText shText)
		{
			// Create and populate text
			var textBlock = new LtTextBlock(DbLang, shText.Text, App.Current.Iso);
			textBlock.HorizontalAlignment = HorizontalAlignment.Left;			

			// A missing font, or one that is not bold, leaves the default weight.
			if (shText.ShFont != null
				&& shText.ShFont.IsBold)
			{
				textBlock.FontWeight = FontWeights.Bold;
			}

			textBlock.Margin = ConvertThickness(shText.Margin);
			
			return textBlock;
		}

		public static RowDefinition CreateRowDefinition()
		{
			var rowDefinition = new RowDefinition();

			GridLengthConverter gridLengthConverter = new GridLengthConverter();
			// "Auto" lets the row size to its tallest content.
			rowDefinition.Height = (GridLength)gridLengthConverter.ConvertFromString("Auto");

			return rowDefinition;
		}

		public static Thickness ConvertThickness(ShGrdw.Thickness thickness)
		{
			if (thickness != null)
			{
				return new Thickness(thickness.Left, thickness.Top, thickness.Right, thickness.Bottom);
			}

			// A null description gives a zero margin on all sides.
			return new Thickness(0);
		}
	}
}
