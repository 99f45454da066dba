using System;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// class representing a set of SMR definitions which can be applied using smr::ApplyDefinitions()
    /// </summary>
    public class SmrDefinitions : SymBase
    {
         /// <summary>
        /// object interface for all SDS calls relative to this class
        /// </summary>
        private CSymBase<VDefinitions> _obj;

        /// <summary>
        /// constructor
        /// </summary>
        internal SmrDefinitions(IntPtr inst) : base(new CSymBase<VDefinitions>(inst))
        {
            _obj = (CSymBase<VDefinitions>)_inst;
        }

        /// <summary>
        /// get the date that these definitions were compiled
        /// </summary>
        public DateTime BuildDate
        {
            get
            {
                try
                {
                    // A native date that cannot be converted falls back to DateTime.MinValue
                    // instead of throwing.
                    return _obj._vtbl.GetBuildDate(Instance).ToDateTime();
                }
                catch (ArgumentOutOfRangeException)
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// get the version number for these definitions
        /// </summary>
        public ulong SequenceNumber
        {
            get
            {
                return _obj._vtbl.GetSequenceNumber(Instance);
            }
        }

        /// <summary>
        /// get the name of the content delivery module these definition were designed for
        /// </summary>
        public string ModuleName
        {
            get
            {
                return (string)new SmrString(_obj._vtbl.GetModuleName(Instance));
            }
        }

        /// <summary>
        /// get a string representation of this object
        /// </summary>
        public override string ToString()
        {
            // This produces text such as "3/4/2021 r1234", using the current culture's short date
            // format.
            return BuildDate.ToShortDateString() + " r" + SequenceNumber.ToString();
        } 
    }
}
