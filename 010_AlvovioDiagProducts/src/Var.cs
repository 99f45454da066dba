/*
 * Groups folder-related string constants under Var.Folder, so callers reference them as
 * Var.Folder.TargetDir.
 */
namespace Alvovio.Diag.Products {
    public static class Var {

        public static class Folder {
            public const string TargetDir = "EPConsole.Folder.TargetDir";
            public const string DataDir = "EPConsole.Folder.DataDir";
        }
    }
}
