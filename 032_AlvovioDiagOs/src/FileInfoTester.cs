using System;
using System.Diagnostics.CodeAnalysis;


using Alvovio.Help;
using Alvovio.Help.DC;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

#pragma warning disable 1591    // using javadoc stlye docs here
namespace Alvovio.Diag.Os
{
/// <summary>
/// This class is a specialized version of the normal SharedDiagnostics FileInfo objects.  This adds the ability to set its values.
/// </summary>
public class FileInfoTester : FileInfo
	{
	string _NativePath = null;

	/// <summary>
	/// Returns only the value given through NativePathSet and ignores the base implementation.
	/// </summary>
	public override string NativePath
		{
		get { return _NativePath; }
		}

	/// <summary>
	/// These write-only setters let tests fill in values that the base type does not expose for
	/// writing.
	/// </summary>
	public string NativePathSet
		{
		set { _NativePath = value; }
		}

	public string SHA256Set
		{
		set { this.SHA256 = value; }
		}

	public string MD5Set
		{
		set { this.MD5 = value; }
		}

	public SigStatusType SigStatusSet
		{
		set { this.SigStatus = value; }
		}

	public FileInfoTester()
		{
		}

	public FileInfoTester( string fileName )
		{
		Name = fileName;
		}

	public void VersionSet( string company, string product, string version )
		{
		this.Version = new Os.FileVersionTester( company, product, version );
		}
	}
}
