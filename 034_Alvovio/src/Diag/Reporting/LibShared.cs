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

	/// <summary>
	/// Adds the list of products the UI action concerns.
	/// </summary>
	public class UiActionProducts : UiAction, IUiActionProducts {

		public List<ProductShortName> Products { get; set; }
	}

	public class UiActionResource : UiActionProducts, IUiActionResource {

		/// <summary>
		/// The value is reported under the name Data instead of Link.
		/// </summary>
		[ReportingColumn(Rename = "Data")]
		public string Link { get; set; }
	}

	public class FtpUploadFailed : UploadFailed, IFtpUploadFailed {

		/// <summary>
		/// The upload type is fixed here so every FTP failure reports as Ftp without the caller
		/// setting it.
		/// </summary>
		public FtpUploadFailed() {
			Type = UploadFailed.UploadType.Ftp;
		}

		public string FtpStatusCode { get; set; }

		/// <summary>
		/// Holds the status code as a number alongside the text form above.
		/// </summary>
		public int FtpStatusCodeI { get; set; }
	}

	/// <summary>
	/// Derives from ProductShortName, so the product name fields are included in this table
	/// alongside the columns below.
	/// </summary>
	[ReportTable("washelpful", IsForLuna = true, Options = ReportTable.OptionsType.PingColumns | ReportTable.OptionsType.InheritProperties, Comment = "Customer response to questions asked when SymDiag exits")]
	public class WasHelpful : ProductShortName {
		public override int CurrentJsonVersion { get { return 0; } }

		[ReportColumn("comment", Type = ReportColumn.DataType.Text, Default = ReportColumn.DefaultType.Null, Comment = "User comment")]
		public string Comment { get; set; }

		/// <summary>
		/// Has no column attribute, so the list itself is not written as a column of this table.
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
    public override int CurrentJsonVersion { get { return 0; } }

    [ReportColumn("display_width", Default = ReportColumn.DefaultType.Null, Comment = "The primary display width")]
    [ReportParseForKeyValue]
    public int? PrimaryWidth { get; set; }

    [ReportColumn("display_height", Default = ReportColumn.DefaultType.Null, Comment = "The primary display height")]
    [ReportParseForKeyValue]
    public int? PrimaryHeight { get; set; }

    /// <summary>
    /// The column name is normalized to value.
    /// </summary>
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

	[AttributeUsage(AttributeTargets.Property)]
	public class ReportingColumn : Attribute {
		public bool IsNotAColumn { get; set; }

		public string Rename { get; set; }
	}

	public class ReportingRegistrations {
		/// <summary>
		/// Maps each reporting interface to the concrete type that is created for it.
		/// </summary>
		public static Dictionary<Type, Type> TypeMap = new Dictionary<Type, Type> {
			{ typeof(IProductReporting), typeof(ProductReporting) },
			{ typeof(IProductShortName), typeof(ProductShortName) }
			, { typeof(ISdSystem), typeof(SdSystemReporting) }
		};
	}

	/// <summary>
	/// The lang column is declared on the class instead of on a property, with its value taken from
	/// the language lookup.
	/// </summary>
	[ReportColumn("lang", Type = ReportColumn.DataType.String, Size = 100, Lookup = ReportColumn.LookupType.Lang, Comment = "The ping language")]
	[ReportTable("run", IsForLuna = true, Options = ReportTable.OptionsType.PingColumns, Comment = "Information about the SymDiag run")]
	public sealed class Run : JsonPingVersion {
		public override int CurrentJsonVersion { get { return 0; } }

		[ReportParseForKeyValue]
		[ReportColumn("machine_id", Size = 40, Comment = "A machine id that is unique to the machine")]
		public string Machine_Id { get; set; }

		/// <summary>
		/// Marked as the key of the run table and matches the name of the collected archive.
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

		private string _SizeInBytes;

		[ReportParseForKeyValue]
		public string SizeInBytes {
			get { return _SizeInBytes; }
			set {
				_SizeInBytes = value;
				// A null or empty string leaves Size and SizeMb at their previous values; they are
				// not cleared.
				if (string.IsNullOrEmpty(value)) return;
				// Convert.ToInt64 throws on text that is not a whole number or is outside the long
				// range, after the raw string has already been stored.
				this.Size = Convert.ToInt64(value);
				// Size was just assigned from a long, so this check never returns early here.
				if (!this.Size.HasValue) return;
				// Rounds to the nearest whole megabyte of 1048576 bytes, so 1572864 bytes (1.5 MB)
				// gives 2 and 524287 bytes gives 0.
				this.SizeMb = (long)Math.Round(this.Size.Value / Convert.ToDouble(1048576), 0);
			}
		}

		[ReportColumn("size", Default = ReportColumn.DefaultType.Null)]
		public long? Size { get; set; }

		[ReportColumn("size_mb", Default = ReportColumn.DefaultType.Null)]
		public long? SizeMb { get; set; }
	}
}

