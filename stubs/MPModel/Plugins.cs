// Stand-in for the host program's library MPModel (MPModel.Interfaces.Plugins): the contracts a plug-in fulfils for the host.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using MPModel.EventsArgs;
using MPModel.EventsArgs.Plugins;
using MPModel.Tools;

namespace MPModel.Interfaces.Plugins
{
    /// <summary>
    /// What the host asks of every plug-in: files, projects, state, callbacks and events.
    /// </summary>
    public interface IBasePlugin
    {
        string Name { get; }
        bool ProjectSettingsSaved { get; }
        PluginState PluginState { get; }
        IFileSettings FileSettings { get; }
        bool IsVisible { get; set; }
        bool IsActive { get; set; }
        bool CanOpen { get; }
        bool CanNew { get; }
        bool CanSave { get; }
        bool CanPrint { get; }
        bool CanReloadPanels { get; }

        event EventHandler<PluginEventArgs> PluginStateChanged;
        event EventHandler<PluginEventArgs> PluginStateSpyChanged;
        event EventHandler<ProgressBarEventArgs> ProgressBarStateChange;
        event EventHandler<EnablePluginEventArgs> PluginEnableChanged;

        /// <summary>True when the plug-in lets the host close.</summary>
        bool AskForCanClose();
        object GetPluginView();
        void OnPluginStateChanged(PluginEventArgs e);
        void OnPluginEnableChanged(EnablePluginEventArgs enable);
        /// <summary>Called by the host when a device (and its coupler) is connected or disconnected.</summary>
        void ConnectionChangedCallback(object sender, CouplerEventArgs args);
        /// <summary>Called by the host when another plug-in changes state.</summary>
        void OtherPluginCallback(object sender, PluginEventArgs args);
        /// <summary>Called by the host when the spy starts or ends a capture (Path: the trace file).</summary>
        void StateSpyChanged(PluginEventArgs e);
        /// <summary>A remote client's command (StatusLabel: command, ObjectParameter: its parameters); returns the answer.</summary>
        object MPManagerServerModeCallback(object sender, PluginEventArgs args);
        List<KeyValuePair<string, string>> ExportProject(XmlReader reader, string newProjectPath);
        bool LoadProject(XmlReader reader, IProjectSettings settings);
        bool SaveProject(XmlWriter projectFilenamewriter, string projectFilename);
        bool SaveAsPluginFile(string filename);
        bool LoadExternPluginFile(string filename);
        bool LoadPluginFile(string filename);
        bool LoadSimulatorFile(string filename, bool napaMode);
        void OnExit();
        void CreateFile();
        void Print();
        void ReloadPanels();
        void ReinitDockPanels();
        void ActivatePlugin();
        bool CloseProject();
    }

    /// <summary>
    /// A plug-in with a WPF user interface. ActivatePlugin and ConnectionChangedCallback are declared again so that
    /// the host, holding an IWpfPlugin, reaches the plug-in's own versions.
    /// </summary>
    public interface IWpfPlugin : IBasePlugin
    {
        FrameworkElement UserInterface { get; }
        void SaveLayout();
        void LoadLayout();
        void ResetLayout();
        new void ActivatePlugin();
        new void ConnectionChangedCallback(object sender, CouplerEventArgs args);
    }

    /// <summary>
    /// What the host's open and save dialogs need to know of a plug-in's files.
    /// </summary>
    public interface IFileSettings
    {
        string FileTypeName { get; }
        bool CurrentFileSaved { get; }
        string Filename { get; }
        string InitialDirectory { get; }
        HistoricalList<string> RecentFiles { get; }
        /// <summary>Extension -> description, for opening.</summary>
        Dictionary<string, string> FileExtensionLoad { get; }
        /// <summary>Extension -> description, for saving.</summary>
        Dictionary<string, string> FileExtensionSave { get; }
        bool IsFilenameDefined { get; }
    }

    /// <summary>
    /// The settings of the project the host is loading.
    /// </summary>
    public interface IProjectSettings
    {
    }

    /// <summary>
    /// Base of the state a plug-in shows the host.
    /// </summary>
    public abstract class PluginState
    {
    }
}
