/*
 * Adds a link string on top of the product action.
 */
namespace Alvovio.Help.Reporting
{
    public class UiActionResource : UiActionProducts, IUiActionResource
    {
        public string Link { get; set; }
    }
}
