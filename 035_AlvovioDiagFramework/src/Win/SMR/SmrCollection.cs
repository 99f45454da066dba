using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Framework.Win.SMR
{
	/*
		interface ICollection : public IUnknown
		{
			UINT GetCount() const = 0;
			INDEX GetKeyAt(UINT uIndex = 0) = 0;
				// returns 0 if invalid

			bool Exists(INDEX uKey) const = 0;

			ItemType::Enum GetType(INDEX uKey) const = 0;

			bool Remove(INDEX uKey) = 0;
			void RemoveAll() = 0;

			bool Set(INDEX uKey, bool bVal) = 0;
			bool Set(INDEX uKey, int iVal) = 0;
			bool Set(INDEX uKey, uint64 u64Val) = 0;
			bool Set(INDEX uKey, ISymBase *pVal) = 0;
			bool Set(INDEX uKey, IString *pVal) = 0;
			bool Set(INDEX uKey, HANDLE pVal) = 0;

			bool Get(INDEX uKey, bool &bVal) const = 0;
			bool Get(INDEX uKey, int &iVal) const = 0;
			bool Get(INDEX uKey, uint64 &u64Val) const = 0;
			bool Get(INDEX uKey, ISymBase *&pInterface) const = 0;
			bool Get(INDEX uKey, IString *&pString) const = 0;
			bool Get(INDEX uKey, HANDLE &pHandle) const = 0;
		};
	*/
	public class SmrCollection : SymBase, IEnumerable<KeyValuePair<int, object>>
	{
		/// <summary>
		/// Typed view of the same native object held in _inst, kept so each call reaches the
		/// collection vtable without a cast.
		/// </summary>
		CSymBase<VCollection> _obj;

		internal SmrCollection() : base(new CSymBase<VCollection>(ref OBJID.Collection, ref IID.Collection))
		{
			_obj = (CSymBase<VCollection>)_inst;
		}

		internal SmrCollection(IntPtr inst) : base(new CSymBase<VCollection>(inst))
		{
			_obj = (CSymBase<VCollection>)_inst;
		}

		/// <summary>
		/// Keys are assigned densely from 0 in enumeration order, so a list of three strings
		/// becomes keys 0, 1 and 2.
		/// </summary>
		internal SmrCollection(ICollection<string> elements) : this()
		{
			int index = 0;
			foreach (string str in elements)
			{
				// The temporary SmrString is not disposed here, so the collection is left holding
				// the only managed wrapper's reference.
				Set(index++, new SmrString(str));
			}
		}

		internal SmrCollection(ICollection<SymBase> elements) : this()
		{
			int index = 0;
			foreach (SymBase value in elements)
			{
				Set(index++, value);
			}
		}

		public int Count
		{
			get { return _obj._vtbl.GetCount(Instance); }
		}

		/// <summary>
		/// Index is a position from 0 to Count-1, not a key; an index outside that range throws
		/// instead of returning the native 0.
		/// </summary>
		public int GetKeyAt(int index)
		{
			int key;
			if (!_obj._vtbl.GetKeyAtIndex(Instance, index, out key))
			{
				throw new ArgumentOutOfRangeException();
			}

			return key;
		}

		public bool Contains(int key)
		{
			return _obj._vtbl.GetExists(Instance, key);
		}

		/// <summary>
		/// A failed native lookup is reported as ItemType.None rather than as an exception.
		/// </summary>
		public ItemType GetTypeOf(int key)
		{
			ItemType type;
			if (!_obj._vtbl.GetType(Instance, key, out type))
			{
				return ItemType.None;
			}

			return type;
		}

		public bool Remove(int key)
		{
			return _obj._vtbl.Remove(Instance, key);
		}

		public void RemoveAll()
		{
			_obj._vtbl.RemoveAll(Instance);
		}

		public bool Set(int key, bool value)
		{
			return _obj._vtbl.Set(Instance, key, value);
		}

		public bool Set(int key, int value)
		{
			return _obj._vtbl.Set(Instance, key, value);
		}

		public bool Set(int key, long value)
		{
			return _obj._vtbl.Set(Instance, key, value);
		}

		/// <summary>
		/// Throws NullReferenceException on a null value, because Instance is read before the
		/// native call.
		/// </summary>
		public bool Set(int key, SymBase value)
		{
			return _obj._vtbl.Set(Instance, key, value.Instance);
		}

		public bool Set(int key, SmrString value)
		{
			return _obj._vtbl.Set(Instance, key, value.Instance);
		}

		/// <summary>
		/// The temporary native string is released after the call, so the collection must take its
		/// own reference to keep the value.
		/// </summary>
		public bool Set(int key, string value)
		{
			using (SmrString temp = new SmrString(value))
			{
				return Set(key, temp);
			}
		}
		
		public bool Set(int key, SdSecureString value)
		{
			using (SmrString temp = new SmrString(value))
			{
				return Set(key, temp);
			}
		}

		public bool Set(int key, IntPtr value)
		{
			return _obj._vtbl.Set(Instance, key, value);
		}

		public bool TryGet(int key, out bool value)
		{
			return _obj._vtbl.Get(Instance, key, out value);
		}

		public bool TryGet(int key, out int value)
		{
			return _obj._vtbl.Get(Instance, key, out value);
		}

		public bool TryGet(int key, out long value)
		{
			return _obj._vtbl.Get(Instance, key, out value);
		}

		/// <summary>
		/// The returned wrapper is new on each call and belongs to the caller, who must dispose it.
		/// </summary>
		public bool TryGet(int key, out SymBase value)
		{
			IntPtr instValue;
			if (_obj._vtbl.Get(Instance, key, out instValue))
			{
				value = new SymBase(new CSymBase(instValue));
				return true;
			}

			value = null;
			return false;
		}

		public IEnumerator<KeyValuePair<int, object>> GetEnumerator()
		{
			// Call Count before each GetKeyAt() in case the collection
			//  changes.  If the collection changes, GetKeyAt() could
			//  return an invalid key.
			for (int index = 0; index < Count; index++)
			{
				// A key that has a type but cannot be read means the collection changed or the
				// type is unsupported, so enumeration stops with InvalidOperationException.
				int key = GetKeyAt(index);
				ItemType type = GetTypeOf(key);
				switch (type)
				{
					case ItemType.Bool:
						bool bvalue;
						if (!TryGet(key, out bvalue))
						{
							throw new InvalidOperationException();
						}
						yield return new KeyValuePair<int, object>(key, bvalue);
						break;
					case ItemType.Int:
						int ivalue;
						if (!TryGet(key, out ivalue))
						{
							throw new InvalidOperationException();
						}
						yield return new KeyValuePair<int, object>(key, ivalue);
						break;
					case ItemType.Long:
						long lvalue;
						if (!TryGet(key, out lvalue))
						{
							throw new InvalidOperationException();
						}
						yield return new KeyValuePair<int, object>(key, lvalue);
						break;
					case ItemType.Interface:
						SymBase ovalue;
						if (!TryGet(key, out ovalue))
						{
							throw new InvalidOperationException();
						}
						yield return new KeyValuePair<int, object>(key, ovalue);
						break;
					// Strings and handles have no case here, so any collection holding them cannot
					// be enumerated this way.
					default:
						throw new InvalidOperationException();
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Only interface items that convert to a string are kept; other items are skipped without
		/// error, and an empty collection gives an empty list.
		/// </summary>
		public List<string> ToStringList()
		{
			List<string> result = new List<string>();
			for (int i = 0; i < Count; i++)
			{
				int key = GetKeyAt(i);
				if (GetTypeOf(key) == ItemType.Interface)
				{
					SymBase element = null;
					if (TryGet(key, out element))
					{
						using (element)
						{
							try
							{
								using (SmrString elem = element.AsString())
								{
									result.Add(elem);
								}
							}
							catch
							{
								// It wasn't a string, skip the element
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Elements that support iid are returned undisposed and the caller owns them; the rest are
		/// disposed here.
		/// </summary>
		public List<SymBase> ToList(ref Guid iid)
		{
			List<SymBase> list = new List<SymBase>();
			for (int i = 0; i < Count; i++)
			{
				int key = GetKeyAt(i);
				if (GetTypeOf(key) == ItemType.Interface)
				{
					SymBase element = null;
					if (TryGet(key, out element))
					{
						try
						{
							// Cast to interface just to check if it works
							new CSymBase(element._inst.QueryInterface(ref iid)).Dispose();
							list.Add(element);
						}
						catch
						{
							element.Dispose();
						}
					}
				}
			}

			return list;
		}
	}
}
