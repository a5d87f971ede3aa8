/*
 * Provides file-dialog settings for simulation scenarios. Every value is read on demand from the
 * current scenario of the SimulatorPlayerModel given to the constructor. Saved state and filename
 * come from the scenario's LastSavedFile and HasChanges. With no model or no scenario, the file
 * counts as saved and no filename is defined. Loading accepts project and scenario extensions, but
 * saving offers only the scenario extension.
 */
using Alphaleonis.Win32.Filesystem;
using MPModel.Interfaces.Plugins;
using MPModel.Resources;
using MPModel.Tools;
using MPSimulator.Models;
using System.Collections.Generic;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace MPSimulator.Business
{
    public class CFileSimulatorSettings : IFileSettings
    {
        public string FileTypeName { get { return "Simulation Scenario"; } }
        public bool CurrentFileSaved { get { return _model == null || _model.CurrentScenario == null || !_model.CurrentScenario.HasChanges; } }
        public string Filename { get { return _model != null && _model.CurrentScenario != null && _model.CurrentScenario.LastSavedFile != null ? _model.CurrentScenario.LastSavedFile.FullName : null; } }

        public string InitialDirectory
        {
            get
            {
                // When the persisted replayer directory is unset or no longer exists, a
                // Personal-folder subpath is returned instead, without checking that it exists.
                if (CPersistentContext.ReplayerDirectory != null && Directory.Exists(CPersistentContext.ReplayerDirectory))
                {
                    return CPersistentContext.ReplayerDirectory;
                }
                return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "MPManager", "Replayer");
            }
        }

        public HistoricalList<string> RecentFiles { get { return null; } }
        /// <summary>
        /// A new dictionary is built on every read, so a caller that edits it does not change what
        /// later reads return.
        /// </summary>
        public Dictionary<string, string> FileExtensionLoad { get { return new Dictionary<string, string> { { "mpprj", "MP Project File" }, { "mpscenario", "MP Scenario File" } }; } }
        public Dictionary<string, string> FileExtensionSave { get { return new Dictionary<string, string> { { "mpscenario", "MP Scenario File" } }; } }
        public bool IsFilenameDefined { get { return _model != null && _model.CurrentScenario != null && _model.CurrentScenario.LastSavedFile != null; } }

        private SimulatorPlayerModel _model;

        public CFileSimulatorSettings(SimulatorPlayerModel model)
        {
            _model = model;
        }
    }
}
