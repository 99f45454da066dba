/*
 * Declares the data classes that carry reporting pings and UI or upload events, along with a
 * registry that maps reporting interfaces to their concrete classes. Ping classes are tied to
 * named report tables by ReportTable, and each of their properties becomes a column through
 * ReportColumn, which gives its name, size, default and description. Most classes only hold
 * properties. SdbzSize is the exception: assigning its raw size string also fills two derived
 * numeric columns.
 */
namespace Alvovio.Diag.Reporting {
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Windows.Forms;
	using System;
	using System.Linq;
	using System.Diagnostics;
	using System.Security.Cryptography;
	using System.Data.SqlClient;

	using Alvovio.Diag.Database;
	using Alvovio.Diag.Framework;

	public class UiActionProducts : UiAction, IUiActionProducts {

		public List<ProductShortName> Products { get; set; }
	}

	public class UiActionResource : UiActionProducts, IUiActionResource {

		/// <summary>
		/// The Link value is reported under the name "Data" instead of its property name.
		/// </summary>
		[ReportingColumn(Rename = "Data")]
		public string Link { get; set; }
	}

	public class FtpUploadFailed : UploadFailed, IFtpUploadFailed {

		/// <summary>
		/// Each FTP failure is tagged with the Ftp upload type at construction, so callers never
		/// set it themselves.
		/// </summary>
		public FtpUploadFailed() {
			Type = UploadFailed.UploadType.Ftp;
		}

		/// <summary>
		/// The status code is kept in two forms, as text and as an integer. Nothing here keeps the
		/// two in step.
		/// </summary>
		public string FtpStatusCode { get; set; }

		public int FtpStatusCodeI { get; set; }
	}

	[ReportTable("washelpful", IsForLuna = true, Options = ReportTable.OptionsType.PingColumns | ReportTable.OptionsType.InheritProperties, Comment = "Customer response to questions asked when SymDiag exits")]
	public class WasHelpful : ProductShortName {
		/// <summary>
		/// Version 0 of the ping's JSON form. The same override appears on every ping class here.
		/// </summary>
		public override int CurrentJsonVersion { get { return 0; } }

		[ReportColumn("comment", Type = ReportColumn.DataType.Text, Default = ReportColumn.DefaultType.Null, Comment = "User comment")]
		public string Comment { get; set; }

		/// <summary>
		/// This list has no ReportColumn attribute, unlike the other properties of the class.
		/// </summary>
		public List<ProductShortName> Products { get; set; }

		[ReportColumn("response", Size = 10, Comment = "User responce to question 1 is: None, Yes, No")]
		[ReportParseForKeyValue]
		public string Response { get; set; }

		[ReportColumn("response2", Size = 10, Comment = "User responce to question 2 is: None, Yes, No")]
		[ReportParseForKeyValue]
		public string Response2 { get; set; }

		[ReportColumn("component", Size = 20, Comment = "The component about which the question was asked.")]
		[ReportParseForKeyValue]
		public string Component { get; set; }

		[ReportColumn("isproductsvalid", Comment = "true if the Db was available when getting the list of scanned products")]
		[ReportParseForKeyValue]
		public bool IsProductsValid { get; set; }
	}

	public class MonitorOnError : ReportOnError, IMonitorOnError {
	}

	[ReportTable("os", IsForLuna = true, Options = ReportTable.OptionsType.PingColumns, Comment = "Information about the users OS")]
  public class OsInfoPing : JsonPingVersion {
    /// <summary>
    /// Both display sizes are nullable and default to null, so a missing value stays null rather
    /// than becoming a zero.
    /// </summary>
    public override int CurrentJsonVersion { get { return 0; } }

    [ReportColumn("display_width", Default = ReportColumn.DefaultType.Null, Comment = "The primary display width")]
    [ReportParseForKeyValue]
    public int? PrimaryWidth { get; set; }

    [ReportColumn("display_height", Default = ReportColumn.DefaultType.Null, Comment = "The primary display height")]
    [ReportParseForKeyValue]
    public int? PrimaryHeight { get; set; }

    [ReportColumn("symcnetwork", Size = 10, Default = ReportColumn.DefaultType.Null, NormalizeColumnName = "value", Comment = "If the network is internal or external to Alvovio")]
    [ReportParseForKeyValue]
    public string SyvenorNetwork { get; set; }

    [ReportColumn("name", Size = 200, Default = ReportColumn.DefaultType.Null, Comment = "The name of the os.")]
    [ReportParseForKeyValue]
    public string OsName { get; set; }

    [ReportColumn("arch", Size = 10, Default = ReportColumn.DefaultType.Null, Comment = "The architecture of the os.  Either Win64 or Win32")]
    [ReportParseForKeyValue]
    public string OsArch { get; set; }

    [ReportColumn("type", Size = 20, Default = ReportColumn.DefaultType.Null, Comment = "The SymDiag OsType of the os")]
    [ReportParseForKeyValue]
    public string OsType { get; set; }

