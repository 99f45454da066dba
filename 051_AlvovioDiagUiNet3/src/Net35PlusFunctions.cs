using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// This class is all 'helper' functions that do things that are specific to .net 3 or C# 4.0.
	/// These function must be compiled in a way where they are never even checked if not needed in .net 2.0, thus they
	/// are put in a seperate namespace that is instansiated in non-.net 3.5 only when someone uses one of the function.
	/// In .net 4.0 you can get class refferences and new alignment property, so we can get rid of this whole file when
	/// we go to fully .net 4.0, and can get rid of the Mouseover with .net 4 usage of .NET.
	/// </summary>
	public static class Net35PlusFunctions
	{
		public static void SetShowActivated( this Window window, bool showActivated )
		{
			window.ShowActivated = showActivated;
		}

		private static bool? _IsOnlyNet3 = null;
		/// <summary>
		/// determines if the machine is .NET 3.0 only, or if it has the latest .net.
		/// specifically, it is true if MaxVersionNo is 3.0
		/// </summary>
		/// <returns>true if .net 3+ only, false if .net4+</returns>
		public static bool IsOnlyNet3()
		{
			if( _IsOnlyNet3 == null ) // no need to lock since worst case is a few extra lookups when multi-threaded and the table is read-only
			{
				DotNet dn = null;
				// The database handle is disposed right after the lookup, so only the version
				// string is kept.
				using( var db = App.Current.Sdb.OpenDb() ) { dn = DotNet.Lookup(db, App.Current.ExecutionDir); }
				// The result is cached for the life of the process; any MaxVersionNoV value other
				// than exactly "3.0" counts as a newer runtime.
				_IsOnlyNet3 = dn.MaxVersionNoV.Equals("3.0");
			}
			return _IsOnlyNet3.Value;
		}

		/// <summary>
		/// used on SMR icons, shows a nice animation of the image zooming into the center of it, starting out full sized.
		/// </summary>
		/// <param name="image">the icon to animate</param>
		public static void SmrImageClickedEffect( Image image )
		{
			// add a drop shadow, so it looks like it is zooming out of the image (note, we overuse resources here, since citizen names use image too. But cheap)
			if( image.Effect == null )
			{
				// The shadow is created once per image and then reused, so repeated clicks only
				// restart the animation on the existing effect.
				var effect = new DropShadowEffect();
				effect.Color = Colors.DarkSlateBlue;
				effect.BlurRadius = 40;
				effect.Direction = 0;
				effect.Opacity = 0.6;
				effect.RenderingBias = RenderingBias.Performance;
				// Zero depth with direction 0 centres the glow on the image instead of offsetting
				// it.
				effect.ShadowDepth = 0;
				image.Effect = effect;
			}
			// do the fade
			var animation = new DoubleAnimation();
			animation.From = 0;
			animation.To = 1;
			animation.AutoReverse = true;
			// With AutoReverse the opacity goes 0 to 1 and back, so one click glows for about 820
			// ms in total.
			animation.Duration = new Duration( new TimeSpan( 0, 0, 0, 0, 410 ) );
			image.Effect.BeginAnimation( DropShadowEffect.OpacityProperty, animation );
		}
	}
}
