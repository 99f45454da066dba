namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// The progress the interface shows for the whole run and for the item being worked on.
    /// </summary>
    public class BrileRoProgress
    {
        static readonly BrileRoProgress _Instance = new BrileRoProgress();

        public static BrileRoProgress Current { get { return _Instance; } }

        public Progress ProgressOverall { get; } = new Progress();
        public Progress ProgressSubItem { get; } = new Progress();
    }
}
