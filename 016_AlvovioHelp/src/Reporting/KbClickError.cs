/*
 * Plain settable implementation of IKbClickError; every string starts null.
 */
namespace Alvovio.Help.Reporting
{
    public class KbClickError : IKbClickError
    {
        public string Error { get; set; }
        public string ProductShortName { get; set; }
        public string Url { get; set; }
        public string Operation { get; set; }
    }
}
