namespace Alvovio.Diag.Framework
{
	public partial class DbFile
	{
		/// <summary>
		/// The translations of this session database, read through the file's own cache.
		/// </summary>
		public DbLang OpenDbLang(ObjectName source = null)
		{
			return new DbLang(FileNameInTemp, source ?? ObjectName.ParentMethod, true, _langdb_cache);
		}
	}
}
