/*
 * A Grid that draws its own lines in OnRender. It draws a horizontal line at each row offset, a
 * vertical line at each column offset, then an outer rectangle, all with a configurable brush and
 * thickness. Its own ShowGridLines property turns the drawing on and defaults to true. Content
 * drawn in OnRender lies beneath the children, so the lines never hide controls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Alvovio.Diag.Ui.Net3
{
	public class GridWithBorders : Grid
	{
		/// <summary>
		/// Registered on GridWithBorders and hiding Grid.ShowGridLines, so setting it here does not
		/// switch on Grid's own dashed lines.
		/// </summary>
		public static readonly DependencyProperty ShowGridLinesProperty =
									DependencyProperty.Register("ShowGridLines",
																typeof(bool),
																typeof(GridWithBorders),
																new UIPropertyMetadata(true));

		public static readonly DependencyProperty GridLineBrushProperty =
									DependencyProperty.Register("GridLineBrush",
																typeof(Brush),
																typeof(GridWithBorders),
																new UIPropertyMetadata(Brushes.Black));

		public static readonly DependencyProperty GridLineThicknessProperty =
									DependencyProperty.Register("GridLineThickness",
																typeof(double),
																typeof(GridWithBorders),
																new UIPropertyMetadata(1.0d));



		public bool ShowGridLines
		{
			get { return (bool)GetValue(ShowGridLinesProperty); }
			set { SetValue(ShowGridLinesProperty, value); }
		}

		public Brush GridLineBrush
		{
			get { return (Brush)GetValue(GridLineBrushProperty); }
			set { SetValue(GridLineBrushProperty, value); }
		}

		public double GridLineThickness
		{
			get { return (double)GetValue(GridLineThicknessProperty); }
			set { SetValue(GridLineThicknessProperty, value); }
		}

		public GridWithBorders() : base()
		{
		}

		protected override void OnRender(DrawingContext dc)
		{
			if (this.ShowGridLines)
			{
				// only paint the lines because there is no sense painting the background.  
				// if the background were painted, it would cover the controls.

				// Horizontal Lines
				var skip = false;
				// Offsets come from the last layout pass. The first row's offset is 0, so its line
				// falls on the border's top edge.
				foreach (RowDefinition rd in RowDefinitions)
				{
					if (skip)
					{
						skip = false;
						continue;
					}

					// A new Pen is built for each line from the current brush and thickness.
					dc.DrawLine(new Pen(GridLineBrush, GridLineThickness), new Point(0, rd.Offset), new Point(ActualWidth, rd.Offset));
				}

				// Vertical Lines
				skip = false;
				foreach (ColumnDefinition cd in ColumnDefinitions)
				{
					if (skip)
					{
						skip = false;
						continue;
					}

					dc.DrawLine(new Pen(GridLineBrush, GridLineThickness), new Point(cd.Offset, 0), new Point(cd.Offset, ActualHeight));
				}

				// Only the outline is drawn, with a transparent fill. This adds the right and
				// bottom edges that row and column offsets never reach.
				dc.DrawRectangle(Brushes.Transparent, new Pen(GridLineBrush, GridLineThickness), new Rect(0, 0, ActualWidth, ActualHeight));
			}

			base.OnRender(dc);
		}
	}
}
