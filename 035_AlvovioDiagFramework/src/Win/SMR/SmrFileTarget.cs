using System;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// class that represents a file object in a set of input paths for SMR to examine.
    /// </summary>
    public class SmrFileTarget : SymBase
    {
        private CSymBase<VFileTarget> _obj1;
        private CSymBase<VFileTarget, VFileTarget2> _obj2;

        /// <summary>
        /// internal constructor for creating a target object based on an existing SMR instance
        /// </summary>
        /// <param name="inst">instance being wrapped up by this object</param>
        internal SmrFileTarget(IntPtr inst, int version) : base(version == 2 ? (CSymBase)new CSymBase<VFileTarget, VFileTarget2>(inst) : new CSymBase<VFileTarget>(inst))
        {
            switch (version)
            {
                case 2: _obj2 = (CSymBase<VFileTarget, VFileTarget2>)_inst; break;
                default: _obj1 = (CSymBase<VFileTarget>)_inst; break;
            }
        }

        /// <summary>
        /// The temporary v1 wrapper is disposed once AsFileTarget has produced the returned object.
        /// </summary>
        internal static SmrFileTarget Create(IntPtr p)
        {
            using (SmrFileTarget fi = new SmrFileTarget(p, 1))
            {
                return fi.AsFileTarget();
            }
        }

        /// <summary>
        /// get the value of the file hash given a particular hashing algorithm
        /// </summary>
        /// <param name="algorithm">algorithm to use to hash this file</param>
        /// <returns>array of bytes for the output hash</returns>
        public byte[] GetFileHash(HashAlgorithm algorithm)
        {
            // The buffer size comes from the algorithm, so the native side writes exactly
            // HashSize() bytes.
            byte[] hash = new byte[algorithm.HashSize()];
            (_obj2 ?? _obj1)._vtbl.GetFileHash(Instance, algorithm, hash);
            return hash;
        }

        /// <summary>
        /// get the handle to the output stream
        /// </summary>
        public IntPtr GetFileHandle()
        {
            return (_obj2 ?? _obj1)._vtbl.GetFileHandle(Instance);
        }

        /// <summary>
        /// get a collection of reputation information associated with this file if reputation 
        /// service was in a state to provide reputation information at the time this file 
        /// was processed.
        /// </summary>
        /// <returns>indexed collection of information about file's reputation</returns>
        public SmrReputation GetReputationInformation()
        {
            IntPtr ret = new IntPtr();
            ret = (_obj2 ?? _obj1)._vtbl.GetReputationInformation(Instance);
            // The native collection is released after SmrReputation has been built from it.
            using (SmrCollection coll = new SmrCollection(ret))
            {
                return new SmrReputation(coll);
            }
        }

        /// <summary>
        /// get the file system path of this file, or null for a v1 object
        /// </summary>
        public string FileSystemPath
        {
            get
            {
                // Only v2 objects expose a path. v1 objects return null.
                if (_obj2 != null)
                {
                    return (string)new SmrString(_obj2._vtbl2.GetFileSystemPath(Instance));
                }
                return null;
            }
        }
    }
}
