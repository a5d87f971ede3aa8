// Stand-in for the replay library MPReplay (MPReplay.Business.Scenario): the requests built from a trace, the polling
// filters, timings and statistics, saved to and loaded from an XML ".mpscenario".
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Serialization;
using Alphaleonis.Win32.Filesystem;
using DecodeUtils.Events;
using MPSDK.SignalGeneration;

namespace MPReplay.Business
{
    /// <summary>A replay scenario. Changed is raised when the requests change (HasChanges set) and when a save
    /// or load clears HasChanges.</summary>
    public class Scenario
    {
        private readonly ObservableCollection<IReaderRequest> _requests = new ObservableCollection<IReaderRequest>();
        private string _name;
        private bool _filterBegin;
        private bool _filterEnd;
        private bool _napaMode;
        private CEventBase[] _events = new CEventBase[0];
        private ScenarioTimingsReader _timingsReader = new ScenarioTimingsReader();
        private ScenarioTimingsCard _timingsCard = new ScenarioTimingsCard();
        private WaveShapeReturn _waveformInfo;
        private string _tracePath;
        private string _lastSavedPath;
        private ScenarioStatistics _statistics = new ScenarioStatistics();
        private bool _hasChanges;
        private bool _tracking = true;

        public Scenario()
        {
            _requests.CollectionChanged += Requests_CollectionChanged;
        }

        public Scenario(string name) : this()
        {
            _name = name;
        }

        /// <summary>Builds the requests from the trace events (one request an event), the filters applied.</summary>
        public Scenario(List<CEventBase> events, string name, bool filterBegin, bool filterEnd, bool napaMode,
            ScenarioTimingsReader timingsReader, ScenarioTimingsCard timingsCard) : this(name)
        {
            _events = events.ToArray();
            _filterBegin = filterBegin;
            _filterEnd = filterEnd;
            _napaMode = napaMode;
            TimingsReader = timingsReader;
            TimingsCard = timingsCard;
            ApplyFilters();
        }

