namespace Alvovio.Diag.Framework
{
    public enum AppType
    {
        BrileRo,
        BrileRoViewer
    }
}
