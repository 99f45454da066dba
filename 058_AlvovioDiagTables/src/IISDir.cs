using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class IISDir : TableRow<IISDir, IISDirTbl>
	{
		[FieldProperty(typeof(IISDirTbl), IISDirTbl.Fields.RowId)]
		public Int64 RowId { get; set; }
		[FieldProperty(typeof(IISDirTbl), IISDirTbl.Fields.ParentIdFK)]
		public Int64 ParentId { get; set; }
		[FieldProperty(typeof(IISDirTbl), IISDirTbl.Fields.Name)]
		public String Name { get; set; }
		[FieldProperty(typeof(IISDirTbl), IISDirTbl.Fields.Path)]
		public String Path { get; set; }
		public IISDir()
		{
			ParentId = 0;
			Name     = String.Empty;
			Path     = String.Empty;
		}

		public static IISDir LookupByRowId(Db db, Int64 rowID)
		{
			SqlWhere where = new SqlWhere();
			where.And(IISDirTbl.RowId, SqlWhere.Operator.EqualTo, rowID);
			return Lookup(db, where);
		}
		public static IISDir LookupByPath(Db db, string path)
		{
			SqlWhere where = new SqlWhere();
			where.And(IISDirTbl.Path, SqlWhere.Operator.EqualTo, path);
			return Lookup(db, where, null);
		}

		/* PROPERTIES -------------------------------*/

		public IISProperty LookupProperty(Db db, string PropertyName, bool bSearchParents)
		{
			IISProperty property = null;
			try
			{
				SqlWhere where = new SqlWhere();
				where.And(IISPropertyTbl.ParentIdFK, SqlWhere.Operator.EqualTo, this.RowId);
				where.And(IISPropertyTbl.Name, SqlWhere.Operator.EqualTo, PropertyName);
				property = IISProperty.Lookup(db, where);
			}
			catch (NullReferenceException)
			{
				if (bSearchParents && (ParentId > 0))
				{
					IISDir p = LookupByRowId(db, ParentId);
					property = p.LookupProperty(db, PropertyName, bSearchParents);
				}
				else
				{
					property = null;
				}
			}
			return property;
		}
		public static List<IISDir> LookupWebSites(Db db)
		{
			List<IISDir> iisDirList = new List<IISDir>();
			try
			{
				SqlWhere where = new SqlWhere();
				where.And(IISPropertyTbl.Name, SqlWhere.Operator.EqualTo, "KeyType");
				where.And(IISPropertyTbl.Value, SqlWhere.Operator.Like, "IIsWebServer%");
				ICollection<IISProperty> iisPropertyList = IISProperty.LookupList(db, where);
				foreach (IISProperty keyType in iisPropertyList)
				{
					IISDir dir = IISDir.LookupByRowId(db, keyType.ParentId);
					iisDirList.Add(dir);
				}
			}
			catch (NullReferenceException)
			{
				// end of list.  Just return what we have
			}
			return iisDirList;
		}
		public ICollection<IISDir> GetWebApplications(Db db)
		{
			try
			{
				string clause = string.Format("rowid in ( select ParentIdFk from IISPropertyTbl where Name='KeyType' and Value = 'IIsWebApplication') and ParentIdFk = '{0}'", this.RowId);
				SqlWhere where = new SqlWhere();
				where.Clause = clause;
				return IISDir.LookupList(db, where);
			}
			catch (Exception)
			{
			}
			return null;
		}
		public ICollection<IISDir> GetVirtualDirectories(Db db)
		{
			try
			{
				string clause = string.Format("rowid in ( select ParentIdFk from IISPropertyTbl where Name='KeyType' and Value = 'IIsWebVirtualDir') and ParentIdFk = '{0}'", this.RowId);
				SqlWhere where = new SqlWhere();
				where.Clause = clause;
				return IISDir.LookupList(db, where);
			}
			catch (Exception)
			{
			}
			return null;
		}

		public static ICollection<IISDir> GetAllWebApplications(Db db)
		{
			List<IISDir> iisDirList = new List<IISDir>();
			try
			{
				SqlWhere where = new SqlWhere();
				where.And(IISPropertyTbl.Name, SqlWhere.Operator.EqualTo, "KeyType");
				where.And(IISPropertyTbl.Value, SqlWhere.Operator.Like, "IIsWebApplication%");
				ICollection<IISProperty> iisPropertyList = IISProperty.LookupList(db, where);
				foreach (IISProperty keyType in iisPropertyList)
				{
					IISDir dir = IISDir.LookupByRowId(db, keyType.ParentId);
					iisDirList.Add(dir);
				}
			}
			catch (Exception e)
			{
				e.ToString();
			}
			return iisDirList;
		}

		public static ICollection<IISDir> GetAllVirtualDirectories(Db db)
		{
			List<IISDir> iisDirList = new List<IISDir>();
			try
			{
				SqlWhere where = new SqlWhere();
				where.And(IISPropertyTbl.Name, SqlWhere.Operator.EqualTo, "KeyType");
				where.And(IISPropertyTbl.Value, SqlWhere.Operator.Like, "IIsWebVirtualDir%");
				ICollection<IISProperty> iisPropertyList = IISProperty.LookupList(db, where);
				foreach (IISProperty keyType in iisPropertyList)
				{
					IISDir dir = IISDir.LookupByRowId(db, keyType.ParentId);
					iisDirList.Add(dir);
				}
			}
			catch (Exception e)
			{
				e.ToString();
			}
			return iisDirList;
		}

		public static ICollection<IISDir> GetApplicationPools(Db db)
		{
			List<IISDir> iisDirList = new List<IISDir>();
			try
			{
				SqlWhere where = new SqlWhere();
				where.And(IISPropertyTbl.Name, SqlWhere.Operator.EqualTo, "KeyType");
				where.And(IISPropertyTbl.Value, SqlWhere.Operator.Like, "IIsApplicationPool%");
				ICollection<IISProperty> iisPropertyList = IISProperty.LookupList(db, where);
				foreach (IISProperty keyType in iisPropertyList)
				{
					IISDir dir = IISDir.LookupByRowId(db, keyType.ParentId);
					iisDirList.Add(dir);
				}
			}
			catch (Exception e)
			{
				e.ToString();
			}
			return iisDirList;
		}
	}

	public class IISDirTbl : Table
	{
		const string _tableName = "IISDirTbl";
		public static new String ToString() { return _tableName; }

		public enum Fields
		{
			[FieldEnum(FieldType.Autonum)] RowId,
			[FieldEnum(FieldType.Int64, FieldIndex.NC)] ParentIdFK,
			[FieldEnum(FieldType.Ascii, FieldIndex.NC)] Name,
			[FieldEnum(FieldType.Ascii)] Path
		}
		public new Fields Columns { get; private set; }

		/* Table Constructor - DO NOT EDIT */
		public static Field RowId        { get { return new Field(_tableName, Fields.RowId         ); } }
		public static Field ParentIdFK  { get { return new Field(_tableName, Fields.ParentIdFK   ); } }
		public static Field Name         { get { return new Field(_tableName, Fields.Name          ); } }
		public static Field Path         { get { return new Field(_tableName, Fields.Path          ); } }
	}
}
