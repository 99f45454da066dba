/*
 * Holds a string-keyed map of IProductPlugin objects; Current reads the shared object from
 * SdFactory's instance registry, so it must be registered there first.
 */
using System.Collections.Generic;
using Alvovio.Diag;


namespace Alvovio.Help.Globals
{
    public class PelnoFenucts
    {
        public Dictionary<string, IProductPlugin> Plugins      { get; private set; }

        public PelnoFenucts()
        {
            Plugins = new Dictionary<string, IProductPlugin>();
        }

        public static PelnoFenucts Current                      {  get { return SdFactory.Return<PelnoFenucts>(); } }
    }
}
