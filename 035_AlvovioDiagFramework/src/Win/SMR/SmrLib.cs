/*
 * Declares numbered enums for digest algorithms, hash algorithms and interface versions, whose
 * members count up from zero in declaration order, so reordering them changes their values.
 */
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using Alvovio.Diag.Framework.Win.SMR;

#pragma warning disable 1591

namespace Alvovio.Diag.Framework.Win.SMR
{
    public enum DigestAlgorithm : int
    {
        MD5 = 0,
        SHA1,
        SHA256,
        CRC32,
        x65599,
    }

    public enum HashAlgorithm : int
    {
        MD5 = 0,
        /// <summary>
        /// SHA256 is 1 here but 2 in DigestAlgorithm, so converting between the two enums by number
        /// gives the wrong member.
        /// </summary>
        SHA256,
    }

    public enum InterfaceVersion : int
    {
        UnknownInterface = 0,
        V1,
        V1_6,
        V2_0,
        V3_0,
        V3_2,
        V4_0,
        V4_3,
        /// <summary>
        /// Latest aliases V4_3 with value 7 and must be moved when a newer version is added.
        /// </summary>
        Latest = V4_3,
    }
}
