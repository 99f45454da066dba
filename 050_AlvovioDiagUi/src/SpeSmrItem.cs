namespace Alvovio.Diag.Ui
{
    using Alvovio.Diag.Framework.Win.SMR;
    using Alvovio.Diag.Smr;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// A program the SPE scan found, as a list item: the combined item built from the program
    /// alone, which keeps the program for the remove, restore and undo actions.
    /// </summary>
    public class SpeSmrItem : CombinedSmrItem
    {
        public SpeSmrItem(SmrProgram program)
            : base(program)
        {
        }

        bool? _CanLocate;

        /// <summary>Turns locating (and so copying) on or off for this item; the history list turns it off.</summary>
        public void SetCanLocate(bool canLocate)
        {
            _CanLocate = canLocate;
        }

        public override bool CanLocate
        {
            get { return _CanLocate ?? base.CanLocate; }
        }

        /// <summary>The engine's open handle of the program's file; the engine closes it, not the caller.</summary>
        public SafeFileHandle GetFileHandle()
        {
            return new SafeFileHandle(SmrProgram.AsFileTarget().GetFileHandle(), false);
        }

        /// <summary>The file's hash from the engine, as the load-point scan stores it.</summary>
        public static string ConvertHash(HashAlgorithm hashAlgo, SmrFileTarget file)
        {
            return SmrScanLP.ConvertHash(hashAlgo, file);
        }
    }
}
