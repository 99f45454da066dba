/*
 * Code-behind for the data-collection wizard page, which only loads its markup;
 * CollectDataViewModel creates it and sets its data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Interaction logic for CollectData.xaml
	/// </summary>
	public partial class CollectData : UserControl
    {
		public CollectData()
		{
			InitializeComponent();
		}
    }
}
