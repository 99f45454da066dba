/*
 * Records an error text with the product short name, URL and operation it occurred on.
 */
namespace Alvovio.Help.Reporting
{
    public interface IKbClickError
    {
        string Error { get; set; }
        string ProductShortName { get; set; }
        string Url { get; set; }
        string Operation { get; set; }
    }
}
