/*
 * Holds one scenario's file paths and its replay progress counters as bindable properties. Change
 * notifications let a view show how many commands have been replayed out of the total.
 */
using GalaSoft.MvvmLight;

namespace MPSimulator.ViewModels
{
    public class ScenarioViewModel : ViewModelBase
    {
        #region Fields

        private SimulatorPlayerViewModel _parentModel;
        private string _filePath;

        private int _replayedCommands;
        private int _totalCommands;

        private string _scenarioFilePath;

        #endregion

        #region Properties

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                // Returns early when the strings are equal, so bindings are not notified when the
                // path is set to the value it already holds.
                if (_filePath == value)
                {
                    return;                
                }
                _filePath = value;
                RaisePropertyChanged("FilePath");                
            }
        }

        public string ScenarioFilePath
        {
            get { return _scenarioFilePath; }
            set
            {
                if (_scenarioFilePath == value)
                {
                    return;
                }
                _scenarioFilePath = value;
                RaisePropertyChanged("ScenarioFilePath");
            }
        }

        public string Type
        {
            get { return null; }
        }

        public string Status
        {
            get { return null; }
        }

        /// <summary>
        /// Unlike the path properties, the two counters notify on every set, even when the value
        /// does not change.
        /// </summary>
        public int ReplayedCommands
        {
            get { return _replayedCommands; }
            set
            {
                _replayedCommands = value; 
                RaisePropertyChanged("ReplayedCommands");
            }
        }

        public int TotalCommands
        {
            get { return _totalCommands; }
            set
            {
                _totalCommands = value; 
                RaisePropertyChanged("TotalCommands");
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps a reference to the owning player view model. The paths start null and the counters
        /// start at 0 until they are set.
        /// </summary>
        public ScenarioViewModel(SimulatorPlayerViewModel parentModel)
        {
            _parentModel = parentModel;
        }

        #endregion
    }
}
