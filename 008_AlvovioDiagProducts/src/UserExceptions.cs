/*
 * Holds one directory name with a flag for excluding its subdirectories.
 */
namespace Alvovio.Diag.Products
{
    using System;
    class UserExceptions
    {
        internal String DirectoryName { get; set; }
        internal Boolean ExcludeSubDirs { get; set; }
    }
}
