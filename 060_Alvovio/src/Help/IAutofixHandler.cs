namespace Alvovio.Help
{
    /// <summary>
    /// A fix a report offers; the report's fix button stays enabled until the fix is completed.
    /// </summary>
    public interface IAutofixHandler
    {
        bool IsCompleted { get; }
    }
}
