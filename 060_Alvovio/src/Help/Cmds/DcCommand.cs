using System;
using System.Collections.Generic;
namespace Alvovio.Help.Cmds {
	/// <summary>
	/// Marks a data-collector command whose implementation lives in DataCollector.dll.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DcCommand : Attribute {
	}
	// ======================================
	public class DcCmdTypeLookup : TypeLookup<DcCommand> {
		protected override List<String> TargetAssemblies {
			get { return new List<String> { "DataCollector.dll" }; }
		}
		protected override List<String> SourceAssemblies {
			get { return new List<String> { "BrileRoShared.dll" }; }
		}
	}
}
