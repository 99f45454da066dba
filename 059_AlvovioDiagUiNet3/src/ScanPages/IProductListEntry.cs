using System;
using System.ComponentModel;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>An entry of the select-product tree: a product or a family of products.</summary>
    public interface IProductListEntry : IComparable<IProductListEntry>, INotifyPropertyChanged
    {
        LtString Name { get; }
        string ShortName { get; }
        int ProductCount { get; }
        bool? IsChecked { get; set; }
    }
}
