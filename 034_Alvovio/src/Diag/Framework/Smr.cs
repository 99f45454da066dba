/*
 * Turns a SMR.ProgramType and target path into display text. Convert passes the type name through
 * Diag.Language.AppendLT. GetFilenameOrRegistryName labels registry targets of SystemSettings and
 * shows only the last path part otherwise.
 */
using System.IO;
using Alvovio.Diag.Framework.Win;
using SMR = Alvovio.Diag.Framework.Win.SMR;

namespace Alvovio.Diag.Framework
{
	public class Smr
	{
		public static string Convert(SMR.ProgramType type)
		{
			return Diag.Language.AppendLT(type.ToString());
		}

		public static string GetFilenameOrRegistryName(string target, SMR.ProgramType type)
		{
			switch (type)
			{
				case SMR.ProgramType.SystemSettings:
					if (target.StartsWith("hkey_", System.StringComparison.InvariantCultureIgnoreCase))
					{
						int s = target.IndexOf("\\\"");
						if (s < 0)
						{
							return "Registry key: " + Path.GetFileName(target);
						}
						// s points at the backslash, so s+1 keeps the opening quote of the value
						// name.
						return "Registry value: " + target.Substring(s+1);
					}
					else
					{
						return Path.GetFileName(target);
					}
				default:
					return Path.GetFileName(target);
			}
		}
	}
}
