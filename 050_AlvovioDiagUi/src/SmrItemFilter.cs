/*
 * Selectable filter entries for lists of scan items: by program type, by result status, or by
 * status split into signed and unsigned Good. Each entry has a tri-state selection, a count and a
 * localized display name. Changing IsSelected through the property notifies both PropertyChanged
 * and the Changed callback.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using System;
using System.Linq;
using System.Text;
using static Alvovio.Diag.Tables.SmrLpFileTbl;

namespace Alvovio.Diag.Ui
{
    [Localize]
    public abstract class SmrItemFilter : NotifyPropertyChanged
    {
        private bool? _IsSelected;
        public bool? IsSelected
        {
            get
            {
                return _IsSelected;
            }
            // Only a real change acts; setting the same value does nothing, and Changed is not
            // called.
            set
            {
                if (_IsSelected != value)
                {
                    SetIsSelected(value);
                    if (Changed != null)
                        Changed(value);
                }
            }
        }

        /// <summary>
        /// Updates the value and raises PropertyChanged without invoking Changed.
        /// </summary>
        public void SetIsSelected(bool? value)
        {
            _IsSelected = value;
            OnPropertyChanged("IsSelected");
        }

        public int Count { get; set; } // number of items with this filter

        public LtString DisplayName { get; set; } // localized display string. To be set from the child class

        public Action<bool?> Changed { get; set; }

        /// <summary>
        /// _IsSelected starts as null, so this assignment counts as a change and raises
        /// PropertyChanged. Changed is not yet assigned, so no callback runs.
        /// </summary>
        public SmrItemFilter()
        {
            IsSelected = false;
            Count = 0;
        }
    }

    [Localize]
    public class SmrProgramTypeFilter : SmrItemFilter
    {
        public Framework.Win.SMR.ProgramType ProgramType { get; set; }

        public SmrProgramTypeFilter(Framework.Win.SMR.ProgramType type)
        {
            ProgramType = type;
            DisplayName = Framework.Smr.Convert(ProgramType);
        }

        public override string ToString()
        {
            return Framework.Smr.Convert(ProgramType);
        }
    }

    [Localize]
    public class SmrResultFilter : SmrItemFilter
    {
        public StatusType Result { get; set; }

        public SmrResultFilter(StatusType type)
        {
            Result = type;
            DisplayName = Language.AppendLT(Result.ToString());
        }

        public SmrResultFilter(StatusType type, bool isSelected)
            : this(type)
        {
            // Runs before any Changed handler can be attached, so it only sets the value and
            // notifies.
            IsSelected = isSelected;
        }

        public override string ToString()
        {
            return SmrItem.ConvertStatusType(Result);
        }
    }

    [Localize]
    public class SmrResultFilter2 : SmrResultFilter
    {
        public bool IsSigned { get; set; }

        /// <summary>
        /// The base constructor sets a display name first; this one replaces it, splitting Good
        /// into signed and unsigned names.
        /// </summary>
        public SmrResultFilter2(StatusType type, bool isSigned = false)
            :base(type)
        {
            Result = type;
            IsSigned = isSigned;

            if (type == StatusType.Good)
            {
                if (isSigned)
                    DisplayName = "GoodSigned_LT";
                else
                    DisplayName = "GoodUnsigned_LT";
            }
            else
                DisplayName = Language.AppendLT((Result).ToString());
            
        }

        public SmrResultFilter2(StatusType type, bool isSelected, bool isSigned = false)
            : this(type, isSigned)
        {
            IsSelected = isSelected;
        }


    }
}
