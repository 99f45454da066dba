/*
 * A view that pairs a SQL query with the members of an enum type. It is stored as a Data struct
 * holding the serialized query and, for each member, its numeric value and localization key.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework.Views
{
    // This is pretty general.  It shows a table of enum flags, and what's
    // set in each of them.  It gets ObjectNames from the given SQL statement.

    public class ScEnumFlagsView : SdvView
    {
		public Sql Sql { get; set; }
		public Type EnumType
		{
			get { return _type; }
			set
			{
				_type = value;

				// A type that isn't an enum is still stored, but EnumValues is left unchanged.
				if (_type.IsEnum)
				{
					this.EnumValues.Clear();

					foreach (Enum m in Enum.GetValues(_type))
					{
						try
						{
							// A member that fails conversion is shown in a message box and
							// skipped, and the loop goes on with the rest.
							this.EnumValues.Add(new Data.EnumValue(m));
						}
						catch (Exception ex)
						{
							SdMessageBox.Show(ex.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// The field initializer runs before the constructor body, so the EnumType setter called
		/// there can clear and fill this list.
		/// </summary>
		private List<Data.EnumValue> EnumValues = new List<Data.EnumValue>();
		private Type _type;

		public ScEnumFlagsView (Sql sql, Type enum_type, ObjectName source, string path) :
			base (source, path)
		{
			this.Sql = sql;
			this.EnumType = enum_type;
		}

		public override string DisplayedBy 
		{
			get { return "SdvData.EnumFlags"; }
		}

		public override object XmlObject 
		{
			get { return new Data (new SqlSelectSerialize (this.Sql), this.EnumValues); }
		}

		public override string XmlAssembly 
		{
			get { return "ScriptEngine.dll"; }
		}

		[Serializable]
		public struct Data
		{
			public SqlSelectSerialize Sql;
			public List<EnumValue> EnumValues;

			internal Data (SqlSelectSerialize sql, List<EnumValue> values)
			{
				this.Sql = sql;
				this.EnumValues = values;
			}

			[Serializable]
			public struct EnumValue
			{
				public UInt64 value;
				public string name;

				public EnumValue (Enum item)
				{
					// A negative underlying value makes this conversion throw, and the catch in
					// EnumType's setter handles it.
					this.value = Convert.ToUInt64 (item);
					// Example: member Bold of an enum named FontFlags gives "FontFlags_Bold_LT".
					this.name = item.GetType ().Name + "_" + item.ToString () + "_LT";
				}
			}
		}
    }
}
