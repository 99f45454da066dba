using System;
using System.IO;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// One session database file (.SdDb): the working copy in the temp folder, the file it was
	/// opened from, and the settings stored in it.
	/// </summary>
	public partial class DbFile : IDisposable
	{
		/// <summary>
		/// Translations read through OpenDbLang; they belong to the current file.
		/// </summary>
		protected readonly CacheTable<string, string> _langdb_cache = new CacheTable<string, string>(1000);

		public string FileNameInTemp { get; set; }
		public string FileNameOriginal { get; set; }
		public bool IsReadOnly { get; set; }

		/// <summary>
		/// True once the session has data that was not saved yet.
		/// </summary>
		public bool IsDirty { get; set; }

		public DbFileSettings Settings { get; private set; }

		public DbFile()
		{
			Settings = new DbFileSettings();
		}

		/// <summary>
		/// Makes fileName the current database and reads its settings.
		/// </summary>
		public void Write(string fileName)
		{
			FileNameInTemp = fileName;
			using (var db = OpenDb())
				Settings.Read(db);
		}

		public Db OpenDb()
		{
			return OpenDb(new ObjectName());
		}

		public Db OpenDb(ObjectName source)
		{
			return new Db(FileNameInTemp, source, IsReadOnly);
		}

		/// <summary>
		/// Closes every connection still open on the file, so it can be moved or deleted.
		/// </summary>
		public void Detach()
		{
			if (!String.IsNullOrEmpty(FileNameInTemp))
				Db.ForceClose(FileNameInTemp);
		}

		public void Dispose()
		{
			Detach();
			_langdb_cache.Clear();
		}
	}

	/// <summary>
	/// The settings a session database keeps in SdVarTbl: who wrote it, when and on which platform.
	/// </summary>
	public class DbFileSettings
	{
		public string SessionId { get; set; }
		public string Version { get; set; }
		public string Title { get; set; }
		public DateTime DateCreated { get; set; }
		public PlatformId PlatformId { get; set; }

		public void Read(Db db)
		{
			SessionId = DbVar.Get<string>(db, "Settings.SessionId", null);
			Version = DbVar.Get<string>(db, "Settings.Version", null);
			Title = DbVar.Get<string>(db, "Settings.Title", null);
			DateCreated = DbVar.Get<DateTime>(db, "Settings.DateCreated", DateTime.MinValue);
			PlatformId = DbVar.Get<PlatformId>(db, "Settings.PlatformId", PlatformId.None);
		}

		/// <summary>
		/// Stores the settings; a database written for the first time gets this run's session,
		/// time and platform.
		/// </summary>
		public void Write(DbFile dbFile)
		{
			if (String.IsNullOrEmpty(SessionId)) SessionId = PingSingleton.Current.SessionId;
			if (DateCreated == DateTime.MinValue) DateCreated = DateTime.Now;
			if (PlatformId == PlatformId.None) PlatformId = Path.DirectorySeparatorChar == '/' ? PlatformId.Unix : PlatformId.Windows;
			using (var db = dbFile.OpenDb())
			{
				var source = new ObjectName(this);
				DbVar.Set(db, "Settings.SessionId", SessionId, source);
				DbVar.Set(db, "Settings.Version", Version, source);
				DbVar.Set(db, "Settings.Title", Title, source);
				DbVar.Set(db, "Settings.DateCreated", DateCreated.ToString("yyyy-MM-dd HH:mm:ss"), source);
				DbVar.Set(db, "Settings.PlatformId", (int)PlatformId, source);
			}
		}
	}
}
