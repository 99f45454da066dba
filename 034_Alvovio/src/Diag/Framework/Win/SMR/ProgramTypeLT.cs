using System;
using Alvovio.Diag.Framework.Win.SMR;

namespace Alvovio.Diag.Framework
{
    public static class ProgramTypeLT
    {
        /// <summary>
        /// The language-table key of a program type, e.g. Service gives "ProgramType_Service_LT"; a
        /// value without a name gives the Unspecified key.
        /// </summary>
        public static string BuildLT(this ProgramType type)
        {
            return "ProgramType_" + (Enum.IsDefined(typeof(ProgramType), type) ? type : ProgramType.Unspecified) + "_LT";
        }
    }
}
