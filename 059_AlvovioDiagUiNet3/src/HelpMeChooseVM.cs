using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The help window beside the threat analysis scan options: either a text (PlainText, why
    /// options are disabled) or the three presets, each shown by the option it leaves on (common
    /// load points only, rootkits, system files), which set the options page's choices.
    /// </summary>
    [Localize]
    public class HelpMeChooseVM : WindowViewModel<HelpMeChoose>
    {
        public HelpMeChooseVM(HelpMeChoose window, ThreatAnalysisScanOptionsVM options, bool whyDisabled)
            : base(window)
        {
            TitleStr = whyDisabled ? options.WhyOptsDisbldStr : options.HelpMeChooseStr;
            IsPresetsVisible = !whyDisabled;
            RemoveThreatsStr = options.ScanCommonLoadPointsStr;
            RemoveRootkitStr = options.ScanForRootkitsStr;
            SubmitFilesStr = options.ScanSystemFilesStr;
            RemoveThreatsCmd = new RelayCommand(options.OnSelectRemoveThreats);
            RemoveRootkitCmd = new RelayCommand(options.OnSelectRemoveRootkit);
            SubmitFilesCmd = new RelayCommand(options.OnSelectSubmitFiles);
        }

        public LtString TitleStr { get; private set; }
        public bool IsPresetsVisible { get; private set; }

        private LtString _PlainText;
        public LtString PlainText
        {
            get { return _PlainText; }
            set
            {
                _PlainText = value;
                UpdateIsoText();
                OnPropertyChanged("PlainText");
            }
        }

        public LtString RemoveThreatsStr { get; private set; }
        public LtString RemoveRootkitStr { get; private set; }
        public LtString SubmitFilesStr { get; private set; }
        public ICommand RemoveThreatsCmd { get; private set; }
        public ICommand RemoveRootkitCmd { get; private set; }
        public ICommand SubmitFilesCmd { get; private set; }
    }
}
