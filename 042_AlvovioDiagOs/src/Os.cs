using Alvovio.Diag.Framework;
namespace Alvovio.Diag.Os
{
    class Os
    {
        /// <summary>
        /// Module file name used by the Os project code.
        /// </summary>
        internal const string OsDll = "Os.dll";
    }//end class Os
}//end namespace
