/*
 * Adds a link string to a product UI action.
 */
namespace Alvovio.Help.Reporting
{
    public interface IUiActionResource : IUiActionProducts
    {
        string Link { get; set; }
    }
}
