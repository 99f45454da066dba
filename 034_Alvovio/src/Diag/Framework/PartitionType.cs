namespace Alvovio.Diag.Framework
{
    public enum PartitionType
    {
        /// <summary>
        /// MBR is 0, GPT 1 and RAW 2, by declaration order.
        /// </summary>
        MBR,                   //MBR Format.
        GPT,                   //GPT Format.
        RAW                    //RAW/Unknown Format.


    }
}
