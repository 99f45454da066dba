/*
 * Base for stored views: each subclass supplies the display name, the XML object and its assembly,
 * and Write saves them. Write finds the view profile named by ProfileName, creating it if the
 * lookup fails. It then writes an SdView row and links Path to that row under the profile.
 */
using System;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public abstract class SdvView
    {
        public string Path { get; set; }
        internal string ProfileName { get; set; }
        public abstract string DisplayedBy { get; }
        public abstract object XmlObject { get; }
        public abstract string XmlAssembly { get; }
        public ObjectName Source { get; set; }

        public SdvView()
        {
            this.ProfileName = "SymDiag";
            this.Source = new ObjectName();
        }
        public SdvView(ObjectName source, string path) : this()
        {
            this.Source = source;
            this.Path = path;
        }

        public virtual void Write(Db db)
        {

            var where = new SqlWhere();
			where.And(SdViewProfileTbl.Name, SqlWhere.Operator.Equal, this.ProfileName);
			SdViewProfile sdViewProfile = null;
			// A NullReferenceException from the lookup is taken to mean the profile is missing, so
			// a new profile with this name is written and used.
			try
			{
				sdViewProfile = TableRow<SdViewProfile, SdViewProfileTbl>.Lookup(db, where);
			}
			catch (NullReferenceException)
			{
				sdViewProfile = new SdViewProfile();
				sdViewProfile.Name = this.ProfileName;
				sdViewProfile.Write(db);
			}
            long rowId = SdView.Write(db, this.XmlAssembly, this.XmlObject, this.DisplayedBy, this.Source);
            // The path row needs the view's row id and the profile's row id, so it is written
            // last.
            new SdViewPath(this.Path, rowId, sdViewProfile.RowId).Write(db);
        }
    }
}