namespace Alvovio.Diag.Database {
	public class ProdScan {

		/// <summary>
		/// Values are explicit so that adding or reordering members does not change existing
		/// numbers.
		/// </summary>
		public enum CategoryType {
			Unknown = 0,
			ForSupport = 1,
			Custom = 2,
			PreInstallation = 3,
			HealthCheck = 4,
			SecurityCheck = 5,
			Performance = 6,
			BestPractice = 7,
			RemoteInstallation = 8,
			WizProduct = 9,
			Debug = 10,
			InitialScan = 11,
			LpaData = 12,
			BasicLogs = 13,
			DetailedLogs = 14,
			MinimalForSupport = 15,
			ExtendedForSupport = 16,
			CustomFile = 17,
			DebugLogs = 18,
			ThreatScanReports = 19,
			IndependentTools = 20,
			DirectFix = 21,
			ProactiveServices = 22
		};
	}
}

namespace Alvovio.Diag.Framework {
	public class SdOs {
		public enum OsType {
			Unknown = 0,
			Win95 = 1,
			Win98 = 2,
			Win98SE = 3,
			WinMe = 4,
			NT351 = 5,
			NT40 = 6,
			NT2000 = 7,
			WinXP = 8,
			Win2003 = 9,
			Win2003_SBS = 10,
			Win2003R2 = 11,
			Win2003R2_SBS = 12,
			WinVista = 13,
			Win2008 = 14,
			Win2008_SBS = 15,
			Win7 = 16,
			Win2008R2 = 17,
			Win2008R2_SBS = 18,
			Win2008R2_SBS2011 = 19,
			Win8Client = 20,
			Win2012 = 21,
			Win81 = 22,
			Win2012R2 = 23,
			Win10 = 24,
			Win10Server = 25,
			Win2016 = 26,

			/// <summary>
			/// Operating system families start at separate hundreds, so Windows values stay below
			/// 100.
			/// </summary>
			OsX = 100,

			/// <summary>
			/// Members after Linux take no explicit values and number on from 200, so Rhel21 is 201
			/// and Rhel72 is 234. Inserting a member here shifts every later value.
			/// </summary>
			Linux = 200,
			Rhel21,
			Rhel30,
			Rhel31,
			Rhel32,
			Rhel33,
			Rhel34,
			Rhel35,
			Rhel40,
			Rhel41,
			Rhel42,
			Rhel43,
			Rhel44,
			Rhel45,
			Rhel50,
			Rhel51,
			Rhel52,
			Rhel53,
			Rhel54,
			Rhel55,
			Rhel56,
			Rhel57,
			Rhel58,
			Rhel59,
			Rhel510,
			Rhel60,
			Rhel61,
			Rhel62,
			Rhel63,
			Rhel64,
			Rhel65,
			Rhel66,
			Rhel67,
			Rhel70,
			Rhel71,
			Rhel72,
		}

		public enum OsArchitecture {
			/// <summary>
			/// The values are the bit widths rather than a sequence, so casting the enum to int
			/// gives 32 or 64.
			/// </summary>
			Win32 = 32,
			Win64 = 64
		}

		public enum OsPlatformType {
			Workstation = 0,
			Server = 1,
		}

		/// <summary>
		/// No explicit values are set, so members number from 0 in the order listed and reordering
		/// changes the stored numbers.
		/// </summary>
		public enum EditionType {
			Business,
			Core,
			DataCenter,
			Embedded,
			Enterprise,
			Essentials,
			Home,
			HomeBasic,
			HomePremium,
			Professional,
			Premium,
			Standard,
			Starter,
			Storage,
			Ultimate,
			Web
		}
	}
}
