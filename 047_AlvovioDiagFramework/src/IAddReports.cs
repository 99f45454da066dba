/*
 * Contract for adding a script's reports under a scan id and source file.
 */
using System.Windows;
using System.Xml.Serialization;

using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
	public interface IAddReports
	{
		void Add (ScriptFileLoader scriptFileLoader, Script script, string scanGuid, string sourceFile);
	}
}
