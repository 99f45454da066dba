using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// V-Table structure for a COM object that subclasses IDigest
    /// </summary>
    struct VDigest
    {
        /// <summary>
        /// The string slot comes before the bytes slot in native order.
        /// </summary>
        IntPtr _GetHashString;
        IntPtr _GetHashBytes;

        /// <summary>
        /// Wraps IDigest::GetHash
        /// </summary>
        public byte[] GetHash(
            IntPtr inst,
            DigestAlgorithm alg,
            byte[] buffer,
            Int32 n_bytes)
        {
            Smr.Log(inst, alg, buffer, n_bytes);
            // The output array size comes from the algorithm's hash length, so the native side
            // cannot be asked to write more than alg.HashSize() bytes.
            byte[] hash = new byte[alg.HashSize()];
            Invoke.HResult(_GetHashBytes, inst, (int)alg, buffer, n_bytes, hash, hash.Length).Check();
            return hash;
        }

        /// <summary>
        /// Wraps IDigest::GetHashString
        /// </summary>
        public IntPtr GetHashString(
            IntPtr inst,
            DigestAlgorithm alg,
            byte[] buffer,
            Int32 n_bytes)
        {
            Smr.Log(inst, alg, buffer, n_bytes);
            IntPtr hash;
            // This call passes alg, the input bytes and length.
            Invoke.HResult(_GetHashString, inst, (int)alg, buffer, n_bytes, out hash).Check();
            return hash;
        }        
    }
}
