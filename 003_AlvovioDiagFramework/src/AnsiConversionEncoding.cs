using System;
using System.Text;

// Need to permit access to Framework classes and DbVar
namespace Alvovio.Diag.Framework {
	/// <summary>
	/// Derived Encoding class used to convert byte arrays to an equal sized string by
	/// replacing character values less than 128 with the same character value and
	/// replacing character values above 127 with their counterpart in the current TS
	/// codepage, from a codepage mapping string stored in a global DbVar.
	/// </summary>
	class AnsiConversionEncoding : Encoding {
		/// <summary>References the Singleton instance</summary>
		static AnsiConversionEncoding _Instance;

		/// <summary>A code page mapping for high ordinal characters</summary>
		char[] map = new char[256];
		
		/// <summary>
		/// The constructor initializes the map with a character value mapping for
		/// high ordinal chracters from the AnsiCodePageMap DbVar. When no valid mapping
		/// is available, high ordinal characters are mapped to '?'.
		/// </summary>
		/// <param name="cdb">Common DB handle to create the DB Var on demand.</param>
		private AnsiConversionEncoding(CommonDb cdb) {
			// Set up ordinlas 0 to 127 that need no conversion
			for (int i = 0; i < 128; i++)
				map[i] = (char) i;

			// Only a Db can read the DbVar; any other CommonDb, or null, leaves the map string
			// null and so falls into the '?' branch.
			Db db = cdb as Db;
			string ansiCodePageMap = null;
			if (db != null)
				ansiCodePageMap = DbVar.Get<string>(db, "AnsiCodePageMap", "");

			// No valid mapping, high ordinal characters become '?'
			if (ansiCodePageMap == null || ansiCodePageMap.Length != 128) {
				// A usable map must hold exactly 128 characters, one per byte value 128 to 255;
				// any other length is treated as no mapping.
				for (int i = 128; i < 256; i++)
					map[i] = '?';
				// Ordinals 0 to 127 are already identity-mapped above. With a valid map, byte 160
				// becomes ansiCodePageMap[32], since index = byte - 128.
				return;
			}

			// Restore the map from a DbVar
			for (int i = 128; i < 256; i++)
				map[i] = ansiCodePageMap[i - 128];
		}

		/// <summary>
		/// Only used when encoding strings to byte arrays. Not in use by the SdDb
		/// package, therefore is not supported.
		/// </summary>
		/// <param name="chars">Character array</param>
		/// <param name="index">The starting character array index, typically 0.</param>
		/// <param name="count">The number of characters.</param>
		/// <returns>The byte length of the array.</returns>
		public override int GetByteCount(char[] chars, int index, int count) {
			// The encoding direction is unsupported, so this instance can only decode; any
			// GetBytes-style call on it throws.
			throw new NotSupportedException();
		}

		/// <summary>
		/// This method is not in use and thus not supported.
		/// </summary>
		/// <param name="chars">Character array</param>
		/// <param name="charIndex">The starting character array index, typically 0.</param>
		/// <param name="charCount">The number of characters.</param>
		/// <param name="bytes">Byte array</param>
		/// <param name="byteIndex">The starting byte array index, typically 0.</param>
		/// <returns>The byte array.</returns>
		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// This method is not in use and thus not supported.
		/// </summary>
		/// <param name="charCount">The number of characters</param>
		/// <returns>The byte count.</returns>
		public override int GetMaxByteCount(int charCount) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// The number of characters produced by decoding the specified bytes.
		/// </summary>
		/// <param name="bytes">Byte array</param>
		/// <param name="index">Starting byte index</param>
		/// <param name="count">Number of bytes.</param>
		/// <returns>The character count.</returns>
		public override int GetCharCount(byte[] bytes, int index, int count) {
			// One character per byte, clamped to the array end: 10 bytes with index 4 and count 20
			// gives 6.
			return Math.Min(bytes.Length - index, count);		// 1-1 mapping
		}

		/// <summary>
		/// The maximum number of characters produced by decoding the specified number of bytes.
		/// </summary>
		/// <param name="byteCount">The number of bytes</param>
		/// <returns>The count.</returns>
		public override int GetMaxCharCount(int byteCount) {
			return byteCount; // 1-1 mapping
		}

		/// <summary>
		/// This method is the implementation core for the ToString method that all byte arrays use when
		/// hexified, non-colliding or it's a Registry string and converted to a String.
		/// </summary>
		/// <param name="bytes">The byte array that is ANSI encoded to be converted to an equivalent Unicode string</param>
		/// <param name="byteIndex">Starting byte index set to 0 for the entire string</param>
		/// <param name="byteCount">The total bytes in the byte array</param>
		/// <param name="chars">The destination character array</param>
		/// <param name="charIndex">The starting character index set to 0 for the entire array.</param>
		/// <returns></returns>
		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) {
			// Find the last byte to be processed
			int end = Math.Min(byteIndex + byteCount, bytes.Length);

			// Map bytes to chars
			int i = charIndex;
			// end is clamped to the array length, so an oversize count copies only existing bytes;
			// chars needs room from charIndex for end - byteIndex entries.
			for (int j = byteIndex; j < end; j++)
				chars[i++] = map[bytes[j]];

			// Return the number of characters transferred
			return end - byteIndex; // 1-1 mapping
		}

		/// <summary>
		/// The external interface used by a Unification Console package that wishes to
		/// receive a Unicode string equivalent to a byte array that is encoded in the
		/// current Alvovio Endpoint Security ANSI codepage.
		/// </summary>
		/// <param name="db">A common DB handle that will be dynamically cast to a Db instance
		/// and when IS a Db instance, will create the AnsiCodePageMap DbVar.</param>
		/// <returns>An Singleton instance.</returns>
		public static AnsiConversionEncoding GetInstance(CommonDb db) {
			// The first caller's db fixes the map for the rest of the process; the argument of
			// later calls is ignored.
			if (_Instance == null)
				_Instance = new AnsiConversionEncoding(db);
			return _Instance;
		}
	}        
}
