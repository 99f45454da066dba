/*
 * A view model that presents one product's debug-logging registry settings to its form as two
 * on/off properties. It holds an MSMSEDebugModel: LoadFrom replaces it with a clone of a given
 * model, and DebugSettings hands a clone back. Both boolean properties read and write the held
 * model's logging values, and replacing the model raises a change notice for DebugModel.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Advanced Debug Options subform for PELVEZO
    /// </summary>
    [Localize]
    public class AdvDebugOptsVM : UserControlViewModel<AdvDebugOpts>, IAdvancedDebugOptionsUi
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AdvDebugOptsVM()
        {            
            // Starts with a model that has debugging disabled, so the properties have something to
            // read before LoadFrom is called.
            MSMSEDebugModel model = new MSMSEDebugModel();
            model.DisableDebug();
            DebugModel = model;
        }

        #region IAdvancedDebugOptionsUi Members

        public string Key
        {
            get { return "PELVEZOAdvDebugOpts"; }
        }

        public string TitleLTID
        {
            get { return "PELVEZO_LT"; }
        }

        /// <summary>
        /// Matches only this exact product name; string equality here is ordinal and
        /// case-sensitive.
        /// </summary>
        public bool IsForProduct(string prod)
        {
            return ("PELVEZO" == prod);
        }

        #endregion

        MSMSEDebugModel _DebugModel;
        /// <summary>
        /// Debug Model/Information for the product 
        /// </summary>
        public MSMSEDebugModel DebugModel
        {
            get { return _DebugModel; }           
            private set
            {
                _DebugModel = value;
                // Bound controls re-read on this notice, and both boolean properties read through
                // this model.
                OnPropertyChanged("DebugModel");
            }
        }

        /// <summary>
        /// Indicates debug is enabled or not
        /// </summary>
        [DependsOn("DebugModel")]
        public bool EnableDebugLogging
        {
            get
            {
                // A stored DWORD of 5 reads as true, and 0 reads as false.
                return ToBool(DebugModel.MSMSEDebugLoggingModel.RegValue_DebugLogOn);
            }
            set
            {
                // Written as an int, which the DWORD option stores as the uint ToBool reads.
                DebugModel.MSMSEDebugLoggingModel.RegValue_DebugLogOn.DisplayValue = value?1:0;
                OnPropertyChanged("EnableDebugLogging");
            }
        }

        /// <summary>
        /// Indicates realtime scanning logging is required or not.
        /// </summary>
        [DependsOn("DebugModel")]
        public bool EnableRealTimeScanningDebug
        {
            get 
            {
                // When the real-time value is not a RegValueCheckBox, the getter reports false and
                // the setter does nothing.
                RegValueCheckBox realTime = DebugModel.MSMSEDebugLoggingModel.RegValue_RealTime as RegValueCheckBox;
                if (realTime != null)
                {
                    // Reports checked only when the current value equals the checkbox's checked
                    // value; any other value reads as unchecked.
                    return realTime.Value == realTime.CheckedValue;      
                }
                else
                {
                    return false; 
                }                                        
            }
            set 
            {
                RegValueCheckBox realTime = DebugModel.MSMSEDebugLoggingModel.RegValue_RealTime as RegValueCheckBox;
                if (realTime != null)
                {
                   realTime.Value = value ? realTime.CheckedValue : realTime.UncheckedValue;
                }
            }
        }

        /// <summary>
        /// Only a boxed uint counts, so an int, null or other type gives false.
        /// </summary>
        private bool ToBool(DebugRegValue v)
        {
            object value = v.DisplayValue;

            if (value is uint)
            {
                return ((uint)value == 0) ? false : true;
            }
            else
                return false;
        }


        #region IAdvancedDebugOptionsUi Members

        public void LoadFrom(DebugModel model)
        {
            // The incoming model is kept only if its clone is an MSMSEDebugModel; otherwise the
            // current model stays.
            MSMSEDebugModel m = model.Clone() as MSMSEDebugModel;
            if (m != null)
            {
                DebugModel = m;
            }
        }

        public DebugModel DebugSettings
        {
            get 
            {
                if (_DebugModel!= null)
                {
                    // Callers get a clone of the held model, not the held instance.
                    return (DebugModel)_DebugModel.Clone();                
                }
                else
                {
                    return null; 
                }                             
            }
        }

        #endregion
    }
}
