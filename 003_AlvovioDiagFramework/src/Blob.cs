using System;
using System.Data;
using System.Diagnostics;
using System.Text;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Class used to manage binary large objects, with automatic detection and future
    /// ANSI WinBase conversion to UTF-16 or UTF-8 when appropriate.
    /// </summary>
    public class Blob {
        /// <summary>
        /// Column names of the Blobs table; size, encoding name and raw bytes are stored side by
        /// side in one row.
        /// </summary>
        private static string tableName = "Blobs";
        private static string size_field = "Size_LTH";
        private static string encoding_field = "Encoding_LTH";
        private static string data_field = "Data_LTH";

        /// <summary>Data array, either 8-bit encoded or binary</summary>
        public byte[] data { get; private set; }

        /// <summary>Encoding of data byte array</summary>
        public EncodingType Encoding { get; private set; }

        /// <summary>The Encoding associated with byte arrays when Encoding = ANSI</summary>
        static AnsiConversionEncoding AnsiEncoding = null;

        /// <summary>
        /// Specifies the type of encoding being used for the message.
        /// </summary>
        public enum EncodingType {
            /// <summary>The data buffer is either raw binary or unknown.</summary>
            Binary,
            /// <summary>The data is all in the 7-bit ASCII set, with no value above 127.</summary>
            ASCII,
            /// <summary>The data is 8-bit encoded using the TS current codepage.</summary>
            ANSI,
            /// <summary>The data uses UTF-8 encoding.</summary>
            UTF8,
            /// <summary>The data is Unicode UTF-16 little endian encoded, 2 bytes per character.</summary>
            Unicode,
            /// <summary>The data is Windows MBCS, not supported.</summary>
            MBCS,
            // the names the EPClient log readers use
            Unknown = Binary, Ansi = ANSI, Oem = MBCS, Utf8BOM = UTF8,
            None = Binary,
            MultiByte = MBCS,
            CodePage = MBCS,
            UTF16 = Unicode,
            // the names the Windows file collectors use, each the same as the one it is set to
            Raw = Binary, Ascii = ASCII, MultibyteAscii = ANSI, MultibyteUtf8 = MBCS, mbcs = MBCS,
            Utf8 = UTF8, Utf16 = Unicode, WStr = Unicode
        }

        /// <summary>
        /// Return the encoding type for the specified string
        /// </summary>
        public static EncodingType ParseEncoding(string s) {
            // Case-sensitive match against the names written by Encoding.ToString() on insert;
            // a value's other names (ToString may write any of them) parse to that value, and
            // "Binary" and any unknown text both yield Binary.
            switch (s) {
                case "ASCII":
                    return EncodingType.ASCII;
                case "ANSI":
                    return EncodingType.ANSI;
                case "UTF8":
                    return EncodingType.UTF8;
                case "Unicode":
                    return EncodingType.Unicode;
                case "MBCS":
                    return EncodingType.MBCS;
                default:
                    EncodingType named;
                    return Enum.TryParse(s, out named) ? named : EncodingType.Binary;
            }
        }

        /// <summary>
        /// Properly convert the internal binary or ASCII, ANSI, UTF-8 or UTF-16 encoded data
        /// to a String form. If none were recognized as the specified encoding type or the
        /// specified type was hex, returns the ASCII hexified value
        /// </summary>
        public override string ToString() {
            try {
				// Any decoding exception falls back to the same hex form as Binary, e.g. bytes
				// 0x41 0x0A give "41 0A".
				switch (Encoding) {
					case EncodingType.ASCII:
						return System.Text.Encoding.ASCII.GetString(data);
					case EncodingType.ANSI:
						// AnsiEncoding is only set once GetBlob has run; before that the system
						// default code page decodes ANSI data.
						return (AnsiEncoding ?? System.Text.Encoding.Default).GetString(data);
					case EncodingType.MBCS:
						return System.Text.Encoding.Default.GetString(data);
					case EncodingType.Unicode:
						return System.Text.Encoding.Unicode.GetString(data);
					case EncodingType.UTF8:
						return System.Text.Encoding.UTF8.GetString(data);
					default:
						return BitConverter.ToString(data).Replace('-', ' ');
				}
			} catch (Exception) {
                return BitConverter.ToString(data).Replace('-', ' ');
            }
        }

        /// <summary>
        /// Properly convert the internal binary or ASCII, ANSI, UTF-8 or UTF-16 encoded data
        /// to a String form. If none were recognized as the specified encoding type or the
        /// specified type was hex, returns false and returns an empty string. Caller should
        /// check the boolean return value.
        /// </summary>
        #pragma warning disable AvoidOut
        public bool TryToString(out string s) {
			// Binary has no case here and ends with an empty string and false, the same result as
			// a decoding exception.
			try {
				switch (Encoding) {
					case EncodingType.ASCII:
						s = System.Text.Encoding.ASCII.GetString(data);
						return true;
					case EncodingType.ANSI:
						s = (AnsiEncoding ?? System.Text.Encoding.Default).GetString(data);
						return true;
					case EncodingType.MBCS:
						s = System.Text.Encoding.Default.GetString(data);
						return true;
					case EncodingType.Unicode:
						s = System.Text.Encoding.Unicode.GetString(data);
						return true;
					case EncodingType.UTF8:
						s = System.Text.Encoding.UTF8.GetString(data);
						return true;
				}
			} catch {}
            s = "";
            return false;
        }
        #pragma warning restore AvoidOut

        /// <summary>
        /// Insert the byte array into the Blobs table, determine the encoding type and store a
        /// simple copy of the byte array. It will be up to cooperating user objects to decode
        /// the byte data array or binary string in subsequent reads.
        /// </summary>
        /// <param name="db">Handle to the open database</param>
        /// <param name="data">The Data to be stored</param>
        /// <returns>The rowid of the inserted blob or 0 on failure</returns>
        public static long InsertBlob(CommonDb db, byte[] data) {
            EncodingType encoding;
            return InsertBlob(db, data, out encoding);
        }

        /// <summary>
        /// Specify an encoding type that is NOT auto-detected. Warning: improper usage
        /// may cause subsequent decoding errors.
        /// </summary>
        public static long InsertBlob(CommonDb db, byte[] data, EncodingType encoding) {
            Blob blob = new Blob(data, encoding);
            return blob.InsertBlob(db);
        }

        /// <summary>
        /// Insert a Blob to the database with automatic encoding detection of one of the
        /// supported encoding types, UTF-8, UTF-16, ANSI or US_ASCII
        /// </summary>
        /// <param name="db">Handle to an open database</param>
        /// <param name="data">Byte array to encode</param>
        /// <param name="detected_encoding">The type of encoding detected</param>
        /// <returns>The rowid of the inserted blob or 0 on failure</returns>
        public static long InsertBlob(CommonDb db, byte[] data, out EncodingType detected_encoding) {
            // Null becomes an empty array, so Size stores 0 and detection reports ASCII.
            if (data == null)
                data = new byte[0];
            detected_encoding = DetectEncoding(data);
            Blob blob = new Blob(data, detected_encoding);
            return blob.InsertBlob(db);
        }

        /// <summary>
        /// Update the byte array with the specified rowID of the Blobs table, determine the
        /// encoding type and store a simple copy of the byte array. It will be up to
        /// cooperating user objects to decode the byte data array or binary string in
        /// subsequent reads.
        /// </summary>
        /// <param name="db">Handle to the open database</param>
        /// <param name="rowId">An underlying database index to the specified row</param>
        /// <param name="data">The data to associate with the rowId</param>
        /// <returns>True if the blob was updated</returns>
        public static bool UpdateBlob(CommonDb db, long rowId, byte[] data) {
            EncodingType encoding;
            return UpdateBlob(db, rowId, data, out encoding);
        }

        /// <summary>
        /// Specify an encoding type that is NOT auto-detected. Warning: improper usage
        /// may cause subsequent decoding errors.
        /// </summary>
        public static bool UpdateBlob(CommonDb db, long rowId, byte[] data, EncodingType encoding) {
            // Unlike the detecting overload, data is not replaced when null; the store routine
            // reads data.Length and needs a non-null array.
            Blob blob = new Blob(data, encoding);
            return blob.UpdateBlob(db, rowId);
        }

        /// <summary>
        /// Update an existing blob in the database with automatic encoding detection of one of
        /// the supported encoding types, UTF-8, UTF-16, ANSI or US_ASCII
        /// </summary>
        /// <param name="db">Handle to an open database</param>
        /// <param name="rowId">An underlying database index to the specified row</param>
        /// <param name="data">Byte array to encode</param>
        /// <param name="detected_encoding">The type of encoding detected</param>
        /// <returns>True if the blob was updated</returns>
        public static bool UpdateBlob(CommonDb db, long rowId, byte[] data, out EncodingType detected_encoding) {
            if (data == null)
                data = new byte[0];
            detected_encoding = DetectEncoding(data);
            Blob blob = new Blob(data, detected_encoding);
            return blob.UpdateBlob(db, rowId);
        }

        /// <summary>
        /// The local private store routine to save the underlying data to an SQLite
        /// table segregated from the real data
        /// </summary>
        private long InsertBlob(CommonDb db) {
            // Size is stored separately so GetBlobSize can answer without fetching the bytes.
            Sql blobSql = new Sql(db, tableName);
            blobSql.AddField(size_field, new FieldValue(data.Length, false));
            blobSql.AddField(encoding_field, Encoding.ToString());
            blobSql.AddField(data_field, new FieldValue(data, false));
            // Throw.Yes makes a failed insert raise DbException to the caller.
            return blobSql.Insert(DbException.Throw.Yes);
        }

        /// <summary>
        /// The local private update routine to save the underlying data to an SQLite
        /// table segregated from the real data
        /// </summary>
        private bool UpdateBlob(CommonDb db, long rowId) {
            Sql blobSql = new Sql(db, tableName);
            blobSql.AddField(size_field, new FieldValue(data.Length, false));
            blobSql.AddField(encoding_field, Encoding.ToString());
            blobSql.AddField(data_field, new FieldValue(data, false));
            // Only the row with this rowid is changed; true is returned whenever Update did not
            // throw.
            blobSql.Where.And("rowid", SqlWhere.Operator.Equal, rowId);
            blobSql.Update(DbException.Throw.Yes);
            return true;
        }

        /// <summary>
        /// Populate this Blob variable from the database stored blob using the Blobs
        /// database rowID
        /// </summary>
        /// <param name="db">The handle to an open database</param>
        /// <param name="rowId">the underlying rowID from SQLite</param>
        /// <returns>The byte array encapsulated in a class that will return a ToString value</returns>
        public static Blob GetBlob(CommonDb db, long rowId) {
			try {
	            // Column order matters: index 0 is the encoding name and index 1 the bytes, as
	            // read below.
	            DataTable dt = Sql.ExecuteRows(db, "SELECT " + encoding_field + ", " + data_field + " FROM " + tableName + " WHERE rowid=" + rowId, DbException.Throw.Yes);
				// Set on every read so that ToString on any Blob decodes ANSI through the code
				// page map once one blob has been fetched.
				AnsiEncoding = AnsiConversionEncoding.GetInstance(db);		// Get likely Ansi conversion instance
                // A missing row makes Rows[0] throw; the handler shows the message and returns
                // null.
                return new Blob((byte[])dt.Rows[0].ItemArray[1], ParseEncoding(dt.Rows[0].ItemArray[0].ToString()));
			} catch (Exception e) {
				SdMessageBox.Show("Exception: " + e.Message + e.StackTrace);
				return null;
			}
		}

        /// <summary>
        /// Get the number of bytes stored in the binary large object
        /// </summary>
        /// <param name="db">Handle to an open database</param>
        /// <param name="rowId">index to the desired blob</param>
        /// <returns>The number of raw data bytes in the Blob or -1 on failure</returns>
        public static int GetBlobSize(CommonDb db, long rowId) {
            try {
                // Reads the stored Size column rather than the data; any failure, including a
                // missing row, gives -1.
                return Sql.ExecuteScalar<int>(db, "SELECT " + size_field + " FROM " + tableName + " WHERE rowid=" + rowId);
            } catch (Exception) {
                return -1;
            }
        }

        #region Private members to manage Blobs
        internal Blob(byte[] data, EncodingType encoding) {
            this.data = data;
            // Unrecognised enum values are stored as Binary, so only the six known names reach the
            // Encoding column.
            switch (encoding) {
                case EncodingType.ASCII:
                case EncodingType.ANSI:
                case EncodingType.UTF8:
                case EncodingType.Unicode:
                case EncodingType.MBCS:
                    Encoding = encoding;
                    break;
                default:
                    Encoding = EncodingType.Binary;
                    break;
            }
        }

        /// <summary>
        /// Detect probable underlying encoding used to store byte data
        /// </summary>
        /// <param name="data">byte array</param>
        /// <returns>EncodingType used</returns>
        public static EncodingType DetectEncoding(byte[] data) {
            return DetectEncoding(data, 0, data.Length);
        }

        /// <summary>
        /// Detect encoding type of byte array based on byte order marks, UTF-8 sequences,
        /// the share of unprintable control characters and the distribution of NUL bytes.
        /// </summary>
        public static EncodingType DetectEncoding(byte[] data, int offset, int length) {
            // A null array or an offset at or past the end is reported as ASCII.
            if (data == null || data.Length <= offset)
                return EncodingType.ASCII;
            // The scan is clamped to the array: 100 bytes, offset 90, length 50 scans 90 to 99.
            // evenLength and the ratios below still use the unclamped length.
            int limit = Math.Min(offset + length, data.Length);

            // MS Unicode little-endian signature
            if (limit > offset + 1) {
                // Byte order marks win over content analysis; FF FE and FE FF both report Unicode.
                if (data[offset] == 0xFF && data[offset + 1] == 0xFE)
                    return EncodingType.Unicode;
                if (data[offset] == 0xFE && data[offset + 1] == 0xFF)
                    return EncodingType.Unicode;
            }

            // Net standard UTF-8 preamble signature
            if (limit > offset + 2 && data[offset] == 0xEF && data[offset + 1] == 0xBB && data[offset + 2] == 0xBF)
                return EncodingType.UTF8;

            bool isUTF8 = true;
            bool isASCII = true;
            bool evenLength = (length & 1) == 0;
            // Even/odd NUL counters count NULs whose pair partner is non-zero; the
            // control-character counters count control bytes whose partner is a NUL.
            int nEvenNuls = 0;
            int nOddNuls = 0;
            int nEvenEvenNuls = 0;
            int nOddZeros = 0;
            int nNonText = 0;
            int utfCount = 0;
            unchecked {
                for (int i = offset; i < limit; i++) {
                    byte b = data[i];
                    if (b == 0) {
                        // Positions are relative to offset, so "A\0" stored at any offset counts
                        // one odd NUL, the pattern of ASCII text in UTF-16LE.
                        if ((i - offset & 1) == 1) {
                            if (data[i - 1] != 0)
                                nOddNuls += 1;
                        } else {
                            if (limit > i + 1 && data[i + 1] != 0)
                                nEvenNuls += 1;
                        }
                        // A NUL inside an unfinished multibyte sequence rules out UTF-8.
                        if (utfCount > 0)
                            isUTF8 = false;
                    } else if (b < 32 && b != 9 && b != 10 && b != 13) {		// Control Characters
                        // Tab, LF and CR are treated as text; every other byte below 32 counts
                        // against the text ratio.
                        nNonText += 1;
                        if (evenLength) {
                            if ((i - offset & 1) == 1) {
                                if (data[i - 1] == 0)
                                    nOddZeros += 1;
                            } else {
                                if (limit > i + 1 && data[i + 1] == 0)
                                    nEvenEvenNuls += 1;
                            }
                        }
                        if (utfCount > 0)
                            isUTF8 = false;
                    } else if (b < 128) {          // Plain ASCII character
                        // An ASCII byte inside an unfinished multibyte sequence rules out UTF-8.
                        if (utfCount > 0)
                            isUTF8 = false;
                    } else if (b > 127) {          // A non-ASCII character
                        isASCII = false;
                        if (isUTF8) {
                            // Bytes 0x80 to 0xBF are continuations and consume one expected byte;
                            // a stray one drives utfCount negative.
                            if (b < 0xC0) {
                                utfCount -= 1;
                                if (utfCount < 0)
                                    isUTF8 = false;
							} else if (b < 0xC2) {
								// Lead bytes C0 and C1 can only begin overlong forms, so they rule
								// out UTF-8.
								isUTF8 = false;
							} else if (b < 0xE0) {
                                if (utfCount != 0)
                                    isUTF8 = false;
                                // C2 to DF expects one continuation and E0 to EF two; a new lead
                                // byte while a sequence is still open rules out UTF-8.
                                utfCount = 1;
                            } else if (b < 0xF0) {
                                if (utfCount != 0)
                                    isUTF8 = false;
                                utfCount = 2;
                            } else {
                                // Outside of BMP or invalid, don't deal with it
                                isUTF8 = false;
                            }
                        }
                    }
                }
            }

			// If a large number of odd or even NULs were found and the same number of
			// non-NUL control character bytes, the byte array is more likely to be UTF-16 than Binary
			bool unicodeAnalysis = false;
			// A ten-to-one imbalance between even and odd NULs: 200 odd and 5 even gives 200/10 =
			// 20 > 5. Integer division makes fewer than 10 NULs on a side count as 0.
			if (nEvenNuls / 10 > nOddNuls || nOddNuls / 10 > nEvenNuls)
                unicodeAnalysis = true;

			// Text when control bytes are at most 1% of the length, e.g. 2 allowed for 250 bytes.
			if (!unicodeAnalysis && nNonText <= length / 100) {
				if (isASCII)			// Also likely not too many >127 chars either
					return EncodingType.ASCII;
				if (isUTF8)
					return EncodingType.UTF8;
				// Non-UTF-8 high bytes are only called ANSI when the system code page is
				// single-byte.
				if (System.Text.Encoding.Default.IsSingleByte)
					return EncodingType.ANSI;
				// Fixed code page encoding, make local choice when encoding
				return EncodingType.MBCS;
			}

			// Check for Unicode byte arrays:
			if (evenLength) {
				// Needs more than 10 NULs and over a sixth of the length, with paired control
				// bytes below 0.5%: 1200 bytes needs over 200 NULs and fewer than 6 such bytes.
				if (nEvenNuls > 10 && nEvenNuls > length / 6) {
					if (nOddZeros < length / 200)
						return EncodingType.Unicode;
				} else if (nOddNuls > 10 && nOddNuls > length / 6) {
					if (nEvenEvenNuls * 200 < length)
						return EncodingType.Unicode;
				}
			}
			// Hybrid Unicode Binary data, not allowed by Microsoft in registry strings
			return EncodingType.Binary;
        }
        #endregion

        /// <summary>
        /// Convert a .NET encoding instance to the corresponding EncodingType.
        /// </summary>
        /// <param name="encoding">Instance of encoding type such as Unicode</param>
        /// <returns>EncodingType for ASCII or Unicode, otherwise Binary</returns>
        public static EncodingType Convert(System.Text.Encoding encoding) {
            // == compares references with the static instances, so any other Encoding object, even
            // an equivalent one, returns Binary.
            if (encoding == System.Text.Encoding.ASCII)
                return EncodingType.ASCII;
            if (encoding == System.Text.Encoding.Unicode)
                return EncodingType.Unicode;
            return EncodingType.Binary;
        }
    } // End Blob
} // End NameSpace Alvovio.Diag.Framework
