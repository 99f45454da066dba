/*
 * Describes a failed authenticity check of the application or of a named DLL, and GetAlertString
 * builds the text shown to the user. When DllName is set, the text names the DLL and adds the
 * public key on a second line if a key is present; otherwise a generic sentence is used. Any inner
 * exception's message is appended after a colon and a newline.
 */
using System;

namespace Alvovio.Help
{
    public class DllVerifyException : Exception
    {
        public string DllName
        {
            get;
            set;
        }

        public string PublicKey
        {
            get;
            set;
        }

        public DllVerifyException() : base("Could not verify the application's authenticity")
        {
        }

        public DllVerifyException(Exception e) : base("Could not verify the application's authenticity", e)
        {
        }

        public string GetAlertString()
        {
            string alert = string.Empty;
            if (DllName != null)
            {
                alert = "Could not verify the authenticity of " + DllName;
                if (!string.IsNullOrEmpty(PublicKey))
                {
                    alert += "\n(Public key: " + PublicKey + ")";
                }
            }
            else
            {
                alert = "Could not verify the application's authenticity";
            }

            if (InnerException != null)
            {
                alert += ":\n" + InnerException.Message;
            }

            return alert;
        }
    }
}
