/*
 * Holds the simulator state that is written to XML. Only the path of the last saved scenario and
 * the three option flags are serialized; the scenario object and its replay counts are ignored.
 * Setting the path during deserialization reloads the scenario from disk. The counts read as zero
 * when there is no scenario or no statistics.
 */
using Alphaleonis.Win32.Filesystem;
using MPReplay.Business;
using System;
using System.Xml.Serialization;
using File = Alphaleonis.Win32.Filesystem.File;

namespace MPSimulator.Business
{
    [Serializable]
    public class CSimulatorModel
    {
        [XmlIgnore]
        public Scenario CurrentScenario { get; set; }

        [XmlElement("LastOpenedScenario")]
        public string CurrentScenarioFullPath
        {
            get { return CurrentScenario != null && CurrentScenario.LastSavedFile != null ? CurrentScenario.LastSavedFile.FullName : null; }
            set {
                // A null or missing path leaves CurrentScenario as it was rather than clearing it.
                if (value != null && File.Exists(value))
                {
                    CurrentScenario = Scenario.LoadScenario(new FileInfo(value));
                }
            }
        }

        [XmlIgnore]
        public int ReplaysCount { get { return CurrentScenario != null && CurrentScenario.Statistics != null ? CurrentScenario.Statistics.NbReplays : 0; } }

        [XmlIgnore]
        public int SuccessfulReplaysCount { get { return CurrentScenario != null && CurrentScenario.Statistics != null ? CurrentScenario.Statistics.SuccessfulReplays : 0; } }

        [XmlIgnore]
        public int FailedReplaysCount { get { return CurrentScenario != null && CurrentScenario.Statistics != null ? CurrentScenario.Statistics.FailedReplays : 0; } }

        public bool EmulateCard { get; set; }
        public bool UseDeterministicMode { get; set; }
        public bool LaunchSpy { get; set; }
        
        /// <summary>
        /// XmlSerializer builds the object through this constructor, so flags absent from the XML
        /// keep these defaults: emulation and deterministic mode on, spy off.
        /// </summary>
        public CSimulatorModel()
        {
            EmulateCard = true;
            UseDeterministicMode = true;
        }

        public CSimulatorModel(Scenario scenario) : this()
        {
            CurrentScenario = scenario;
        }
    }
}
