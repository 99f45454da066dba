/*
 * Builds the table of recognized product versions, and every entry carries the caller's short
 * name, name and SFDC product name. A small class hierarchy sets each entry's support status in
 * its constructor. The object initializers in Versions then set the version strings and can
 * override that status.
 */
using System.Collections.Generic;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	internal static class DlpVersions
	{
		/// <summary>
		/// Base record that copies the three naming values; its constructor is protected, so
		/// entries are only created through the two status subclasses below.
		/// </summary>
		private class DlpProdVersion : SdProdVersion
		{
			protected DlpProdVersion(string shortName, string name, string sfdcName)
			{
				ShortName = shortName;
				Name = name;
				SfdcProduct = sfdcName;
			}
		}

		private class DlpProdVersionEof : DlpProdVersion
		{
			public DlpProdVersionEof(string shortName, string name, string sfdcName)
				: base(shortName, name, sfdcName)
			{
				// Runs after the base constructor, so every entry of this type starts as
				// ExtendedSupport unless an initializer changes it.
				Status = SdProdVersionTbl.VersionStatus.ExtendedSupport;
			}
		}

		private class DlpProdVersionSupported : DlpProdVersion
		{
			public DlpProdVersionSupported(string shortName, string name, string sfdcName)
				: base(shortName, name, sfdcName)
			{
				// Supported is the starting status for this type; an object initializer can still
				// replace it, because initializers run after the constructor.
				Status = SdProdVersionTbl.VersionStatus.Supported;
			}
		}

		/// <summary>
		/// Returns a new list on every call, ordered from 14.5 down to 10.0, so a caller that
		/// changes the result does not affect later calls.
		/// </summary>
		public static List<SdProdVersion> Versions(string shortName, string name, string sfdcName)
		{
			return new List<SdProdVersion>
			{
				new DlpProdVersionSupported(shortName, name, sfdcName)
				{
					// This initializer overrides the Supported status set by the constructor,
					// which makes 14.5 the only entry marked Current; its version string comes
					// from DlpLib.GetVersion, given the short name and two candidate build
					// strings.
					Status = SdProdVersionTbl.VersionStatus.Current,
					VersionString = DlpLib.GetVersion(shortName, "14.5.0.24028", "14.5.0.24034"), SfdcVersion = "14.5", HasSfdcEntry = true
				},
				new DlpProdVersionSupported(shortName, name, sfdcName) {VersionString = "14.0.1000.01028", SfdcVersion = "14.0.1", HasSfdcEntry = true},
				new DlpProdVersionSupported(shortName, name, sfdcName) {VersionString = "14.0.0.05018", SfdcVersion = "14.0", HasSfdcEntry = true},
 
				new DlpProdVersionSupported(shortName, name, sfdcName) {VersionString = "12.5.3000.01016", SfdcVersion = "12.5.3", HasSfdcEntry = true},
				new DlpProdVersionSupported(shortName, name, sfdcName) {VersionString = "12.5.2000.01063", SfdcVersion = "12.5.2", HasSfdcEntry = true},
				new DlpProdVersionSupported(shortName, name, sfdcName) {VersionString = "12.5.1000.01038", SfdcVersion = "12.5.1", HasSfdcEntry = true},
				new DlpProdVersionSupported(shortName, name, sfdcName) {VersionString = "12.5.0.20035", SfdcVersion = "12.5", HasSfdcEntry = true},

				new DlpProdVersionSupported(shortName, name, sfdcName) {VersionString = "12.0.1.01064", SfdcVersion = "12.0", HasSfdcEntry = true},
				new DlpProdVersionSupported(shortName, name, sfdcName) {VersionString = "12.0.0.30022", SfdcVersion = "12.0", HasSfdcEntry = true},

				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "11.6.3000.22065", SfdcVersion = "11.6.3", HasSfdcEntry = true},
				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "11.6.1000.20056", SfdcVersion = "11.6.1", HasSfdcEntry = true},
				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "11.6.0.19033", SfdcVersion = "11.6", HasSfdcEntry = true},
				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "11.5.1.0", Status = SdProdVersionTbl.VersionStatus.ExtendedSupport, SfdcVersion = "11.5.1", HasSfdcEntry = true},
				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "11.5.0.0", SfdcProduct = sfdcName, SfdcVersion = "11.5", HasSfdcEntry = true},
				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "11.1.0.0", SfdcVersion = "11.1", HasSfdcEntry = true},
				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "11.0.0.0", SfdcVersion = "11.0", HasSfdcEntry = true},

				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "10.5.0.06006", SfdcProduct = sfdcName, SfdcVersion = "10.5", HasSfdcEntry = true},
				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "10.5.0.0", SfdcProduct = sfdcName, SfdcVersion = "10.5", HasSfdcEntry = true},
				new DlpProdVersionEof(shortName, name, sfdcName) {VersionString = "10.0.0.0", SfdcVersion = "10.0", HasSfdcEntry = true},
			};
		}
	}
}
