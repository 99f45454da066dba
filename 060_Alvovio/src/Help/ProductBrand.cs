using System;

namespace Alvovio.Help
{
    [Flags]
    public enum ProductBrand
    {
        /// <summary>
        /// Other shares 0 with None, so a product marked Other matches no brand bit.
        /// </summary>
        None = 0,
        Other = 0,      // For products that do not feel that they belong with one of the brands below
        AlvovioEnterprise = 1,
        SelsarexConsumer = 2,
        /// <summary>
        /// All is ~0, so every brand bit, including any added later, is set.
        /// </summary>
        All = ~None
    }
}
