/*
 * Adds a second path to a view that already exists, instead of storing a new view.
 */
using System.IO;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class ViewAlias : SdvView
    {
		public string TargetPath { get; set; }
		public override string DisplayedBy {
			get {
				return null;
			}
		}
		
		public override string XmlAssembly {
			get {
				return null;
			}
		}
		
		public override object XmlObject {
			get {
				return null;
			}
		}
		
		/// <summary>
		/// Looks up TargetPath under this profile and, if found, writes Path pointing at the same
		/// view and profile rows. A missing target or any exception writes nothing.
		/// </summary>
		public override void Write (Db db)
		{
			//Look up the targetPath
			try
			{
				SdViewPath path 	= SdViewPath.Lookup(db, this.ProfileName, this.TargetPath);
				if (path != null)
				{
					//Create a new path with the targetpath
					new SdViewPath (this.Path, path.ViewRowId, path.ProfileRowId).Write(db);
				}
			}
			catch
			{
				
			}
		}
    }
}
