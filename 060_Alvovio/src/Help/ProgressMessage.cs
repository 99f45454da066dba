namespace Alvovio.Help
{
    /// <summary>
    /// The user state a background job reports: which of its progress bars changed ("Overall",
    /// "Script") and that bar's state.
    /// </summary>
    public class ProgressMessage
    {
        public ProgressMessage(string barId, ProgressController data)
        {
            BarId = barId;
            Data = data;
        }

        public string BarId { get; private set; }
        public ProgressController Data { get; private set; }
    }
}
