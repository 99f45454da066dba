using System;
using System.Linq;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
	/// <summary>
	/// Structure used for serializing points
	/// </summary>
	public struct Point
	{
		/// <summary>
		/// ToString joins the values with ':' so that Rectangle(string) can split them back apart.
		/// </summary>
		public int x, y;

		public Point(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString()
		{
			return x.ToString() + ":" + y;
		}
	}

	/// <summary>
	/// Structure used for serializing sizes
	/// </summary>
	public struct Size
	{
		public int width, height;

		public Size(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// This is true only when both dimensions are strictly smaller; an equal width or height
		/// gives false.
		/// </summary>
		public bool IsSmallerThan(Size that)
		{
			return width < that.width && height < that.height;
		}

		public override string ToString()
		{
			return width.ToString() + ":" + height;
		}
	}

	/// <summary>
	/// Structure used for serializing rectangles.
	/// </summary>
	public struct Rectangle
	{
		public Point origin;
		public Size size;

		public Rectangle(int x, int y, int width, int height)
		{
			this.origin = new Point(x, y);
			this.size = new Size(width, height);
		}

		public override string ToString()
		{
			return origin.ToString() + ":" + size.ToString();
		}

		/// <summary>
		/// The origin takes rect.Bottom rather than rect.Top, so a saved origin y is the bottom
		/// edge.
		/// </summary>
		public Rectangle(System.Drawing.Rectangle rect)
			: this(rect.Left, rect.Bottom, rect.Width, rect.Height) { }

		/// <summary>
		/// Parses "x:y:width:height", e.g. "0:1080:1920:1080"; any missing or bad part makes the
		/// whole rectangle zero instead of throwing.
		/// </summary>
		public Rectangle(string str)
		{
			try {
				var pieces = str.Split(':');
				this.origin = new Point(int.Parse(pieces[0]), int.Parse(pieces[1]));
				this.size = new Size(int.Parse(pieces[2]), int.Parse(pieces[3]));
			} catch {
				this.origin = new Point();
				this.size = new Size();
			}
		}
	}

	/// <summary>
	/// This class represents information about a display device.
	/// </summary>
	public class DisplayInfo
	{
		/// <summary>
		/// Gets the index of the display
		/// </summary>
		public int Index { get; private set; }

		/// <summary>
		/// Gets a value indicating whether or not this is the primary display
		/// </summary>
		public bool Primary { get; private set; }

		/// <summary>
		/// Gets a value indicating the number of bits per pixel used
		/// </summary>
		public int BitsPerPixel { get; private set; }

		/// <summary>
		/// Gets the bounds of the display
		/// </summary>
		public Rectangle Bounds { get; private set; }

		/// <summary>
		/// Gets the work area of the display
		/// </summary>
		public Rectangle WorkArea { get; private set; }

		/// <summary>
		/// Gets the device name of this display
		/// </summary>
		public string DeviceName { get; private set; }

		private DisplayInfo() { }

		internal DisplayInfo(Screen screen, int index)
		{
			this.Index = index;
			this.Primary = screen.Primary;
			this.BitsPerPixel = screen.BitsPerPixel;
			this.Bounds = new Rectangle(screen.Bounds);
			this.WorkArea = new Rectangle(screen.WorkingArea);
			this.DeviceName = screen.DeviceName;
		}

		/// <summary>
		/// Keys are numbered by screen index, e.g. "Screen.0.Bounds"; only the primary screen
		/// writes Screen.Primary.
		/// </summary>
		internal void Write(Db db, ObjectName source)
		{
			DbVar.Set(db, "Screen." + Index + ".BitsPerPixel", this.BitsPerPixel, source);
			DbVar.Set(db, "Screen." + Index + ".Bounds", this.Bounds.ToString(), source);
			DbVar.Set(db, "Screen." + Index + ".WorkArea", this.WorkArea.ToString(), source);
			DbVar.Set(db, "Screen." + Index + ".DeviceName", this.DeviceName, source);
			
			if (this.Primary)
				DbVar.Set(db, "Screen.Primary", Index, source);
		}

		/// <summary>
		/// Looks up the primary display information
		/// </summary>
		/// <param name="db">The database connection to use</param>
		/// <returns>The information requested, or <code>null</code> if
		/// the display information was not collected</returns>
		public static DisplayInfo LookupPrimary(Db db)
		{
			// Falls back to index 0 when no primary screen was recorded.
			var displayId = DbVar.Get<int>(db, "Screen.Primary", 0);
			return DisplayInfo.Lookup(db, displayId);
		}

		/// <summary>
		/// Looks up a display's information
		/// </summary>
		/// <param name="db">The database connection to use</param>
		/// <param name="index">The index of the display to lookup</param>
		/// <returns>The information requested, or <code>null</code> if
		/// the display information was not collected</returns>
		public static DisplayInfo Lookup(Db db, int index)
		{
			var bounds = DbVar.Get<string>(db, "Screen." + index + ".Bounds", "");
			// Bounds decides whether the screen exists; the other fields use defaults when they
			// are missing.
			if (string.IsNullOrEmpty(bounds))
				return null;
			else {
				return new DisplayInfo {
					Index = index,
					Primary = DbVar.Get<int>(db, "Screen.Primary", 0) == index,
					BitsPerPixel = DbVar.Get<int>(db, "Screen." + index + ".BitsPerPixel", 1),
					DeviceName = DbVar.Get<string>(db, "Screen." + index + ".DeviceName", ""),
					Bounds = new Rectangle(bounds),
					WorkArea = new Rectangle(DbVar.Get<string>(db, "Screen." + index + ".WorkArea", "0:0:0:0")),
				};
			}
		}

		/// <summary>
		/// Looks up all of the display informatiom
		/// </summary>
		/// <param name="db">The database connection to use</param>
		/// <returns>The list of display information</returns>
		public static DisplayInfo[] LookupAll(Db db)
		{
			// LookupAll gets no default count here, and an entry is null wherever a screen's
			// Bounds is missing.
			var cnt = DbVar.Get<int>(db, "Screen.Count");
			DisplayInfo[] result = new DisplayInfo[cnt];
			for (var i = 0; i < cnt; i++)
				result[i] = Lookup(db, i);
			return result;
		}
	}

	/// <summary>
	/// Class for collecting information about the display devices connected
	/// to this workstation.
	/// </summary>
	public class ScDisplays : Collector
	{

		public override SdCmdTbl.Status Run()
		{
			var source = new ObjectName(this);
			var screens = Screen.AllScreens;
			// The count is written before the per-screen values so that LookupAll can size its
			// array from it.
			DbVar.Set(Db, "Screen.Count", screens.Length, source);
			for (var i = 0; i < screens.Length; i++) {
				new DisplayInfo(screens[i], i).Write(Db, source);
			}
			return SdCmdTbl.Status.Done;
		}
	}
}
