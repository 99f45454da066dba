/*
 * Four progress display modes, with many alias names mapped onto them so that different caller
 * spellings resolve to the same underlying values.
 */
namespace Alvovio.Help
{
    public enum ProgressModeType
    {
        /// <summary>
        /// Underlying values run 0 to 3 in declaration order and the aliases add none, so a switch
        /// can hold only four distinct case labels; listing two aliases of one value is a compile
        /// error.
        /// </summary>
        ItemCount,
        ItemProgress, 
        KilobyteProgress,
        Spinner,
        // names callers use for the modes above
        Counter = ItemCount, Items = ItemCount, NumericalCount = ItemCount,
        Numeric = ItemCount, Files = ItemCount, LP_item = ItemCount, Incremental = ItemCount, Run = ItemCount,
        Parse = ItemCount,
        Determinate = ItemProgress, Percent = ItemProgress, Percentage = ItemProgress,
        NumericProgress = ItemProgress, Value = ItemProgress, Step = ItemProgress, STEP = ItemProgress,
        Linear = ItemProgress, Bar = ItemProgress, SpecificTotal = ItemProgress, Total = ItemProgress,
        Load = ItemProgress,
        Memory = KilobyteProgress,
        Indeterminate = Spinner, INDETERMINATE = Spinner, SPINNER = Spinner,
        Marquee = Spinner, Unknown = Spinner, ShowDots = Spinner, Auto = Spinner, Static = Spinner,
        /// <summary>
        /// Countup1 maps to ItemCount (0), not Spinner, even though it sits among the spinner
        /// aliases.
        /// </summary>
        Visible = Spinner, Countup1 = ItemCount
    }
}
