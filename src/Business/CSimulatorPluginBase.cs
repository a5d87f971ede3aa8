/*
 * Runs a simulator plugin around one shared SimulatorPlayerModel, which the constructor hands to
 * both the file settings and the controller. The constructor also subscribes to the controller's
 * conversion and action events. LoadSimulatorFile either loads a scenario directly or starts a
 * trace conversion. For a conversion it blocks the caller on an AutoResetEvent until the
 * ConversionTerminated handler stores the outcome and signals, or 10 seconds pass. Connection
 * changes push the current coupler into the derived class through ChangeCoupler and into the
 * static Coupler property, which every instance shares.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Alphaleonis.Win32.Filesystem;
using MPModel.EventsArgs;
using MPModel.EventsArgs.Plugins;
using MPModel.Interfaces.Plugins;
using MPModel.Resources;
using MPReplay.Business;
using MPSDK;
using MPSimulator.Models;
using System.Threading;


namespace MPSimulator.Business
{
    public abstract class CSimulatorPluginBase : IBasePlugin
    {
        /// <summary>
        /// The same instance goes to CFileSimulatorSettings and to SimulatorPlayerController, so
        /// settings and controller both work on one model.
        /// </summary>
        protected readonly SimulatorPlayerModel Model;
        protected SimulatorPlayerController SimulatorController;
        protected WaveformReplayerController WaveformReplayer;
        protected bool IsPluginSimulatorEnable;
        private bool _isActive = true;
        private bool _isVisible;
        /// <summary>
        /// True when the last conversion ended with a null LastError; it only means something once
        /// _waitConversionFinish has been signalled.
        /// </summary>
        private bool _conversionResult;
        /// <summary>
        /// Auto-reset, so one successful WaitOne uses up the signal; LoadSimulatorFile resets it
        /// and the ConversionTerminated handler sets it.
        /// </summary>
        private AutoResetEvent _waitConversionFinish = new AutoResetEvent(false);
        /// <summary>
        /// Set by the ActionFinished handler after _actionResult is stored; it is protected so
        /// derived classes can wait on it.
        /// </summary>
        protected AutoResetEvent _waitSimulationFinish = new AutoResetEvent(false);
        /// <summary>
        /// Holds the results of the most recent finished action and is overwritten by each
        /// ActionFinished event.
        /// </summary>
        protected ExecutionResult[] _actionResult;

        public abstract bool AskForCanClose();
        protected abstract void ChangeCoupler(ICoupler coupler);
        /// <summary>
        /// The coupler that will be used for the decode
        /// </summary>
        public static ICoupler Coupler { get; set; }

        /// <summary>
        /// Gets the name of the plugin
        /// </summary>
        public virtual string Name
        {
            get { return "Simulator"; }
        }

        /// <summary>
        /// True if the project setting was saved for the plugin
        /// used for the save of all the project
        /// </summary>
        public bool ProjectSettingsSaved { get; protected set; }
        /// <summary>
        /// Gets the view of the plugin
        /// </summary>
        /// <returns>The view of the plugin</returns>
        public virtual object GetPluginView()
        {
            return null;
        }

        /// <summary>
        /// returns the plugin state if used 
        /// </summary>
        public PluginState PluginState { get; private set; }

        /// <summary>
        /// Returns file settings if used
        /// </summary>
        public IFileSettings FileSettings { get; protected set; }

        /// <summary>
        /// Gets or sets if the plugin is visible
        /// </summary>
        public virtual bool IsVisible { 
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public event EventHandler<PluginEventArgs> PluginStateChanged;

        public bool CanOpen
        {
            get { return true; }
        }

        public bool CanNew
        {
            get { return true; }
        }

        public bool CanSave
        {
            get { return true; }
        }

        public bool CanPrint
        {
            get { return false; }
        }

        public bool CanReloadPanels
        {
            get { return false; }
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            
            set
            {
                _isActive = value;
            }
        }

        /// <summary>
        /// Model must be built first because the file settings and the controller take it. The two
        /// subscriptions tie the controller's events to this instance's wait handles.
        /// </summary>
        protected CSimulatorPluginBase()
        {
            Model = new SimulatorPlayerModel();
            FileSettings = new CFileSimulatorSettings(Model);
            SimulatorController = new SimulatorPlayerController(Model);
            PluginState = new SimulatorState();
            WaveformReplayer = new WaveformReplayerController();
            SimulatorController.ConversionTerminated += SimulatorController_ConversionTerminated;
            SimulatorController.ActionFinished += SimulatorController_ActionFinish;
        }

        /// <summary>
        /// Copying the delegate to a local means a handler removed between the null check and the
        /// call cannot cause a null reference.
        /// </summary>
        public virtual void OnPluginStateChanged(PluginEventArgs e)
        {
            var handle = PluginStateChanged;
            if (handle != null)
            {
                handle(this, e);
            }
        }

        /// <summary>
        /// Three cases. With no connected device info, or an unauthenticated device, the derived
        /// class gets a null coupler and PluginEnableChanged is raised with false; this branch
        /// leaves the static Coupler unchanged. With args present, both get args.Coupler. Otherwise
        /// both are set to null.
        /// </summary>
        public void ConnectionChangedCallback(object sender, CouplerEventArgs args)
        {
            if (CPersistentContext.MpConnectedDeviceInfo == null || !CPersistentContext.MpConnectedDeviceInfo.IsAuthenticate)
            {
                ChangeCoupler(null);
                OnPluginEnableChanged(new EnablePluginEventArgs(false));
            }
            else if (args != null)
            {
                ChangeCoupler(args.Coupler);
                CSimulatorPluginBase.Coupler = args.Coupler;
            }
            else
            {
                ChangeCoupler(null);
                CSimulatorPluginBase.Coupler = null;
            }
        }

        public void OtherPluginCallback(object sender, PluginEventArgs args)
        {
            if (args == null || args.StatusLabel == null) return;
            switch (args.StatusLabel)
            {
                case "Shmoo started":
                    break;
                case "Shmoo stoped":
                    break;
            }
        }

        /// <summary>
        /// Capture counts as on when e.IsPending is false. The trace name is only set when the
        /// controller already has a coupler, the path is not null and the file exists. For example,
        /// IsPending false with a missing file changes nothing.
        /// </summary>
        public void StateSpyChanged(PluginEventArgs e)
        {
            bool dataCaptureOn = !e.IsPending;
            if (SimulatorController.Coupler == null) return;
            if (dataCaptureOn && e.Path != null && File.Exists(e.Path))
            {
                SimulatorController.SetTraceFileName(e.Path);
            }
        }

        public virtual object MPManagerServerModeCallback(object sender, PluginEventArgs args)
        {
            return null;
        }

        public List<KeyValuePair<string, string>> ExportProject(XmlReader reader, string newProjectPath)
        {
            return null;
        }

        public bool LoadProject(XmlReader reader, IProjectSettings settings)
        {
            return true;
        }

        public bool SaveProject(XmlWriter projectFilenamewriter, string projectFilename)
        {
            return true;
        }

        /// <summary>
        /// Returns true whenever SaveModel returns without throwing.
        /// </summary>
        public bool SaveAsPluginFile(string filename)
        {
            //save xml file
            SimulatorController.SaveModel(filename);
            return true;
        }

        /// <summary>
        /// Both entry points end in LoadSimulatorFile with napaMode false.
        /// </summary>
        public bool LoadExternPluginFile(string filename)
        {
            return LoadPluginFile(filename);
        }

        public bool LoadPluginFile(string filename)
        {
            return LoadSimulatorFile(filename, false);
        }

       

        /// <summary>
        /// Files ending in ".mpscenario" are loaded directly; any other file is treated as a trace
        /// and converted. The extension test ignores the letter case.
        /// </summary>
        public bool LoadSimulatorFile(string filename, bool napaMode)
        {
            if (string.Equals(Path.GetExtension(filename), ".mpscenario", StringComparison.OrdinalIgnoreCase))
            {
                var fileInfo = new FileInfo(filename);
                //Remote scenario
                try
                {
                    // Any exception from loading the scenario turns into a false result; otherwise
                    // control reaches the final return true.
                    SimulatorController.LoadRemoteScenario(fileInfo);
                }
                catch(Exception)
                {
                    return false;
                }
                
            }
            else
            {
                // Clears a signal that an earlier conversion may have left after its wait had
                // already timed out, so the wait below only sees this conversion.
                _waitConversionFinish.Reset();
                var fileInfo = new FileInfo(filename);
                // If ConversionTerminated fires before WaitOne is reached, the event stays set and
                // WaitOne returns at once, so no result is lost.
                SimulatorController.ConvertTrace(fileInfo, napaMode);
                // Waits at most 10000 ms; a conversion that has not ended by then is a failure.
                if (!_waitConversionFinish.WaitOne(10000))
                {
                    return false;
                }
                // True only when the handler recorded a null LastError.
                return _conversionResult;
            }
            return true;
        }

        private void SimulatorController_ConversionTerminated(object sender, ConversionTerminatedEventArgs e)
        {
            // The result is stored before Set so the woken thread reads this conversion's value.
            _conversionResult = (e.LastError == null);
            _waitConversionFinish.Set();
        }

        /// <summary>
        /// Stores the results before signalling, in the same order as the conversion handler.
        /// </summary>
        private void SimulatorController_ActionFinish(object sender, SimulationResultEventArgs simulationResultEventArgs)
        {
            _actionResult = simulationResultEventArgs.Results;
            _waitSimulationFinish.Set();
        }

        public virtual void OnExit()
        {
        }

        public void CreateFile()
        {
        }

        public void Print()
        {
        }

        public void ReloadPanels()
        {
           
        }

        public event EventHandler<ProgressBarEventArgs> ProgressBarStateChange;

        public void ReinitDockPanels()
        {

        }

        public void ActivatePlugin()
        {
        }

        public bool CloseProject()
        {
            return true;
        }

        public event EventHandler<EnablePluginEventArgs> PluginEnableChanged;

        public void OnPluginEnableChanged(EnablePluginEventArgs enable)
        {
            var handle = PluginEnableChanged;
            if (handle != null) handle(this, enable);
        }

        public event EventHandler<PluginEventArgs> PluginStateSpyChanged;

        protected virtual void OnPluginStateSpyChanged(PluginEventArgs e)
        {
            var handle = PluginStateSpyChanged;
            if (handle != null)
            {
                handle(this, e);
            }
        }
        protected virtual void OnProgressBarStateChange(ProgressBarEventArgs e)
        {
            var handle = ProgressBarStateChange;
            if (handle != null)
            {
                handle(this, e);
            }
        }
    }
}
