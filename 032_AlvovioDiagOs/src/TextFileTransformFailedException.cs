/*
 * Raised when reading collected contents finds that a requested transform failed.
 */
using System;
namespace Alvovio.Diag.Os
{
    public class TextFileTransformFailedException: Exception
    {
        public TextFileTransformFailedException(string reason):base(reason)
        {
        }
    }
}
