using System;
using System.Runtime.InteropServices.ComTypes;

namespace Alvovio.Diag.Framework.Win.SMR
{
	/*
		interface IStream : public IUnknown
		{
			TINT64 GetSize() const = 0;
			void SetSize(__in const TINT64& iSize) = 0;
			TINT64 GetPosition() const = 0;
			void SetPosition(__in const TINT64& iPos) = 0;
			bool Write(__in const void* pBuffer, int iNumBytes) = 0;
			int Read(__in void* pBuffer, int iMaxBytes) = 0;
		};
	*/
	public class SmrStream : SymBase
	{
		CSymBase<VStream> _obj;

		internal SmrStream(IntPtr inst) : base(new CSymBase<VStream>(inst))
		{
			_obj = (CSymBase<VStream>)_inst;
		}

		internal SmrStream(CSymBase<VStream> obj) : base(obj)
		{
			_obj = obj;
		}

		public long Size
		{
			get { return _obj._vtbl.GetSize(Instance); }
			set { _obj._vtbl.SetSize(Instance, value); }
		}

		public long Position
		{
			get { return _obj._vtbl.GetPosition(Instance); }
			set { _obj._vtbl.SetPosition(Instance, value); }
		}

		/// <summary>
		/// A negative count means the whole array; a larger count than data.Length is not checked
		/// here.
		/// </summary>
		public void Write(byte[] data, int n_bytes = -1)
		{
			if (n_bytes < 0) { n_bytes = data.Length; }

			_obj._vtbl.Write(Instance, data, n_bytes);
		}

		/// <summary>
		/// Returns the number of bytes actually read, which may be less than requested.
		/// </summary>
		public int Read(byte[] data, int n_bytes = -1)
		{
			if (n_bytes < 0) { n_bytes = data.Length; }

			return _obj._vtbl.Read(Instance, data, n_bytes);
		}
	}

	public class SmrMemoryStream : SmrStream
	{
		public SmrMemoryStream() :
			base(new CSymBase<VStream>(ref OBJID.MemoryStream, ref IID.Stream))
		{
		}
	}

	/*
		interface IFileStream : public IStream
		{
			void SetFile(__in HANDLE hFile) = 0;
		};
	*/
	public class SmrFileStream : SmrStream
	{
		/// <summary>
		/// Holds both vtables of one native object: the stream methods through the base class and
		/// SetFile through _vtbl2.
		/// </summary>
		CSymBase<VStream, VFileStream> _obj;

		internal SmrFileStream() : this(new CSymBase<VStream, VFileStream>(ref OBJID.FileStream, ref IID.FileStream))
		{
		}

		internal SmrFileStream(IntPtr inst) : this(new CSymBase<VStream, VFileStream>(inst))
		{
		}

		internal SmrFileStream(CSymBase<VStream, VFileStream> obj) : base(obj)
		{
			_obj = obj;
		}

		public void SetFile(IntPtr handle)
		{
			_obj._vtbl2.SetFile(Instance, handle);
		}
	}

	/*
		interface IDigest : public IUnknown
		{
            void GetHash(DigestType::Alg alg, __out_bcount(iBufSize) BYTE *pbyHash, int iBufSize, __in const void *pInput, int iInputLen) const = 0;
            void GetHashString(DigestType::Alg alg, __out_bcount(iBufSize) LPWSTR pwszHash, int iBufSize, __in const void *pInput, int iInputLen) const = 0;
		};
	*/
	public class SmrDigest : SymBase
	{
		CSymBase<VDigest> _obj;
		internal SmrDigest() : this(new CSymBase<VDigest>(ref OBJID.Digest, ref IID.Digest))
		{
		}

		internal SmrDigest(IntPtr inst) : this(new CSymBase<VDigest>(inst))
		{
		}

		internal SmrDigest(CSymBase<VDigest> obj) : base(obj)
		{
			_obj = obj;
		}

		/// <summary>
		/// Hashes the first n_bytes of buffer, or all of it when n_bytes is negative.
		/// </summary>
		public byte[] GetHash(DigestAlgorithm alg, byte[] buffer, int n_bytes=-1)
		{
			if (n_bytes < 0) { n_bytes = buffer.Length; }
			return _obj._vtbl.GetHash(Instance, alg, buffer, n_bytes);
		}

		public string GetHashString(DigestAlgorithm alg, byte[] buffer, int n_bytes = -1)
		{
			if (n_bytes < 0) { n_bytes = buffer.Length; }
			// The native string is wrapped and released after its text has been copied into a
			// managed string.
			using (var str = new SmrString(_obj._vtbl.GetHashString(Instance, alg, buffer, n_bytes)))
			{
				return str;
			}
		}
	}
}
