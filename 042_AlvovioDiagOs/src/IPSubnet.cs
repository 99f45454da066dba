using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// A subnet written in CIDR form (for example "192.0.2.0/24" or "fe80::/10"), read through
    /// IpAddressRange.
    /// </summary>
    public class IPSubnet
    {
        private readonly IpAddressRange _Range;

        public IPSubnet(string addressRange)
        {
            AddressRange = addressRange;
            _Range = new IpAddressRange(addressRange);
        }

        /// <summary>The subnet as it was written.</summary>
        public string AddressRange { get; private set; }

        /// <summary>
        /// True when address (an IPv4 or IPv6 address in text) lies in the subnet; an address of
        /// the other family, or text that is no address, is not in it.
        /// </summary>
        public bool Contains(string address)
        {
            return _Range.Contains(new IpAddressRange(address)).contained;
        }
    }

    /// <summary>
    /// A subnet an address must not lie in, with the status and message (a language key) a report
    /// gives an address found in it.
    /// </summary>
    public class IpSubnetValidation : IPSubnet
    {
        public IpSubnetValidation(string addressRange, string validationFailMessage, SdRptTbl.StatusType validationStatus)
            : base(addressRange)
        {
            ValidationFailMessage = validationFailMessage;
            ValidationStatus = validationStatus;
        }

        public string ValidationFailMessage { get; private set; }

        public SdRptTbl.StatusType ValidationStatus { get; private set; }
    }
}
