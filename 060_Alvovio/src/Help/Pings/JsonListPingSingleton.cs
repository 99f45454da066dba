using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;

namespace Alvovio.Help.Pings
{
    /// <summary>
    /// Multiple singleton Ping abstraction supoorting IJsonList type pings. 
    /// </summary>
    /// <typeparam name="T">Type of singleton</typeparam>
    /// <typeparam name="TSource">The IJsonList</typeparam>
    /// <typeparam name="TItem">The items tracked by the IJsonList</typeparam>
    public abstract class JsonListPingSingleton<T, TSource, TItem> : Singleton<T> 
        where T : Singleton<T>, new()
        where TSource : class, IJsonList<TItem>, new()
    {
        /// <summary>
        /// Static, so the tracked list sits in this closed generic type and is shared by everything
        /// using the same T, TSource and TItem.
        /// </summary>
        private static readonly JsonListPing<TSource, TItem> _JsonListPing =
            new JsonListPing<TSource, TItem>();

        /// <summary>
        /// Add a read listed item to track with this ping.
        /// </summary>
        /// <param name="item">A read listed item</param>
        public void Add(TItem item)
        {
            _JsonListPing.Add(item);
        }

        /// <summary>
        /// Overrideable.
        /// The Module is the name of the TSource Type.
        /// This method can change that to any string me want. 
        /// This method is called just before the sent is executed.
        /// </summary>
        protected virtual string Module
        {
            get { return typeof(TSource).Name; }
        }

        /// <summary>
        /// Send the Ping.
        /// </summary>
        public void Send()
        {
            // Module is copied onto the shared ping on every Send, so an override takes effect
            // right before sending.
            _JsonListPing.Module = Module;
            _JsonListPing.Send();
        }
    }
}
