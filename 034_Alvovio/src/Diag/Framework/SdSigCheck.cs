/*
 * Checks that a block of text carries a valid RSA signature on its last line. VerifySignature
 * splits the text at the final newline, and CheckSig decodes that last line from base64. It then
 * verifies it against the embedded public key with SHA-1 over the UTF-8 bytes of everything before
 * it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Alvovio.Diag.Framework
{
	public class SdSigCheck
	{
		const string PUBLIC_KEY = "<RSAKeyValue><Modulus>wtnKg8c4LWsDMiFj7FUU11IfFuMhqICwDFm+kWau2dur2DwPGariNq1t0/HO7hNNAWpS14JzLmICVe6zkesWxgs0Vg9uPBMRdYp9SbNRStePvY2UiFI5eegayJAl9fzJuiMgw/H5H4wcvph3GK20PZ5Gejwun9EhwUYM7ZHhycoDWx0Tlfziqwz/MMWsZ/1AiLEfprR54klQSurGs16VeAdtI7B/U9Td54/ldejftjNUhegoFJcjtoV4dJHfLuYJRWpLT8L2pUspWdDzJSyZb/2H3KrJLf7pEQop1ZORD8tSysYjsxWSXLMjyHFjjURUO2u3SuaOHIjuL8+bK0ek6b32n3DQ3cOLPDX66yPrINcxyjAAh88J9VGSShJRAjPMcA68SzFOUI1FWQ3hpxsQOObeiNdCGKng7V1lVmsuoT4rIHlIgR9KeH+on4/08IrfQ8yBlepEB9Ocz1T650Ga1nqKF9yn3YQFR1RpNHd0/VWFM4kcVpHeWgkmktGMDg87+qf4ITJhTNN93mstJ7W3/I16sB6SKUwqkNmVZ1ih4/UQwI+ed+X/myRKINgm5BH1movn2BdsSCFkHmuqdUDEMdFayc7XVBMer717xAFubsjjUPwJEU3E/+F8jumVE/RQih/i62K9lTKhxB9qpxIa6tHWwvMLQMM7xWTaRJEUv1c=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		public static bool VerifySignature(string data, Encoding encoding)
		{
			if (data == null)
				return false;
			// Text with no newline has no signature line and fails at once.
			int lastNewline = data.LastIndexOf('\n');
			if (lastNewline < 0)
				return false;
			// The '\n' itself belongs to neither part, but a '\r' just before it stays at the end
			// of the signed body.
			return CheckSig(data.Substring(0, lastNewline), data.Substring(lastNewline+1));
		}
		static bool CheckSig(string data, string cipherhash)
		{
			// Text that is not valid base64 makes FromBase64String throw, and the exception
			// reaches the caller rather than returning false.
			return CheckSig(data, Convert.FromBase64String(cipherhash));
		}
		static bool CheckSig(string data, byte[] cipherhash)
		{
			RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
			rsaProvider.FromXmlString(PUBLIC_KEY);
			return rsaProvider.VerifyData(Encoding.UTF8.GetBytes(data), new SHA1CryptoServiceProvider(), cipherhash);
		}
	}
}
