/*
 * Validates one file's path, hashes and optional signer details and packs them into an
 * SmrCollection keyed by the Key ordinals, FullPath = 0 through SignatureIssuer = 4.
 * SmrReputationQuery.AddToQuery passes that collection to a reputation query.
 */
using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
	public class SmrFileInfo
	{
		private enum Key
		{
			FullPath,
			MD5Hash,
			SHA256Hash,
			SignatureCompanyName,
			SignatureIssuer,
		}

		public string FullPath { get; set; }
		public string MD5Hash { get; set; }
		public string SHA256Hash { get; set; }
		public string SignatureCompanyName { get; set; }
		public string SignatureIssuer { get; set; }

		public SmrFileInfo(string fullPath, string md5Hash, string sha256)
		{
			FullPath = fullPath;
			MD5Hash = md5Hash;
			SHA256Hash = sha256;
		}

		internal SmrCollection ToCollection()
		{
			// All three constructor values are required; a null or empty one throws before any
			// native collection is made.
			if (string.IsNullOrEmpty(FullPath) ||
				string.IsNullOrEmpty(MD5Hash) ||
				string.IsNullOrEmpty(SHA256Hash))
			{
				throw new InvalidOperationException("FullPath, MD5Hash and SHA256Hash must all be provided.");
			}

			// Need both or none of signature values
			if (((string.IsNullOrEmpty(SignatureCompanyName)) && (!string.IsNullOrEmpty(SignatureIssuer))) ||
				((!string.IsNullOrEmpty(SignatureCompanyName)) && (string.IsNullOrEmpty(SignatureIssuer))))
			{
				// For example, a company name with an empty issuer throws here, while leaving both
				// empty just leaves both keys out.
				throw new InvalidOperationException("If either SignatureCompanyName or SignatureIssuer has a value, both " +
					"must have values.");
			}

			var fileData = new SmrCollection();

			// Set up required values
			fileData.Set((int)Key.FullPath, FullPath);
			fileData.Set((int)Key.MD5Hash, MD5Hash);
			fileData.Set((int)Key.SHA256Hash, SHA256Hash);

			if (!string.IsNullOrEmpty(SignatureCompanyName))
			{
				fileData.Set((int)Key.SignatureCompanyName, SignatureCompanyName);
			}

			if (!string.IsNullOrEmpty(SignatureIssuer))
			{
				fileData.Set((int)Key.SignatureIssuer, SignatureIssuer);
			}

			return fileData;
		}
	}
}
