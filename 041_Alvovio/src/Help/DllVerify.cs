namespace Alvovio.Help
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Permissions;
    using System.Text.RegularExpressions;

    using Alvovio.Diag.Framework;

    /// <summary>
    /// Streams opened during verification stay open for the life of the process until
    /// ReleaseAllFileHandles is called.
    /// </summary>
    public static class DllVerify
    {
        // This is the public hardcoded signature. It is exposed to verify that a DLL was signed by us with that key.
        private const string SYVENOR_SMRKEY = "3082010A02820101009C6C02C2016D3F5450273993178271968F820EB59811C408720B8723A5014E3E0FA36765FA4AE6AD42923167F580839AE5A186404CB928F38799A14560FFF9EB9BCF869D30C630A0B723DB16B6D3ABA9EC04D4F735FCEAAFD85518F605DC250C71E50918348D295C8079295768EF55905BA60232976EA98095D9BC585A58ECC9D1E5DB44FE74684A212DD4071BCA96A3AE9EA5F07BA0638A1EB89A28A38360FD8844A93D626D0A9BFB2AB1F7EC9566C29EAA68CA901BB07FAA5AA062D42668EA09A07954A64FBA519F5F8E34E4E1B450EC167E2CB1E71FFD677F3C7E3CD6F58A9915F912B4DEF5B43B290D4A5A26BB764AF4C84F2B9C19F7A3559074E36CE7D50203010001";

        // list of open files to allow release and deletion of files while the process is still alive
        private static List<FileStream> openFiles;

        // regex needed to parse out issuer
        private static Regex CertificateIssuerRegex = new Regex("CN=(?<Issuer>.+?),\\sO", RegexOptions.Compiled);

        // A nifty lookup for verified files, so that when we dispose of files later, we don't leave any hooks to our assembly.
        // Consider this a giant GC Root.
        private static Dictionary<string, object> VerifiedFiles = new Dictionary<string, object>();

        static DllVerify()
        {
            // Inject our verification code into the more generic shared consumables.
            // Note that without this injection, the verify methods on Assembly do not work and
            // should never be called.
            DllVerifiedAssembly.Create();
            openFiles = new List<FileStream>();
        }

        /// <summary>
        /// This routes VerifiedAssembly checks through DllVerify.Verify, which throws on failure.
        /// </summary>
        private class DllVerifiedAssembly : VerifiedAssembly
        {
            // Cache our verified paths
            static Dictionary<string, bool> VerifiedPaths = new Dictionary<string,bool>();

            public static void Create()
            {
                // Inject our own special flavor of the verified assembly.
                VerifiedAssembly.Current = new DllVerifiedAssembly();
            }
            
            // Only verify a given path once.
            // We assume that if we already verify something once, that verification remains
            // true if no exception is thrown.
            protected override void Verify(string path)
            {
                // The cache is filled only after DllVerify.Verify returns, because that call
                // throws on failure. Keys use the default case-sensitive comparer, so two
                // spellings of one path are each verified once.
                if (!VerifiedPaths.ContainsKey(path))
                {
                    DllVerify.Verify(path);
                    VerifiedPaths[path] = true;
                }
            }
        }

        /// <summary>
        /// This function returns the list of files read from the manifest rcdata section of StLibC.dll.
        /// </summary>
        /// <returns>returns list of lower-case file names.</returns>
        private static List<string> GetDllManifest()
        {
            string name = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StLibC.dll");
            // StLibC.dll is itself verified before its resource is trusted. This throws
            // DllVerifyException if its signature does not match the process's key.
            Verify(name);
            List<string> list = new List<string>();
            try
            {
                using (Win32ResourceLoader loader = new Win32ResourceLoader())
                {
                    // If the loader can't open the file, the empty list below is returned and
                    // VerifyAll rejects it.
                    if (loader.Open(name))
                    {
                        using (MemoryStream stream = loader.GetRCData(120))
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                // Entries are separated by ';' or newline, and Trim removes a
                                // trailing '\r' from CRLF text. For example, "A.dll;\r\nB.DLL;"
                                // yields "a.dll" and "b.dll", and the empty last entry is skipped.
                                string[] strArray = reader.ReadToEnd().Split(new char[] { ';', '\n' });
                                foreach (string entry in strArray)
                                {
                                    string item = entry.Trim().ToLowerInvariant();
                                    if (!string.IsNullOrEmpty(item))
                                    {
                                        list.Add(item);
                                    }
                                }
                                return list;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // VerifyAll wraps this exception again in a DllVerifyException.
                throw new Exception("Cannot get manifest resource from StLibC.dll", exception);
            }
            return list;
        }

        /// <summary>
        /// Releases the handles of all files kept open by verification.
        /// </summary>
        public static void ReleaseAllFileHandles()
        {
            // Streams stay in the list after disposal. Disposing a FileStream twice does not
            // throw, so repeated calls are harmless.
            foreach (FileStream fs in openFiles)
            {
                fs.Dispose();
            }
        }

        /// <summary>
        /// Verifies the current process, then every DLL and EXE in the base directory against the process's signing key,
        /// and checks that every file recorded in the manifest was found.
        /// </summary>
        /// <remarks> If the current process has no signature, nothing else is checked.
        ///           A file listed in the manifest that is missing from the directory causes an exception.
        /// </remarks>
        /// <returns>returns valid or throws exception</returns>
        public static void VerifyAll()
        {
            try
            {
                string processKey;
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Process currentProcess = Process.GetCurrentProcess();
                string path = currentProcess.MainModule.FileName;
                VerifyResult result = Verify(path, null, out processKey);
                // A process with no signature matches neither case, so the method returns normally
                // without checking the manifest or any file.
                switch (result)
                {
                    case VerifyResult.Valid:
                        {
                            List<string> dllManifest = GetDllManifest();
                            // An empty manifest is rejected, so a resource that is missing,
                            // unreadable or blank can't turn the check into a no-op.
                            if (dllManifest.Count == 0)
                            {
                                throw new Exception("Required list is empty");
                            }
                            // The running executable counts as present even when it lies outside
                            // the base directory.
                            dllManifest.Remove(Path.GetFileName(path).ToLowerInvariant());
                            foreach (string file in Directory.GetFiles(baseDirectory))
                            {
                                string key;
                                if (file.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase) || file.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (Verify(file, processKey, out key) != VerifyResult.Valid)
                                    {
                                        throw new DllVerifyException { DllName = Path.GetFileName(file), PublicKey = key };
                                    }
                                    // Removing a name that is not listed does nothing. Extra files
                                    // in the directory must still be validly signed, but only
                                    // listed ones are required.
                                    dllManifest.Remove(Path.GetFileName(file).ToLowerInvariant());
                                }
                            }
                            // Only the first missing name is reported, although several may be
                            // absent.
                            if (dllManifest.Count > 0)
                            {
                                throw new DllVerifyException { DllName = dllManifest[0] };
                            }
                            break;
                        }
                    case VerifyResult.Invalid:
                        throw new DllVerifyException { DllName = Path.GetFileName(path), PublicKey = processKey };
                }
            }
            catch (DllVerifyException)
            {
                // DllVerifyException is rethrown unchanged so DllName and PublicKey reach the
                // caller. Every other exception is wrapped below.
                throw;
            }
            catch (Exception e)
            {
                throw new DllVerifyException(e);
            }
        }

        public static void Verify(string file)
        {
            try
            {
                // A name with no backslash is resolved against the base directory. For example,
                // "Db.dll" becomes "<base>\Db.dll".
                if (file.IndexOf('\\') < 0)
                {
                    file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
                }
                string processKey;
                Process currentProcess = Process.GetCurrentProcess();
                string path = currentProcess.MainModule.FileName;
                // The running executable is re-verified on every call. If it is unsigned, the
                // switch has no matching case and the requested file is not checked at all.
                VerifyResult result = Verify(path, null, out processKey);
                switch (result)
                {
                    case VerifyResult.Valid:
                        {
                            string key;
                            // Only .dll and .exe files are checked; any other extension passes at
                            // once. The extension test ignores case.
                            if ((!file.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase) && !file.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase)) || (Verify(file, processKey, out key) == VerifyResult.Valid))
                            {
                                return;
                            }
                            throw new DllVerifyException { DllName = Path.GetFileName(file), PublicKey = key };
                        }
                    case VerifyResult.Invalid:
                        throw new DllVerifyException { DllName = Path.GetFileName(path), PublicKey = processKey };
                }
            }
            catch (DllVerifyException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DllVerifyException(e);
            }
        }

        /// <summary>
        /// Returns Valid, Invalid or NoSignature. The out key is the signer's public key string, or
        /// empty when no certificate was read.
        /// </summary>
        private static VerifyResult Verify(string path, string verify_public_key, out string key)
        {
            FileStream fs = null;
            key = "";

            try
            {
                // The file is opened with FileShare.Read before the signature check, and the
                // stream is kept. Other handles can then only read it, so it can't be rewritten or
                // deleted between verification and load.
                fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                SigStatusType status = WinTrust.VerifyEmbeddedSignature(path);

                // Closing the file will make our assemblies unloadable
                openFiles.Add(fs);

                switch (status)
                {
                    case SigStatusType.NotPresent:
                        return VerifyResult.NoSignature;
                    case SigStatusType.Valid:
                        X509Certificate certificate = X509Certificate.CreateFromSignedFile(path);
						key = certificate.GetPublicKeyString();

                        // A null expected key is used only when the process checks itself, so any
                        // valid signature passes then. Otherwise the signer's key must equal the
                        // process's key or the embedded constant, compared as exact ordinal
                        // strings.
                        if (verify_public_key != null && key != verify_public_key && key != SYVENOR_SMRKEY)
                        {
                            return VerifyResult.Invalid;
                        }
                        else
                        {
                            // The stream stays reachable under its path. A later verification of
                            // the same path replaces the entry, while the earlier stream stays in
                            // openFiles.
                            VerifiedFiles[path] = fs;
                            return VerifyResult.Valid;
                        }

                    default:
                        return VerifyResult.Invalid;
                }
            }
            catch
            {
                // Any exception, including a missing or locked file, counts as Invalid. The stream
                // is dropped and closed so a failed file is not left locked. The key may already
                // hold the signer's key if the failure came after reading the certificate.
                if (openFiles.Contains(fs))
                {
                    openFiles.Remove(fs);
                }

                if (fs != null)
                    fs.Dispose();

                return VerifyResult.Invalid;
            }
        }

        /// <summary>
        /// Verifies that the specified file has a valid digital signature
        /// </summary>
        /// <remarks>does NOT verify key or issuer</remarks>
        /// <param name="path"></param>
        /// <returns>Verification Result: NoSignature, Valid, Invalid</returns>
        public static VerifyResult HasValidDigitalSignature(string path)
        {
            FileStream fs = null;

            try
            {
                fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                SigStatusType status = WinTrust.VerifyEmbeddedSignature(path);

                // Closing the file will make our assemblies unloadable
                openFiles.Add(fs);

                switch (status)
                {
                    case SigStatusType.NotPresent:
                        return VerifyResult.NoSignature;
                    case SigStatusType.Valid:
                        return VerifyResult.Valid;
                    default:
                        return VerifyResult.Invalid;
                }
            }
            catch
            {
                if (openFiles.Contains(fs))
                {
                    openFiles.Remove(fs);
                }

                if (fs != null)
                    fs.Dispose();

                return VerifyResult.Invalid;
            }
        }

        /// <summary>
        /// Verifies that the specified file has a valid digital signature from the issuer
        /// </summary>
        /// <remarks>does NOT verify key</remarks>
        /// <param name="file"></param>
        /// <param name="issuer"></param>
        public static VerifyResult VerifyIssuer(String file, String issuer)
        {
            try
            {
                using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    SigStatusType status = WinTrust.VerifyEmbeddedSignature(file);
                    switch (status)
                    {
                        case SigStatusType.NotPresent:
                            return VerifyResult.NoSignature;
                        case SigStatusType.Valid:
                            X509Certificate certificate = X509Certificate.CreateFromSignedFile(file);
                            // The CN is taken from the certificate's Subject, and the comparison
                            // ignores case. A Subject the regex can't parse gives an empty name,
                            // which matches only an empty issuer.
                            if (!GetIssuer(certificate.Subject).Equals(issuer, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return VerifyResult.Invalid;
                            }
                            else
                            {
                                VerifiedFiles[file] = fs;
                                return VerifyResult.Valid;
                            }
                        default:
                            return VerifyResult.Invalid;
                    }
                }
            }
            catch
            {
                return VerifyResult.Invalid;
            }
        }

        /// <summary>
        /// Verifies that the specified file has a valid digital signature and returns its issuer
        /// </summary>
        /// <remarks>does NOT verify key</remarks>
        /// <param name="file"></param>
        /// <param name="issuer"></param>
        public static VerifyResult VerifyIssuer(String file, out String issuer)
        {
            issuer = string.Empty;
            try
            {
                using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    SigStatusType status = WinTrust.VerifyEmbeddedSignature(file);
                    switch (status)
                    {
                        case SigStatusType.NotPresent:
                            return VerifyResult.NoSignature;
                        case SigStatusType.Valid:
                            X509Certificate certificate = X509Certificate.CreateFromSignedFile(file);
                            issuer = GetIssuer(certificate.Subject);
                            VerifiedFiles[file] = fs;
                            return VerifyResult.Valid;
                        default:
                            return VerifyResult.Invalid;
                    }
                }
            }
            catch
            {
                return VerifyResult.Invalid;
            }
        }

        /// <summary>
        /// Unlike VerifyAll, this checks a fixed list instead of the manifest and reports failure
        /// as false instead of throwing. An unsigned process also yields false here.
        /// </summary>
        public static bool VerifyForServiceStart()
        {
            try
            {
                string processKey;
                string key;
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Process currentProcess = Process.GetCurrentProcess();
                string path = currentProcess.MainModule.FileName;
                VerifyResult result = Verify(path, null, out processKey);
                if (result == VerifyResult.Valid)
                {
                    List<string> list = new List<string>();
                    list.Add("App.dll");
                    list.Add("Db.dll");
                    list.Add("LibShared.dll");
                    list.Add("LibWin.dll");
                    list.Add("Os.dll");
                    list.Add("ValreFen.dll");
                    list.Add("BrileRoShared.dll");
                    foreach (string dll in list)
                    {
                        if (Verify(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), processKey, out key) != VerifyResult.Valid)
                        {
                            // This exception is caught just below and turned into a false result.
                            throw new DllVerifyException { DllName = Path.GetFileName(dll), PublicKey = key };
                        }
                    }
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// This extracts the issuer name from a certificate subject string
        /// </summary>
        /// <remarks>This returns the value of the CN attribute, or an empty string if none is found</remarks>
        /// <param name="issuerString"></param>
        /// <returns></returns>
        private static string GetIssuer(string issuerString)
        {
            // Match the regex against our signature
            Match match = CertificateIssuerRegex.Match(issuerString);
            // If the string matches, return the value of the Issuer group
            if (match.Success)
            {
                // The lazy group stops at the first ", O". For example, "CN=\"Foo, Inc\", O=Foo"
                // gives "Foo, Inc" once the quotes are trimmed. A Subject with no ", O" after CN
                // gives an empty string.
                return match.Groups["Issuer"].Value.Trim(new char[] { '"' });
            }
            return string.Empty;
        }

        private sealed class WinTrust
        {
            // values for WinVerifyTrust API call
            private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

            // Provide us with the ability to compare the return value from 
            // the WinVerifyTrust method to values other than 0.
            private enum WinVerifyTrustResult : uint
            {
                Success = 0,
                ProviderUnknown = 0x800B0001,           // Trust provider is not recognized on this system
                ActionUnknown = 0x800B0002,             // Trust provider does not support the specified action
                SubjectFormUnknown = 0x800B0003,        // Trust provider does not support the form specified for the subject              
                SubjectNotTrusted = 0x800B0004,         // Subject failed the specified verification action
                FileNotSigned = 0x800B0100,             // TRUST_E_NOSIGNATURE - File was not signed
                SubjectExplicitlyDistrusted = 0x800B0111,
                SignatureOrFileCorrupt = 0x80096010,    // TRUST_E_BAD_DIGEST - hash mismatch (file corrupt)
                SubjectCertExpired = 0x800B0101,
                SubjectCertificateRevoked = 0x0800B010
            }
            internal static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

            private WinTrust()
            {
            }

            /// <summary>
            /// Verify the signature of the file
            /// </summary>
            [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = false)]
            private static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct), In] Guid pgActionID, [In] ref WinTrustData.WINTRUST_DATA pWVTData);

            /// <summary>
            /// Only Success maps to Valid and only FileNotSigned maps to NotPresent. Expired,
            /// revoked, distrusted or corrupt files all become Invalid. Callers treat NotSupported
            /// like Invalid through their default case.
            /// </summary>
            public static SigStatusType VerifyEmbeddedSignature(string fileName)
            {
                // Setup data structures for calling WinVerifyTrust
                WinTrustData wtd = new WinTrustData(WinTrustDataChoice.File, new WinTrustFileInfo().MarshalOut(fileName));
                Guid action = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);

                // Verify file digital signature
                WinVerifyTrustResult res = WinTrust.WinVerifyTrust(INVALID_HANDLE_VALUE, action, ref wtd.data);

                switch (res)
                {
                    case WinVerifyTrustResult.Success:
                        return SigStatusType.Valid;
                    case WinVerifyTrustResult.FileNotSigned:
                        return SigStatusType.NotPresent;
                    case WinVerifyTrustResult.SubjectFormUnknown:
                        return SigStatusType.NotSupported;
                }

                return SigStatusType.Invalid;
            }
        }

        /// <summary>
        /// The WINTRUST_FILE_INFO structure is used to call WinVerifyTrust to verify 
        /// the signature of a disk file.
        /// </summary>
        private struct WinTrustFileInfo
        {
            /// <summary>
            /// Without a StructLayout attribute, a C# struct still marshals sequentially, so field
            /// order here must match WINTRUST_FILE_INFO.
            /// </summary>
            private Int32 StructSize;
            private IntPtr pszFilePath;                     // required, file name to be verified
            private IntPtr hFile;                           // optional, open handle to FilePath
            private IntPtr pgKnownSubject;                  // optional, subject type if it is known

            [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
            internal IntPtr MarshalOut()
            {
                WinTrustData.n_alloc++;
                IntPtr result = Marshal.AllocHGlobal(Marshal.SizeOf(this));
                Marshal.StructureToPtr(this, result, false);
                return result;
            }

            [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
            internal IntPtr MarshalOut(string filename)
            {
                // StructSize must be set before marshalling. The parameterless MarshalOut alone
                // would copy whatever size the struct already holds. The path string is freed in
                // Cleanup.
                StructSize = Marshal.SizeOf(typeof(WinTrustFileInfo));
                pszFilePath = Marshal.StringToHGlobalUni(filename);
                return MarshalOut();
            }

            internal static void Cleanup(IntPtr p)
            {
                // The struct is copied back from unmanaged memory only to recover the path pointer
                // for freeing.
                WinTrustFileInfo wfi = (WinTrustFileInfo)Marshal.PtrToStructure(p, typeof(WinTrustFileInfo));
                if (wfi.pszFilePath != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(wfi.pszFilePath);
                }
            }
        }

        /// <summary>
        /// The WINTRUST_CATALOG_INFO structure is used to call WinVerifyTrust to verify 
        /// the signature of a catalog file. It is used along with the "catalog database"
        /// functions from Wincrypt.h.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WintrustCatalogInfo
        {
            internal Int32 cbStructSize;                    // sizeof(WINTRUST_CATALOG_INFO)
            internal Int32 CatalogVersion;                  // optional, catalog version number
            internal IntPtr pCatalogFilePath;               // required, unicode
            internal IntPtr pMemberTag;                     // required
            internal IntPtr pMemberFilePath;                // required, unicode
            internal IntPtr hMemberFile;                    // optional, open file handle for pwszMemberFilePath
            internal IntPtr pCalculatedFileHash;            // optional, calculated file hash
            internal Int32 CalculatedFileHashSize;          // optional, calculated file hash size (count of bytes not TCHARS).
            internal IntPtr CatalogContext;

            internal WintrustCatalogInfo(string catalogFile, string memberFilePath, string hash)
            {
                // Assigning a new value first zeroes every field before the chosen ones are set.
                this = new WintrustCatalogInfo();
                this.cbStructSize = Marshal.SizeOf(typeof(WintrustCatalogInfo));
                // INVALID_HANDLE_VALUE here means no open handle is supplied for the member file.
                this.hMemberFile = WinTrust.INVALID_HANDLE_VALUE;
                this.pCatalogFilePath = WinTrustData.AllocString(catalogFile);
                this.pMemberFilePath = WinTrustData.AllocString(memberFilePath);
                this.pMemberTag = WinTrustData.AllocString(hash); // hash value for catalog
                this.pCalculatedFileHash = IntPtr.Zero;
                this.CalculatedFileHashSize = 0;
                this.CatalogContext = IntPtr.Zero;
            }

            internal IntPtr MarshalOut()
            {
                WinTrustData.n_alloc++;
                IntPtr result = Marshal.AllocHGlobal(Marshal.SizeOf(this));
                Marshal.StructureToPtr(this, result, false);
                return result;
            }

            internal static void Cleanup(IntPtr p)
            {
                WintrustCatalogInfo wci = (WintrustCatalogInfo)Marshal.PtrToStructure(p, typeof(WintrustCatalogInfo));
                WinTrustData.Deallocate(wci.pCatalogFilePath);
                WinTrustData.Deallocate(wci.pMemberFilePath);
                WinTrustData.Deallocate(wci.pMemberTag);
            }
        }

        /// <summary>
        /// WinTrustData class used in call to WinVerifyTrust
        /// </summary>
        class WinTrustData : IDisposable
        {
            internal static long n_alloc = 0;
            internal static long n_dispose = 0;

            /// <summary>
            /// The finalizer frees the unmanaged blocks if Dispose was never called.
            /// </summary>
            ~WinTrustData()
            {
                Dispose();
            }

            #region inner classes

            /// <summary>
            /// The Windows WinVerifyTrust data
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct WINTRUST_DATA
            {
                internal Int32 StructSize;
                internal IntPtr PolicyCallbackData;
                internal IntPtr SIPClientData;
                internal WinTrustDataUIChoice UIChoice;
                internal WinTrustDataRevocationChecks RevocationChecks;
                internal WinTrustDataChoice UnionChoice;
                internal IntPtr UnionDataPtr;
                internal WinTrustDataStateAction StateAction;
                internal IntPtr StateData;
                internal IntPtr URLReference;
                internal WinTrustDataProvFlags ProvFlags;
                internal WinTrustDataUIContext UIContext;

                [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
                internal static WINTRUST_DATA Create(WinTrustDataChoice union_choice, IntPtr union_ptr)
                {
                    // No UI is shown, revocation is not checked and URL retrieval uses the cache
                    // only, so the check does not go online. StateAction Ignore means no state
                    // handle is returned that would need closing.
                    return new WINTRUST_DATA()
                    {
                        StructSize = Marshal.SizeOf(typeof(WINTRUST_DATA)),
                        UIChoice = WinTrustDataUIChoice.None,
                        RevocationChecks = WinTrustDataRevocationChecks.None,
                        StateAction = WinTrustDataStateAction.Ignore,
                        ProvFlags = WinTrustDataProvFlags.RevocationCheckNone | WinTrustDataProvFlags.CacheOnlyUrlRetrieval,
                        UIContext = WinTrustDataUIContext.Execute,
                        UnionChoice = union_choice,
                        UnionDataPtr = union_ptr
                    };
                }
            }

            #endregion

            public WINTRUST_DATA data;

            static WinTrustData()
            {
            }

            /// <summary>
            /// Constructs the WinTrustData object from a specified unioned data structure
            /// </summary>
            /// <param name="union_choice"></param>
            /// <param name="union_ptr"></param>
            internal WinTrustData(WinTrustDataChoice union_choice, IntPtr union_ptr)
            {
                this.data = WINTRUST_DATA.Create(union_choice, union_ptr);
                // The MD2/MD4 flag is added only on OS version 6.1 with a service pack, or on any
                // later version. For example, 6.1 without a service pack does not get it, while
                // 6.2 does.
                if (Environment.OSVersion.Version.Major > 6 ||
                    (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1) ||
                    (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1 && !string.IsNullOrEmpty(Environment.OSVersion.ServicePack)))
                {
                    // disable MD2 MD4 check 
                    this.data.ProvFlags |= WinTrustDataProvFlags.DisableMD2andMD4;
                }
            }

            /// <summary>
            /// Constructs the WinTrustData object from a WintrustCatalogInfo class
            /// </summary>
            /// <param name="wci">WintrustCatalogInfo class</param>
            internal WinTrustData(WintrustCatalogInfo wci)
                : this(WinTrustDataChoice.Catalog, wci.MarshalOut())
            {
                // Set internal data members
                this.data.StateAction = WinTrustDataStateAction.Verify;
                // The catalog path resets ProvFlags to zero, dropping the cache-only and MD2/MD4
                // flags set by the base constructor, and checks revocation for the whole chain.
                this.data.RevocationChecks = WinTrustDataRevocationChecks.WholeChain;
                this.data.ProvFlags = 0;
                this.data.URLReference = IntPtr.Zero;
                this.data.PolicyCallbackData = IntPtr.Zero;
                this.data.SIPClientData = IntPtr.Zero;
                this.data.StateData = IntPtr.Zero;
            }

            // Allocate a unicode string for marshalling.  C# strings are immutable,
            // so strings should never be allocated via AllocHGlobal.
            internal static IntPtr AllocString(string s)
            {
                // A null string yields IntPtr.Zero without counting, and Deallocate skips zero, so
                // the two counters stay paired.
                if (s == null)
                    return IntPtr.Zero;
                ++n_alloc;
                return Marshal.StringToHGlobalUni(s);
            }

            internal static void Deallocate(IntPtr p)
            {
                if (p != IntPtr.Zero)
                {
                    ++n_dispose;
                    Marshal.FreeHGlobal(p);
                }
            }

            // IDisposable interface implementation

            public void Dispose()
            {
                // The pointer is zeroed after freeing, so a second Dispose, such as the finalizer
                // after an explicit call, does nothing.
                if (this.data.UnionDataPtr != IntPtr.Zero)
                {
                    switch (data.UnionChoice)
                    {
                        case WinTrustDataChoice.File:
                            // Cleanup reads the string pointers back out of the unmanaged block,
                            // so it must run before that block is freed below.
                            WinTrustFileInfo.Cleanup(data.UnionDataPtr);
                            break;
                        case WinTrustDataChoice.Catalog:
                            WintrustCatalogInfo.Cleanup(data.UnionDataPtr);
                            break;
                        default:
                            break;
                    }
                    ++n_dispose;
                    Marshal.FreeHGlobal(this.data.UnionDataPtr);
                    this.data.UnionDataPtr = IntPtr.Zero;
                }
            }
        }

        public enum VerifyResult
        {
            NoSignature = 0,
            Invalid,
            Valid
        }

        /// <summary>
        /// VerifyEmbeddedSignature produces only Valid, NotPresent, NotSupported and Invalid.
        /// </summary>
        private enum SigStatusType
        {
            NotChecked = 0,
            ErrorDuringCheck,
            NotPresent,
            Invalid,
            Valid,
            NotSupported
        };

        /// <summary>
        /// Maps to Windows UINT dwProvFlags and Windows WTD_ consts
        /// </summary>
        [Flags]
        private enum WinTrustDataProvFlags : uint
        {
            UseIe4TrustFlag = 0x00000001,
            NoIe4ChainFlag = 0x00000002,
            NoPolicyUsageFlag = 0x00000004,
            RevocationCheckNone = 0x00000010,
            RevocationCheckEndCert = 0x00000020,
            RevocationCheckChain = 0x00000040,
            RevocationCheckChainExcludeRoot = 0x00000080,
            SaferFlag = 0x00000100,
            HashOnlyFlag = 0x00000200,
            UseDefaultOsverCheck = 0x00000400,
            LifetimeSigningFlag = 0x00000800,
            CacheOnlyUrlRetrieval = 0x00001000,
            DisableMD2andMD4 = 0x00002000
        }

        /// <summary>
        /// Maps to Windows UINT dwUnionChoice and Windows WTD_CHOICE_ consts
        /// </summary>
        private enum WinTrustDataChoice : uint
        {
            File = 1,
            Catalog,
            Blob,
            Signer,
            Certificate
        }

        /// <summary>
        /// Maps to Windows UINT fdwRevocationChecks and Windows WTD_REVOKE_ consts
        /// </summary>
        private enum WinTrustDataRevocationChecks : uint
        {
            None = 0x00000000,
            WholeChain = 0x00000001
        }

        /// <summary>
        /// Maps to Windows UINT dwStateAction and Windows WTD_STATEACTION_ consts
        /// </summary>
        private enum WinTrustDataStateAction : uint
        {
            Ignore = 0x00000000,
            Verify = 0x00000001,
            Close = 0x00000002,
            AutoCache = 0x00000003,
            AutoCacheFlush = 0x00000004
        }

        /// <summary>
        /// Maps to Windows UINT dwUIChoice and Windows WTD_UI_ consts
        /// </summary>
        private enum WinTrustDataUIChoice : uint
        {
            All = 1,
            None = 2,
            NoBad = 3,
            NoGood = 4
        }

        /// <summary>
        /// Maps to Windows UINT dwUIContext and Windows WTD_UICONTEXT_ consts
        /// </summary>
        private enum WinTrustDataUIContext : uint
        {
            Execute = 0,
            Install = 1
        }
    }
}
