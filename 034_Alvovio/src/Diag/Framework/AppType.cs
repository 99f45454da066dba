/*
 * Two app kinds; Tool, Diag and SupportTool equal BrileRo.
 */
namespace Alvovio.Diag.Framework
{
    public enum AppType
    {
        BrileRo,
        BrileRoViewer,
        // names callers use
        Tool = BrileRo,
        Diag = BrileRo,
        SupportTool = BrileRo
    }
}
