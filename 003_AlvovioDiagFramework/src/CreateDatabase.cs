using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace Alvovio.Diag.Framework {
	//#################################### CreateDb class
	public class CreateDb {
		#region Members
		private string _DatabaseDefinitionFile;
		private string _DatabaseFile;
		private Status _Status = Status.Ok;
            private Db _Db;
		#endregion

		/// <summary>
		/// The status of execution to create new database
		/// </summary>
		public enum Status { Ok = 0, Error = 1 };

		/// <summary>
		/// Debug Log to record exceptions
		/// </summary>
		public string DebugLogFile { private get; set; }

		/// <summary>
		/// Checks if data is available
		/// </summary>
		public bool IsDataAvailable { private get; set; }

		/// <summary>
		/// Supports only the specified name space
		/// </summary>
		public string OnlyNameSpace { private get; set; }


        /// <summary>
		/// Create a new database object from an existing Database
		/// </summary>
		public CreateDb(Db db) {
            _Db = db;
		}


        /// <summary>
        /// Create a new database object
        /// </summary>
        /// <param name="databaseDefinitionFile">The file containing class that include database table definitions</param>
        public CreateDb(string databaseDefinitionFile) {
            _DatabaseDefinitionFile = databaseDefinitionFile;
            // The default target sits beside the definition file with the .SdDb extension, e.g.
            // Defs.dll gives Defs.SdDb in the same folder.
            _Db = new Db(new ObjectName(this));
            string dirStr = Path.GetDirectoryName(databaseDefinitionFile);
            string databaseFileName = Path.GetFileNameWithoutExtension(databaseDefinitionFile) + ".SdDb";
            _DatabaseFile = Path.Combine(dirStr, databaseFileName);
        }

        
        /// <summary>
        /// Create a new database object
        /// </summary>
        /// <param name="databaseDefinitionFile">The file containing class files that include database table definitions</param>
        /// <param name="databaseFile">Database file to be created</param>
        public CreateDb(string databaseDefinitionFile, string databaseFile) : this(databaseDefinitionFile) {
            // The one-argument constructor runs first, so only the target path is replaced here.
            _DatabaseFile = databaseFile;
        }


		/// <summary>
		/// Create new empty database
		/// </summary>
		public Status New() {
			// Order: the file is recreated, then tables, views and seed data are written inside
			// one transaction, then ANALYZE runs on the committed data.
			OpenDb();		// Open database			
				Sql.TransactionBegin(_Db);		
				RefelectOverDb();
				if (IsDataAvailable)
					InsertData();
				// A DbException from commit or ANALYZE sets _Status to Error.
				try { Sql.TransactionEnd(_Db); Sql.ExecuteNonScalar(_Db, "ANALYZE"); }
				catch (DbException) { _Status = Status.Error; }
				if (_Db != null)
					_Db.Close();
			return _Status;
		}

		/// <summary>
		/// Opens the database
		/// </summary>
		private void OpenDb() {
			// Clean up existing database file
			if (System.IO.File.Exists(_DatabaseFile))
				System.IO.File.Delete(_DatabaseFile);
			

			// Open/create new database
            _Db.IsFileCheckedOnOpen = false;		// Should always be a new db, don't check
            // Any existing file was deleted just before, so the database always starts empty and
            // the open-time file check is skipped.
            _Db.Open(_DatabaseFile, false, true);
		}


		/// <summary>
		/// Reflects over the method supplied
		/// </summary>
		private void RefelectOverDb() {
			try {
				Assembly databaseAssembly = VerifiedAssembly.LoadFrom(_DatabaseDefinitionFile);
				Type[] types = databaseAssembly.GetTypes();
				if (databaseAssembly != null) {
                    foreach (Type type in types) {
                        // The namespace filter applies to tables only; every view in the assembly
                        // is created.
                        bool OnlyNameSpaceOK = String.IsNullOrEmpty(OnlyNameSpace) || OnlyNameSpace.Equals(type.Namespace);
                        if (typeof(Table).IsAssignableFrom(type)) {
                            if (OnlyNameSpaceOK)
                                TableCreate(Activator.CreateInstance(type) as Table);
                        }
                    }
                    // Views are created after all tables so their SQL can refer to any of them.
                    foreach (Type type in types)
                        if (typeof(IDbView).IsAssignableFrom(type))
                            CreateView(Activator.CreateInstance(type) as IDbView);
				}
			} catch (Exception ) { _Status = Status.Error; }
		}

        /// <summary>
        /// Creates a table based on a Table definition
        /// </summary>
        public void TableCreate(Table table) {
            // An existing table is left as it is, so a table defined twice is not recreated.
            if (!_Db.IsValidTable(table.ToString())) {
                List<string> _IndexList;
                string createSql_str = CreateTable.Sql(table, out _IndexList);
                try {
                    Sql.ExecuteNonScalar(_Db, createSql_str);
                    // Indexes run after CREATE TABLE because they refer to the table.
                    CreateIndexes(_IndexList);
                } catch (DbException e) {
                    SdMessageBox.Show(string.Format("CreateTable {0}, SQL: {1},  Error: DbException: {2}", GetTableName(table.ToString()), createSql_str, e.ToString()));
                } catch (InvalidOperationException e) {
                    SdMessageBox.Show(string.Format("CreateTable {0} Error: InvalidOperationException: {1}", GetTableName(table.ToString()), e.ToString()));
                } catch (StackOverflowException e) {
                    SdMessageBox.Show(string.Format("CreateTable {0} Error: StackOverflowException: {1}",GetTableName(table.ToString()), e.ToString()));
                }
            }
        }

        private void CreateIndexes(List<string> _IndexList) {
            if (_IndexList != null)
                foreach (string indexString in _IndexList)
                    Sql.ExecuteNonScalar(_Db, indexString);
        }

		/// <summary>
		/// Creates view from pugin that defines view
		/// </summary>
		/// <param name="view">The plug-in that defines the view</param>
		private void CreateView(IDbView view) {
			try {
				Sql.ExecuteNonScalar(_Db, view.ViewSql);
			} catch (DbException e) {
				SdMessageBox.Show(string.Format("CreateView {0} Error: DbException: {1}", view.ToString(), e.ToString()));
			} catch (InvalidOperationException e) {
				SdMessageBox.Show(string.Format("CreateView {0} Error: InvalidOperationException:{1} ", view.ToString(), e.ToString()));
			} catch (StackOverflowException e) {
				SdMessageBox.Show(string.Format("CreateView {0} Error: StackOverflowException: {1}", view.ToString(), e.ToString()));
			}
		}

		/// <summary>
		/// Inserts data using xml with the same name as the database
		/// </summary>
		private void InsertData() {
			string dataDir = null;
			string dir = _DatabaseDefinitionFile;
			// Walks up from the definition file path itself: Defs.dll\Data, then its folder's
			// Data, then each parent's, and the nearest existing one wins.
			while (dir != null && dataDir == null) {
				dataDir = Path.Combine(dir, "Data");
				if (!Directory.Exists(dataDir))
					dataDir = null;
				dir = Path.GetDirectoryName(dir);
			}
			if (dataDir != null)
				InsertData(dataDir);
		}

		/// <summary>
		/// Inserts data from a particular directory
		/// </summary>
		/// <param name="dataDir">The directory from which to get XML data</param>
		private void InsertData(string dataDir) {
			// Every .xml file in the folder is loaded, in the order Directory.GetFiles returns
			// them.
			string[] xmlFiles = Directory.GetFiles(dataDir, "*.xml");
			foreach (string xmlFile in xmlFiles)
                XmlToSql.InsertXml(_Db, xmlFile);
		}

		/// <summary>
		/// Displays the error message
		/// </summary>
		/// <param name="errMessage">The error message to show</param>
		private void DisplayError(string errMessage) {
			SdMessageBox.Show("Error: " + errMessage);
		}

        /// <summary>
        /// Gets the actual table name from the fully qualified table name.
        /// </summary>
        /// <param name="tableName">Fully Qualified Table name</param>
        /// <returns>Actual table name</returns>
        internal static string GetTableName(string tableName) {
            // Keeps the text after the last dot: "Ns.Sub.Users" gives "Users"; a name without dots
            // is returned whole.
            string[] temp = tableName.Split('.');
            return temp[temp.Length - 1];
        }
	}

	/// <summary>
	/// This is a class that is used to create the table
	/// </summary>
	public class CreateTable {
		#region Members
		private System.Text.StringBuilder _Fields = new System.Text.StringBuilder();
		private Table _Table;
		private List<string> _PrimaryKeys = new List<string>();
		#endregion

		/// <summary>
		/// Create a system.data.datatable definition from an enumeration type
		/// </summary>
		public static System.Data.DataTable FromEnum<T>(string table_name) where T : struct {
			// The enum requirement is checked at run time because the struct constraint admits any
			// value type.
			if (!typeof(T).IsEnum)
				throw new InvalidOperationException("Must specify an enumeration type for FromEnum");
			System.Data.DataTable dt = new System.Data.DataTable(table_name);
			foreach (T value_type in Enum.GetValues(typeof(T))) {
				string name = value_type.ToString();
				System.Type column = GetColumnType(typeof(T), name);
				dt.Columns.Add(new System.Data.DataColumn(name, column));
			}
			return dt;
		}

		/// <summary>
		/// Get Column Type based on FieldEnumAttribute of an Enumeration within an Enumeration Type
		/// </summary>
		/// <param name="enum_type">C# Enumeration type that will be used to generate a table</param>
		/// <param name="enum_value_name">The enumeration value name that will be turned into a column name</param>
		/// <returns>Column C# type</returns>
		private static System.Type GetColumnType(System.Type enum_type, string enum_value_name) {
			FieldEnumAttribute fa = GetColumnAttribute(enum_type, enum_value_name);
			// A member without FieldEnumAttribute becomes a string column.
			return fa == null ? typeof(string) : fa.Type.ToCSharpType();
		}

		/// <summary>
		/// Get attribute
		/// </summary>
		private static FieldEnumAttribute GetColumnAttribute(System.Type enum_type, string enum_value_name) {
			System.Reflection.MemberInfo[] mi = enum_type.GetMember(enum_value_name);
			if (mi != null) {
				foreach (System.Reflection.MemberInfo member_info in mi) {
					// Only the first matching member and its first attribute are used.
					object[] attributes = member_info.GetCustomAttributes(typeof(FieldEnumAttribute), false);
					if (attributes == null)
						break;
					foreach (object attribute in attributes) {
						return attribute as FieldEnumAttribute;
					}
					break;
				}
			}
			return null;
		}
		/// <summary>
		/// Creates table
		/// </summary>
		/// <param name="table">The table definition</param>
		/// <param name="indexList">The index creation statements</param>
		public static string Sql(Table table, out List<string> indexList) {
			CreateTable create_table = new CreateTable(table);
			indexList = create_table.IndexList;
			return create_table.Sql();
		}
		internal List<string> IndexList { get; private set; }
		internal CreateTable(Table table) {
			_Table = table;
			IndexList = new List<string>();
		}

		/// <summary>
		/// Create table command
		/// </summary>
		private string Sql() {
			// Only enum-typed properties contribute columns, one per public static member of each
			// enum.
			foreach (PropertyInfo propertyInfo in _Table.GetType().GetProperties())
				if (propertyInfo.PropertyType.IsEnum)
					CreateField(propertyInfo);
			// One table constraint for all key columns: SQLite takes one primary key per table.
			if (_PrimaryKeys.Count > 0)
				_Fields.AppendFormat(",Primary Key ({0}) ON CONFLICT IGNORE", String.Join(",", _PrimaryKeys));
			return String.Format("Create table {0} ({1})", CreateDb.GetTableName(_Table.ToString()), _Fields.ToString());
		}


		/// <summary>
		/// Creates field
		/// </summary>
		/// <param name="pi">The property info</param>
		private void CreateField(PropertyInfo pi) {
			FieldInfo[] fields = pi.PropertyType.GetFields(BindingFlags.Public | BindingFlags.Static);
			FieldInfo firstField = fields[0];
			foreach (FieldInfo fi in pi.PropertyType.GetFields(BindingFlags.Public | BindingFlags.Static)) {
				try {
					// rowid is skipped because SQLite provides it implicitly; a member that throws
					// is skipped without stopping the rest.
					foreach (FieldEnumAttribute field in fi.GetCustomAttributes(typeof(FieldEnumAttribute), false) as FieldEnumAttribute[])
						if (!fi.Name.Equals("rowid", StringComparison.OrdinalIgnoreCase))
							AddField(fi.Name, field);
				} catch (Exception ) { /* Added for Code Analysis */ }
			}
		}

		/// <summary>
		/// Adds field
		/// </summary>
		/// <param name="fieldName">The field name</param>
		/// <param name="field">Field enum attributes</param>
		private void AddField(string fieldName, FieldEnumAttribute field)
		{
			// A comma goes only between field definitions, never before the first.
			if (_Fields.Length > 0)
				_Fields.Append(",");
			_Fields.AppendFormat("{0} {1}", fieldName, field.GetFieldTypeStr());

			if (field.FieldNull == FieldNull.NotNull)
				_Fields.Append(" NOT NULL");

			// With ON CONFLICT IGNORE, an insert with a duplicate key is silently dropped; plain
			// indexes go to IndexList as separate Table_Field_IDX statements.
			if (field.Index == FieldIndex.Primary)
				_PrimaryKeys.Add(fieldName);

            else if (field.Index == FieldIndex.Index)
				IndexList.Add(string.Format("CREATE INDEX {0}_{1}_IDX ON {0}({1})", CreateDb.GetTableName(_Table.ToString()), fieldName));
                
        }
	}
}
