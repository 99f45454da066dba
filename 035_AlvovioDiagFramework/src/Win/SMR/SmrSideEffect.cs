using System;

using Newtonsoft.Json;

namespace Alvovio.Diag.Framework.Win.SMR
{
    /// <summary>
    /// class that represents an action that SMR takes with an SMR program is that removed
    /// </summary>
    public class SmrSideEffect : SymBase
    {
        private CSymBase<VSideEffect> _obj;

        internal SmrSideEffect(IntPtr inst) : base(new CSymBase<VSideEffect>(inst))
        {
            _obj = (CSymBase<VSideEffect>)_inst;
        }

        /// <summary>
        /// get the type of side effect this Smr::SideEffect object represents
        /// </summary>
        public SideEffectType Type
        {
            get
            {
                return _obj._vtbl.GetType(Instance);
            }
        }

        /// <summary>
        /// get the target of this side effect
        /// </summary>
        public string Target
        {
            get
            {
                return (string)new SmrString(_obj._vtbl.GetTarget(Instance));
            }
        }

        /// <summary>
        /// determine if a side effect target is still present
        /// </summary>
        public bool IsPresent()
        {
            // This is queried from native code on every call, so the result reflects the state at
            // that moment.
            return _obj._vtbl.IsPresent(Instance);
        }
    }
}
