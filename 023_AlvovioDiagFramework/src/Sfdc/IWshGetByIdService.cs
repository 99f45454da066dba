using System.Collections.Generic;

namespace Alvovio.Diag.Framework.Sfdc {
    /// <summary>
    /// A service that looks one record up by its id into Items.
    /// </summary>
    public interface IWshGetByIdService<T> {
        List<T> Items { get; }
        bool GetById(string id);
    }
}
