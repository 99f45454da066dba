using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Framework.Win.SMR
{
	/*
		interface IString : public IUnknown
		{
			UINT GetLength() const = 0;
			void __stdcall GetString(__out_z __deref_out LPCWSTR& pwzString) const = 0;
			void SetString(__in_z LPCWSTR pwzString) = 0;

			bool __stdcall ToUTF8( __out_bcount(uBufSize) char* pbyBuf,
				                    __in int iBufSize) const = 0;
			bool __stdcall FromUTF8( __in_z const char* pbyBuf,
				                      __in int iBufSize) = 0; // Use -1 for NULL terminated
		};
	*/
	public class SmrString : SymBase
	{
		CSymBase<VString> _obj;

		internal SmrString() : base(new CSymBase<VString>(ref OBJID.String, ref IID.String))
		{
			_obj = (CSymBase<VString>)_inst;
		}

		internal SmrString(string s) : this()
		{
			_obj._vtbl.SetString(Instance, s);
		}

		internal SmrString(SdSecureString s) : this()
		{
			_obj._vtbl.SetString(Instance, s);
		}

		internal SmrString(SmrString obj) : this()
		{
			_obj._vtbl.SetString(Instance, (string)obj);
		}

		internal SmrString(IntPtr inst) : base(new CSymBase<VString>(inst))
		{
			_obj = (CSymBase<VString>)_inst;
		}

		public int Length
		{
			get { return _obj._vtbl.GetLength(Instance); }
		}

		public void Set(string s)
		{
			_obj._vtbl.SetString(Instance, s);
		}

		/// <summary>
		/// A null wrapper converts to null, and so does a native string whose pointer is zero.
		/// </summary>
		public static implicit operator string(SmrString obj)
		{
			return obj == null ? null : obj.ToString();
		}
		[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
		public override string ToString()
		{
			IntPtr str = _obj._vtbl.GetString(Instance);
			// Copies the characters up to the terminating null into managed memory, so the result
			// outlives the native buffer.
			return str.ToInt64() == 0 ? null : Marshal.PtrToStringUni(str);
		}
	}
}
