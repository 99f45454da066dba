/*
 * Holds a registry key path and a value name together as a small value type, both set by its
 * constructor.
 */
using Alvovio.Diag.Smr;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Smr
{
	internal struct RegValuePath
	{
		public string Key;
		public string Value;
		public RegValuePath(string key, string value)
		{
			this.Key = key;
			this.Value = value;
		}
	}
}
