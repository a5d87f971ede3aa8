/*
 * Keeps three bindable replay counters and a command that zeroes them. The failed count drives the
 * successful count: setting FailedReplaysCount recomputes SuccessfulReplaysCount as ReplaysCount
 * minus failures.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace MPSimulator.ViewModels
{
    public class ScenarioStatisticsViewModel : ViewModelBase
    {
        #region Fields

        private readonly ScenarioViewModel _scenarioViewModel;
        private int _replaysCount;
        private int _successfulReplaysCount;
        private int _failedReplaysCount;
        #endregion

        #region Properties

        public int ReplaysCount
        {
            get { return _replaysCount; }
            set
            {
                _replaysCount = value;
                RaisePropertyChanged("ReplaysCount");
            }
        }

        public int SuccessfulReplaysCount
        {
            get { return _successfulReplaysCount; }
            set
            {
                _successfulReplaysCount = value;
                RaisePropertyChanged("SuccessfulReplaysCount");
            }
        }

        public int FailedReplaysCount
        {
            get { return _failedReplaysCount; }
            set
            {
                _failedReplaysCount = value;
                // The successful count comes from the stored total. With ReplaysCount 10, setting
                // FailedReplaysCount to 3 makes SuccessfulReplaysCount 7. Set the total first,
                // because changing ReplaysCount later leaves the successful count as it was.
                SuccessfulReplaysCount = _replaysCount - _failedReplaysCount;
                RaisePropertyChanged("FailedReplaysCount");
            }
        }

        #endregion

        #region Commands

        public ICommand ResetCommand { get; private set; }

        #endregion

        #region Methods

        private void Reset()
        {
            FailedReplaysCount = 0;
            // Zeroing the failed count just above sets the successful count to the old total, for
            // example 10 - 0 = 10. Resetting the total afterwards does not correct it, so it is
            // zeroed here.
            SuccessfulReplaysCount = 0;
            ReplaysCount = 0;
        }

        #endregion

        #region Constructors

        public ScenarioStatisticsViewModel(ScenarioViewModel scenarioViewModel)
        {
            _scenarioViewModel = scenarioViewModel;
            ResetCommand = new RelayCommand(Reset);
        }

        #endregion
    }
}
