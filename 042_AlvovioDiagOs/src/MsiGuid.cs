using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Wrapper around a GUID contained in an MSI installer
    /// </summary>
    public class MsiGuid
    {
        /// <summary>
        /// Constructor.  Receives the GUID in either the full or short form
        /// </summary>
        /// <param name="guid_string">
        /// Full form GUID (32 hexadecimals surrounded by brackets)
        /// or short form GUID (32 hexahecimals without the brackets)
        /// </param>
        public MsiGuid(string guid_string)
        {
            // Input is upper-cased first, so stored forms and both regexes only ever see A-F.
            guid_string = guid_string.ToUpperInvariant();

            // If the GUID is short-form, store it as-is.  It will be converted
            // to full form only when needed.
            if (guid_string.Length == 32 &&
                Regex.IsMatch(guid_string, "^[0-9A-F]{32}$", RegexOptions.Singleline))
            {
                m_short_form = guid_string;
            }
            // Same logic if it's full-form
            else if (guid_string.Length == 38 &&
                     Regex.IsMatch(guid_string, @"\{[0-9A-F]{8}(\-[0-9A-F]{4}){3}\-[0-9A-F]{12}\}", RegexOptions.Singleline))
            {
                m_full_form = guid_string;
            }
            else
            {
                // A null argument throws NullReferenceException at the ToUpperInvariant call
                // above, before this point.
                throw new ArgumentException("Invalid GUID format", "guid_string");
            }
        }

        /// <summary>
        /// Always returns the braced form, converting from the short form if needed.
        /// </summary>
        public override string ToString()
        {
            return m_full_form;
        }

        /// <summary>
        /// Set it to a short form (ex: 7B1DB214B59AD4F4E8F720645CD656A7)
        /// Get it as a short form GUID
        /// If the underlying GUID is a full-form one,
        /// return the equivalent short-form GUID
        /// </summary>
        public string m_short_form
        {
            get
            {
                if ((_short_form == null) && (_full_form != null))
                {
                    char[] all_chars = _full_form.ToCharArray();
                    // Reversing the whole string lets each 8- and 4-digit group be read reversed.
                    // The byte pairs are taken back in their original order.
                    Array.Reverse(all_chars);
                    string reversed_full_form = new string(all_chars);
                    // Offsets are into the reversed 38-character form, with index 0 the closing
                    // brace. 29..36 is the first group, reversed.
                    _short_form = reversed_full_form.Substring(29, 8) +
                                  reversed_full_form.Substring(24, 4) +
                                  reversed_full_form.Substring(19, 4) +
                                  reversed_full_form.Substring(16, 2) +
                                  reversed_full_form.Substring(14, 2) +
                                  reversed_full_form.Substring(11, 2) +
                                  reversed_full_form.Substring(9, 2) +
                                  reversed_full_form.Substring(7, 2) +
                                  reversed_full_form.Substring(5, 2) +
                                  reversed_full_form.Substring(3, 2) +
                                  reversed_full_form.Substring(1, 2);
                }
                return _short_form;
            }
            private set
            {
                // Setting one form clears the other, so the getter rebuilds it lazily from the new
                // value.
                _short_form = value;
                _full_form = null;
            }
        }

        /// <summary>
        /// Set it to a full form (ex: {58DB677D-F964-4332-924D-07C8C3FBD8BA})
        /// Get it as a full form GUID
        /// If the underlying GUID is a short-form one,
        /// return the equivalent full-form GUID
        /// </summary>
        public string m_full_form
        {
            get
            {
                if ((_full_form == null) && (_short_form != null))
                {
                    char[] all_chars = _short_form.ToCharArray();
                    Array.Reverse(all_chars);
                    string reversed_short_form = new string(all_chars);
                    // This is the inverse of the short form getter: offsets 24, 20 and 16 give the
                    // reversed groups, and the rest are digit-swapped bytes.
                    _full_form = "{" + reversed_short_form.Substring(24, 8) + "-" +
                                       reversed_short_form.Substring(20, 4) + "-" +
                                       reversed_short_form.Substring(16, 4) + "-" +
                                       reversed_short_form.Substring(14, 2) + reversed_short_form.Substring(12, 2) + "-" +
                                       reversed_short_form.Substring(10, 2) + reversed_short_form.Substring(8, 2) +
                                       reversed_short_form.Substring(6, 2) + reversed_short_form.Substring(4, 2) +
                                       reversed_short_form.Substring(2, 2) + reversed_short_form.Substring(0, 2) + "}";
                }
                return _full_form;
            }
            private set
            {
                _full_form = value;
                _short_form = null;
            }
        }

        private string _short_form;
        private string _full_form;
    }
}
