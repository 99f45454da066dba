/*
 * Wraps a native user object that can be set from a token handle or a SID string and hands back
 * SID and token pointers; SmrConfiguration puts these objects into its ScanAsUsers collection.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace Alvovio.Diag.Framework.Win.SMR
{
	public class SmrUser : SymBase
	{
		CSymBase<VUser> _obj;
		public SmrUser() : this(new CSymBase<VUser>(ref OBJID.User, ref IID.User))
		{
		}

		internal SmrUser(IntPtr inst) : this(new CSymBase<VUser>(inst))
		{
		}

		internal SmrUser(CSymBase<VUser> obj) : base(obj)
		{
			_obj = obj;
		}

		public void SetUser(IntPtr token)
		{
			_obj._vtbl.SetUser(Instance, token);
		}

		public void SetUser(string sid)
		{
			_obj._vtbl.SetUser(Instance, sid);
		}

		public IntPtr GetSid()
		{
			return _obj._vtbl.GetSid(Instance);
		}

		public IntPtr GetToken()
		{
			return _obj._vtbl.GetToken(Instance);
		}
	}
}