        public event EventHandler Changed;

        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>Drops the leading polling requests (keeping the last one when it was answered: it wakes the
        /// card). Rebuilds the requests from Events when the scenario has events, else filters the current ones.
        /// (Declared before Events and RequestItems so that XML loading filters nothing.)</summary>
        public bool FilterBegin
        {
            get { return _filterBegin; }
            set
            {
                if (value == _filterBegin)
                {
                    return;
                }
                _filterBegin = value;
                ApplyFilters();
            }
        }

        /// <summary>Drops the trailing polling requests, as FilterBegin does at the start.</summary>
        public bool FilterEnd
        {
            get { return _filterEnd; }
            set
            {
                if (value == _filterEnd)
                {
                    return;
                }
                _filterEnd = value;
                ApplyFilters();
            }
        }

        public bool NapaMode { get { return _napaMode; } set { _napaMode = value; } }

        /// <summary>The trace events the scenario was built from.</summary>
        public CEventBase[] Events { get { return _events; } set { _events = value ?? new CEventBase[0]; } }

        [XmlIgnore]
        public ObservableCollection<IReaderRequest> Requests { get { return _requests; } }

        /// <summary>The requests as written to XML (loading them does not mark the scenario changed).</summary>
        [XmlArray("Requests")]
        [XmlArrayItem("Request")]
        public ReaderRequest[] RequestItems
        {
            get { return _requests.Select(r => r as ReaderRequest ?? new ReaderRequest(r.Frame, r.ExpectedAnswer, r.Comment)).ToArray(); }
            set
            {
                _tracking = false;
                Replace(value ?? new ReaderRequest[0]);
                _tracking = true;
            }
        }

        public ScenarioTimingsReader TimingsReader { get { return _timingsReader; } set { _timingsReader = value ?? new ScenarioTimingsReader(); } }
        public ScenarioTimingsCard TimingsCard { get { return _timingsCard; } set { _timingsCard = value ?? new ScenarioTimingsCard(); } }
        public WaveShapeReturn WaveformInfo { get { return _waveformInfo; } set { _waveformInfo = value; } }
        public string TracePath { get { return _tracePath; } set { _tracePath = value; } }
        public ScenarioStatistics Statistics { get { return _statistics; } set { _statistics = value; } }

        /// <summary>Full path of the file last saved or loaded (what LastSavedFile stands on in XML).</summary>
        public string LastSavedPath { get { return _lastSavedPath; } set { _lastSavedPath = value; } }

        [XmlIgnore]
        public FileInfo LastSavedFile
        {
            get { return string.IsNullOrEmpty(_lastSavedPath) ? null : new FileInfo(_lastSavedPath); }
            set { _lastSavedPath = value == null ? null : value.FullName; }
        }

        [XmlIgnore]
        public bool HasChanges { get { return _hasChanges; } }

        /// <summary>Sets each request's Index to its 1-based position.</summary>
        public void UpdateIndexes()
        {
            for (int i = 0; i < _requests.Count; i++)
            {
                _requests[i].Index = i + 1;
            }
        }

        /// <summary>Sets each request's Line to its log form.</summary>
        public void UpdateLine()
        {
            foreach (IReaderRequest request in _requests)
            {
                request.Line = string.IsNullOrEmpty(request.ExpectedAnswer)
                    ? string.Format("---> {0}", request.Frame)
                    : string.Format("---> {0} <-- {1}", request.Frame, request.ExpectedAnswer);
            }
        }

        /// <summary>Writes the scenario as XML; sets LastSavedFile and Name from the file and clears HasChanges.</summary>
        public static void SaveScenario(Scenario scenario, FileInfo file)
        {
            scenario.LastSavedFile = file;
            scenario.Name = System.IO.Path.GetFileNameWithoutExtension(file.FullName);
            using (var stream = System.IO.File.Create(file.FullName))
            {
                new XmlSerializer(typeof(Scenario)).Serialize(stream, scenario);
            }
            scenario.SetHasChanges(false);
        }

        /// <summary>Reads a scenario written by SaveScenario; LastSavedFile is the file read.</summary>
        public static Scenario LoadScenario(FileInfo file)
        {
            Scenario scenario;
            using (var stream = System.IO.File.OpenRead(file.FullName))
            {
                scenario = (Scenario)new XmlSerializer(typeof(Scenario)).Deserialize(stream);
            }
            scenario.LastSavedFile = file;
            scenario.SetHasChanges(false);
            return scenario;
        }

        /// <summary>REQA/WUPA, REQB/WUPB (05 00 xx, CRC or not) and the type F poll (06 00 FF FF ..).</summary>
        private static bool IsPolling(IReaderRequest request)
        {
            byte[] f = HexTools.Parse(request.Frame);
            if (f.Length == 1)
            {
                return f[0] == 0x26 || f[0] == 0x52;
            }
            if (f.Length >= 3 && f.Length <= 5 && f[0] == 0x05 && f[1] == 0x00)
            {
                return true;
            }
            return (f.Length == 6 || f.Length == 8) && f[0] == 0x06 && f[1] == 0x00 && f[2] == 0xFF && f[3] == 0xFF;
        }

        private void ApplyFilters()
        {
            List<IReaderRequest> source = _events.Length > 0
                ? _events.Select(e => (IReaderRequest)new ReaderRequest(HexTools.Format(e.PcdFrame, " "), HexTools.Format(e.PiccFrame, " "), string.Join(" | ", e.Annotations))).ToList()
                : _requests.ToList();
            int first = 0;
            while (_filterBegin && first < source.Count && IsPolling(source[first]))
            {
                first++;
            }
            if (first > 0 && first < source.Count && !string.IsNullOrEmpty(source[first - 1].ExpectedAnswer))
            {
                first--;
            }
            int end = source.Count;
            while (_filterEnd && end > first && IsPolling(source[end - 1]))
            {
                end--;
            }
            if (_events.Length > 0 || end - first != _requests.Count)
            {
                Replace(source.GetRange(first, end - first));
            }
        }

        private void Replace(IEnumerable<IReaderRequest> requests)
        {
            List<IReaderRequest> list = requests.ToList();
            _requests.Clear();
            foreach (IReaderRequest request in list)
            {
                _requests.Add(request);
            }
            UpdateIndexes();
            UpdateLine();
        }

        private void Requests_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_tracking)
            {
                SetHasChanges(true);
            }
        }

        private void SetHasChanges(bool value)
        {
            bool raise = value || _hasChanges;
            _hasChanges = value;
            var handler = Changed;
            if (raise && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
