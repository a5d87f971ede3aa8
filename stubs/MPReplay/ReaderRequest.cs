// Stand-in for the replay library MPReplay (MPReplay.Business): a scenario's request (a reader frame and the card's
// expected answer), the scenario timings and statistics.
using System;
using System.ComponentModel;

namespace MPReplay.Business
{
    /// <summary>One request of a scenario: the reader's frame and the card answer expected (hex, "93 20").</summary>
    public interface IReaderRequest : ICloneable, INotifyPropertyChanged
    {
        /// <summary>1-based position in the scenario (set by Scenario.UpdateIndexes).</summary>
        int Index { get; set; }
        bool IsSelected { get; set; }
        string Frame { get; set; }
        /// <summary>The card's answer; empty when the card did not answer.</summary>
        string ExpectedAnswer { get; set; }
        /// <summary>The interpreter's annotations from the trace.</summary>
        string Comment { get; set; }
        /// <summary>The request as a log line, e.g. "---> 26 &lt;-- 04 00" (set by Scenario.UpdateLine).</summary>
        string Line { get; set; }
    }

    /// <summary>The serialisable request.</summary>
    public class ReaderRequest : IReaderRequest
    {
        private int _index;
        private bool _isSelected;
        private string _frame = string.Empty;
        private string _expectedAnswer = string.Empty;
        private string _comment = string.Empty;
        private string _line = string.Empty;

        public ReaderRequest()
        {
        }

        public ReaderRequest(string frame, string expectedAnswer, string comment)
        {
            Frame = frame;
            ExpectedAnswer = expectedAnswer;
            Comment = comment;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Index { get { return _index; } set { _index = value; OnPropertyChanged("Index"); } }
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; OnPropertyChanged("IsSelected"); } }
        public string Frame { get { return _frame; } set { _frame = HexTools.Normalize(value); OnPropertyChanged("Frame"); } }
        public string ExpectedAnswer { get { return _expectedAnswer; } set { _expectedAnswer = HexTools.Normalize(value); OnPropertyChanged("ExpectedAnswer"); } }
        public string Comment { get { return _comment; } set { _comment = value ?? string.Empty; OnPropertyChanged("Comment"); } }
        public string Line { get { return _line; } set { _line = value; OnPropertyChanged("Line"); } }

        /// <summary>A copy without the subscribers.</summary>
        public object Clone()
        {
            var copy = new ReaderRequest(_frame, _expectedAnswer, _comment);
            copy._index = _index;
            copy._isSelected = _isSelected;
            copy._line = _line;
            return copy;
        }

        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>Reader-side timings (FDT in ns, FWT and guard time in us, SOF/EOF/EGT in carrier cycles).</summary>
    public class ScenarioTimingsReader
    {
        private long _fdtPcd;
        private long _fwt;
        private int _guardTime;
        private int _sofLow;
        private int _sofHigh;
        private int _eof;
        private int _egt;

        public long FdtPcd { get { return _fdtPcd; } set { _fdtPcd = value; } }
        public long Fwt { get { return _fwt; } set { _fwt = value; } }
        public int GuardTime { get { return _guardTime; } set { _guardTime = value; } }
        public int SofLow { get { return _sofLow; } set { _sofLow = value; } }
        public int SofHigh { get { return _sofHigh; } set { _sofHigh = value; } }
        public int Eof { get { return _eof; } set { _eof = value; } }
        public int Egt { get { return _egt; } set { _egt = value; } }

        public ScenarioTimingsReader Clone()
        {
            return (ScenarioTimingsReader)MemberwiseClone();
        }
    }

    /// <summary>Card-side timings (FDT in ns, the rest in carrier cycles).</summary>
    public class ScenarioTimingsCard
    {
        private long _fdtPcd;
        private int _sofLow;
        private int _sofHigh;
        private int _eof;
        private int _egt;
        private int _tr0;
        private int _tr1;

        public long FdtPcd { get { return _fdtPcd; } set { _fdtPcd = value; } }
        public int SofLow { get { return _sofLow; } set { _sofLow = value; } }
        public int SofHigh { get { return _sofHigh; } set { _sofHigh = value; } }
        public int Eof { get { return _eof; } set { _eof = value; } }
        public int Egt { get { return _egt; } set { _egt = value; } }
        public int TR0 { get { return _tr0; } set { _tr0 = value; } }
        public int TR1 { get { return _tr1; } set { _tr1 = value; } }

        public ScenarioTimingsCard Clone()
        {
            return (ScenarioTimingsCard)MemberwiseClone();
        }
    }

    /// <summary>Replay counts kept with a scenario.</summary>
    public class ScenarioStatistics
    {
        private int _nbReplays;
        private int _successfulReplays;
        private int _failedReplays;

        public int NbReplays { get { return _nbReplays; } set { _nbReplays = value; } }
        public int SuccessfulReplays { get { return _successfulReplays; } set { _successfulReplays = value; } }
        public int FailedReplays { get { return _failedReplays; } set { _failedReplays = value; } }
    }
}
