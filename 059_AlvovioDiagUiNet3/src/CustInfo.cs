/*
 * Holds one bindable customer-info field: a translated title, a string value that raises change
 * notification, and its CustomerInfo type. The second constructor marks the field as multi-line
 * and stores its height as text.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    [Alvovio.Diag.Framework.Language.Localize]
    public class CustInfo : NotifyPropertyChanged
    {
        public LtString Title { get; set; }
        string _Value = string.Empty;
        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                OnPropertyChanged("Value");
            }
        }
        public CustomerInfo.CustomerInfoType Type { get; set; }
        public bool IsMultiLine { get; set; }
        public string Height { get; set; }

        public CustInfo(string isoTitle, CustomerInfo.CustomerInfoType type)
        {
            Title = isoTitle;
            Type = type;
            IsMultiLine = false;
        }

        public CustInfo(string isoTitle, CustomerInfo.CustomerInfoType type, int height)
            : this(isoTitle, type)
        {
            IsMultiLine = true;
            // The height is kept as a string, for example 80 becomes "80".
            Height = height.ToString();
        }
    }
}
