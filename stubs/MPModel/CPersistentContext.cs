// Stand-in for the host program's library MPModel (MPModel.Resources, MPModel.Device): the host's persisted settings,
// kept in one XML file in the user's application-data folder, and the device the host is connected to.
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using MPModel.Device;

namespace MPModel.Resources
{
    /// <summary>
    /// The host's settings. They are read from the settings file on first use and written back by Save().
    /// </summary>
    public static class CPersistentContext
    {
        private static readonly object Sync = new object();
        private static CPersistentSettings _settings;
        private static MpDeviceInfo _mpConnectedDeviceInfo;

        /// <summary>The settings file: ApplicationData\MPSimulator\PersistentContext.xml.</summary>
        private static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MPSimulator", "PersistentContext.xml"); }
        }

        private static CPersistentSettings Settings
        {
            get
            {
                lock (Sync)
                {
                    if (_settings == null)
                    {
                        _settings = Load();
                    }
                    return _settings;
                }
            }
        }

        /// <summary>The connected device, set by the host once connected; null when none.</summary>
        public static MpDeviceInfo MpConnectedDeviceInfo { get { return _mpConnectedDeviceInfo; } set { _mpConnectedDeviceInfo = value; } }

        /// <summary>True when the host is driven by a remote client: errors are thrown to it instead of shown.</summary>
        public static bool IsConnectServerMode { get { return Settings.IsConnectServerMode; } set { Settings.IsConnectServerMode = value; } }
        public static bool ReplayerEmulateCard { get { return Settings.ReplayerEmulateCard; } set { Settings.ReplayerEmulateCard = value; } }
        public static bool ReplayerDynamicUid { get { return Settings.ReplayerDynamicUid; } set { Settings.ReplayerDynamicUid = value; } }
        public static bool ReplayerLaunchSpy { get { return Settings.ReplayerLaunchSpy; } set { Settings.ReplayerLaunchSpy = value; } }
        public static bool ReplayerUseDeterministicMode { get { return Settings.ReplayerUseDeterministicMode; } set { Settings.ReplayerUseDeterministicMode = value; } }
        /// <summary>Milliseconds.</summary>
        public static long ReplayerExecutionTimeout { get { return Settings.ReplayerExecutionTimeout; } set { Settings.ReplayerExecutionTimeout = value; } }
        public static bool ReplayerRepeatExecution { get { return Settings.ReplayerRepeatExecution; } set { Settings.ReplayerRepeatExecution = value; } }
        public static int ReplayerLoopCount { get { return Settings.ReplayerLoopCount; } set { Settings.ReplayerLoopCount = value; } }
        public static bool ReplayerBeginFilter { get { return Settings.ReplayerBeginFilter; } set { Settings.ReplayerBeginFilter = value; } }
        public static bool ReplayerEndFilter { get { return Settings.ReplayerEndFilter; } set { Settings.ReplayerEndFilter = value; } }
        public static bool ReplayerAddFdt { get { return Settings.ReplayerAddFdt; } set { Settings.ReplayerAddFdt = value; } }
        public static bool ReplayerEmvDecoding { get { return Settings.ReplayerEmvDecoding; } set { Settings.ReplayerEmvDecoding = value; } }
        public static bool ReplayerGetTraceTiming { get { return Settings.ReplayerGetTraceTiming; } set { Settings.ReplayerGetTraceTiming = value; } }
        public static string ReplayerDirectory { get { return Settings.ReplayerDirectory; } set { Settings.ReplayerDirectory = value; } }
        public static string ReplayerFileName { get { return Settings.ReplayerFileName; } set { Settings.ReplayerFileName = value; } }
        public static string ReplayerTraceDirectory { get { return Settings.ReplayerTraceDirectory; } set { Settings.ReplayerTraceDirectory = value; } }
        public static string ReplayerTraceFileName { get { return Settings.ReplayerTraceFileName; } set { Settings.ReplayerTraceFileName = value; } }
        public static string ScriptDirectory { get { return Settings.ScriptDirectory; } set { Settings.ScriptDirectory = value; } }
        public static StringCollection ScriptRecentFiles { get { return Settings.ScriptRecentFiles; } set { Settings.ScriptRecentFiles = value; } }
        public static string SetupSAPDirectory { get { return Settings.SetupSAPDirectory; } set { Settings.SetupSAPDirectory = value; } }
        public static string SetupSapLastFilename { get { return Settings.SetupSapLastFilename; } set { Settings.SetupSapLastFilename = value; } }
        public static string SpyAndPlayConfigDirectory { get { return Settings.SpyAndPlayConfigDirectory; } set { Settings.SpyAndPlayConfigDirectory = value; } }
        /// <summary>Width of the simulator view's left panel; 0 until saved.</summary>
        public static double SimulatorLeftPanelWidth { get { return Settings.SimulatorLeftPanelWidth; } set { Settings.SimulatorLeftPanelWidth = value; } }
        /// <summary>Height of the simulator view's log panel; 0 until saved.</summary>
        public static double SimulatorLogPanelHeight { get { return Settings.SimulatorLogPanelHeight; } set { Settings.SimulatorLogPanelHeight = value; } }

        /// <summary>
        /// Writes every setting to the settings file, creating its folder if needed.
        /// </summary>
        public static void Save()
        {
            lock (Sync)
            {
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(typeof(CPersistentSettings)).Serialize(stream, Settings);
                }
            }
        }

        /// <summary>
        /// Reads the settings file; a missing or unreadable file gives the defaults.
        /// </summary>
        private static CPersistentSettings Load()
        {
            string path = FilePath;
            if (File.Exists(path))
            {
                try
                {
                    using (var stream = File.OpenRead(path))
                    {
                        return (CPersistentSettings)new XmlSerializer(typeof(CPersistentSettings)).Deserialize(stream);
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError("Settings file {0} unreadable, defaults used: {1}", path, e.Message);
                }
            }
            return new CPersistentSettings();
        }
    }

    /// <summary>
    /// The content of the settings file (public only for XmlSerializer; use CPersistentContext), with the defaults.
    /// </summary>
    public class CPersistentSettings
    {
        public bool IsConnectServerMode;
        public bool ReplayerEmulateCard;
        public bool ReplayerDynamicUid;
        public bool ReplayerLaunchSpy;
        public bool ReplayerUseDeterministicMode;
        public long ReplayerExecutionTimeout = 100;
        public bool ReplayerRepeatExecution;
        public int ReplayerLoopCount = 1;
        public bool ReplayerBeginFilter = true;
        public bool ReplayerEndFilter;
        public bool ReplayerAddFdt;
        public bool ReplayerEmvDecoding;
        public bool ReplayerGetTraceTiming = true;
        public string ReplayerDirectory = string.Empty;
        public string ReplayerFileName = string.Empty;
        public string ReplayerTraceDirectory = string.Empty;
        public string ReplayerTraceFileName = string.Empty;
        public string ScriptDirectory = string.Empty;
        public StringCollection ScriptRecentFiles;
        public string SetupSAPDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public string SetupSapLastFilename = string.Empty;
        public string SpyAndPlayConfigDirectory = string.Empty;
        public double SimulatorLeftPanelWidth;
        public double SimulatorLogPanelHeight;
    }
}

namespace MPModel.Device
{
    /// <summary>
    /// The device the host is connected to.
    /// </summary>
    public class MpDeviceInfo
    {
        private bool _isAuthenticate;

        /// <summary>True once the device has been authenticated by the host.</summary>
        public bool IsAuthenticate { get { return _isAuthenticate; } set { _isAuthenticate = value; } }
    }
}