    [ReportColumn("platform", Size = 20, Default = ReportColumn.DefaultType.Null, Comment = "The OS platform, either Workstation or Server.")]
    [ReportParseForKeyValue]
    public string OsPlatformType { get; set; }
  }

	/// <summary>
	/// The attribute can only be placed on properties. It carries two settings: a flag marking the
	/// property as not a column, and a replacement column name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ReportingColumn : Attribute {
		public bool IsNotAColumn { get; set; }

		public string Rename { get; set; }
	}

	public class ReportingRegistrations {
		/// <summary>
		/// Each reporting interface is mapped to the class that implements it. Keys must be unique,
		/// because a duplicate key in this initializer throws when the type is first used. The
		/// dictionary is public and static, so every caller shares the same instance and can change
		/// it.
		/// </summary>
		public static Dictionary<Type, Type> TypeMap = new Dictionary<Type, Type> {
			{ typeof(IProductReporting), typeof(ProductReporting) },
			{ typeof(IProductShortName), typeof(ProductShortName) }
			, { typeof(ISdSystem), typeof(SdSystemReporting) }
		};
	}

	/// <summary>
	/// The lang column is declared on the class itself, not on a property, and uses a language
	/// lookup.
	/// </summary>
	[ReportColumn("lang", Type = ReportColumn.DataType.String, Size = 100, Lookup = ReportColumn.LookupType.Lang, Comment = "The ping language")]
	[ReportTable("run", IsForLuna = true, Options = ReportTable.OptionsType.PingColumns, Comment = "Information about the SymDiag run")]
	public sealed class Run : JsonPingVersion {
		public override int CurrentJsonVersion { get { return 0; } }

		[ReportParseForKeyValue]
		[ReportColumn("machine_id", Size = 40, Comment = "A machine id that is unique to the machine")]
		public string Machine_Id { get; set; }

		/// <summary>
		/// This column is the table's key and defaults to null.
		/// </summary>
		[ReportColumn("sdbz_id", Size = 30, Key = ReportColumn.KeyType.Key, Default = ReportColumn.DefaultType.Null, Comment = "A string that matches up with the sdbz file name for matching with salesforce")]
		[ReportParseForKeyValue]
		public string IdDateTime { get; set; }

		[ReportParseForKeyValue]
		[ReportColumn("dotnetclr", Size = 10, Default = ReportColumn.DefaultType.Null, Comment = "The .Net manufacture.  Either Microsoft or Mono.")]
		public string DotNetCLR { get; set; }

		[ReportParseForKeyValue]
		[ReportColumn("runtype", Size = 10, Default = ReportColumn.DefaultType.Null, Comment = "silent or gui to indicate the type of run")]
		public string RunType { get; set; }

		[ReportColumn("islocaladmin", Size = 10, Default = ReportColumn.DefaultType.Null, Comment = "yes if the user is a local admin, otherwise no")]
		[ReportParseForKeyValue]
		public string IsLocalAdmin { get; set; }

		[ReportParseForKeyValue]
		[ReportColumn("edition", Size = 20, Default = ReportColumn.DefaultType.Null, Comment = "Indicates either Enterprise, Consumer, or null if viewer")]
		public string Edition { get; set; }
	}

	[ReportTable("sdbz", IsForLuna = true, Options = ReportTable.OptionsType.PingColumns | ReportTable.OptionsType.InheritProperties)]
	public class SdbzSize : JsonPingVersion {
		public override int CurrentJsonVersion { get { return 0; } }

		/// <summary>
		/// The raw string is stored as given, so the getter returns exactly what was assigned.
		/// </summary>
		private string _SizeInBytes;

		[ReportParseForKeyValue]
		public string SizeInBytes {
			get { return _SizeInBytes; }
			set {
				_SizeInBytes = value;
				// A null or empty value keeps the raw text but leaves Size and SizeMb at their
				// previous values.
				if (string.IsNullOrEmpty(value)) return;
				// The string must be a valid integer. Otherwise Convert.ToInt64 throws a
				// FormatException after the raw text has already been stored.
				this.Size = Convert.ToInt64(value);
				if (!this.Size.HasValue) return;
				// Bytes are divided by 1048576 (1024 × 1024) and rounded to whole megabytes.
				// Math.Round rounds halves to the nearest even number, so 3670016 bytes (3.5 MB)
				// gives 4, while 2621440 bytes (2.5 MB) gives 2.
				this.SizeMb = (long)Math.Round(this.Size.Value / Convert.ToDouble(1048576), 0);
			}
		}

		/// <summary>
		/// This column is filled only through the SizeInBytes setter, or by setting it directly.
		/// </summary>
		[ReportColumn("size", Default = ReportColumn.DefaultType.Null)]
		public long? Size { get; set; }

		[ReportColumn("size_mb", Default = ReportColumn.DefaultType.Null)]
		public long? SizeMb { get; set; }
	}
}
