/*
 * Holds a service account's user privileges, declared as content and extended from another
 * SvcUserPrivs resource.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Os
{
	[System.Windows.Markup.ContentProperty("Privs")]
	public class SvcUserPrivs: Resource
	{
		public List<UserPrivs> Privs { get; set; }

	    public SvcUserPrivs()
	    {
			Privs = new List<UserPrivs>();
	    }

		/// <summary>
		/// Appends rather than replaces, so entries already in Privs are kept; a null resource
		/// leaves the list unchanged.
		/// </summary>
		protected override void Fill(object resource)
		{
			if(resource != null)
			{
				foreach(var up in (resource as SvcUserPrivs).Privs)
				Privs.Add(up);
			}
		}
	}
}
