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
        /// The display mode in which another application hosts the tool and is asked before the
        /// main window closes (BrileRoAppWindow).
        /// </summary>
        RedGuide = 4,
        /// <summary>
        /// All is ~0, so every brand bit, including any added later, is set.
        /// </summary>
        All = ~None,
        // names callers use for the brands above
        Alvovio = AlvovioEnterprise,
        ALVOVIO = AlvovioEnterprise,
        Enterprise = AlvovioEnterprise,
        Selsarex = SelsarexConsumer,
        Consumer = SelsarexConsumer,
        Both = AlvovioEnterprise | SelsarexConsumer,
        /// <summary>A product of no particular brand shows under every brand.</summary>
        Any = All,
        // brands of enterprise products
        Dlp = AlvovioEnterprise,
        Enforce = AlvovioEnterprise,
        Nbu = AlvovioEnterprise,
        EnterpriseVault = AlvovioEnterprise,
        backup_exec = AlvovioEnterprise,
        ProdEdition = AlvovioEnterprise,
        // VIP Access is offered with the consumer products
        Valmebex = SelsarexConsumer,
        ConsumerMask = SelsarexConsumer,
        kAll = All,
        kAlvovio = AlvovioEnterprise,
        kSelsarex = SelsarexConsumer,
        BusinessNA = AlvovioEnterprise,
        Endpoint = AlvovioEnterprise,
        kConsumer = SelsarexConsumer,
        SelsarexEnterprise = AlvovioEnterprise,
        // the consumer display mode the upload pages ask for; Extended: the enterprise products shown
        ConsumerMode = SelsarexConsumer,
        Extended = AlvovioEnterprise,
        // brands of their own that the upload pages ask for (cloud upload, the Monsoon case site);
        // no product here declares them
        Cloud = 8,
        Monsoon = 16,
    }

    public static class ProductBrandExtensions
    {
        /// <summary>True when the brands name exactly one of the brand bits (the UI shows one brand's products).</summary>
        public static bool IsSingle(this ProductBrand brand)
        {
            int bits = (int)brand;
            return bits != 0 && (bits & (bits - 1)) == 0;
        }
    }
}
