/*
 * Exposes the simulator as a WPF plugin and answers remote text commands that open traces or
 * scenarios, apply timing values, save scenarios or scripts, run a simulation and return its
 * results. Setup happens in InitPlugin, which registers the view models, builds the main view
 * lazily and adds the ".mpscenario" extension. Setup is retried from the constructor,
 * ActivatePlugin, ConnectionChangedCallback and the server-mode callback until it completes. Each
 * command parses a Dictionary<string, string> of parameters, calls SimulatorController and returns
 * "<COMMAND> DONE" or "<COMMAND> FAIL <code> <message>". Execute blocks on _waitSimulationFinish
 * until the controller's ActionFinished event sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MPModel.EventsArgs;
using MPModel.EventsArgs.Plugins;
using MPModel.Interfaces.Plugins;
using MPModel.Messages;
using MPModel.Tools;
using MPModel.Tools.Wpf;
using MPSDK;
using MPSimulator.Business;
using MPSimulator.ViewModels;
using MPSimulator.Views;
using File = Alphaleonis.Win32.Filesystem.File;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using Path = System.IO.Path;

namespace MPSimulator
{
    /// <summary>
    /// MEF exports the class under the IWpfPlugin contract, so the host finds it by that interface
    /// rather than by its concrete type.
    /// </summary>
    [Export(typeof(IWpfPlugin))]
    public class SimulatorPlugin : CSimulatorPluginBase, IWpfPlugin
    {
        #region Public Fields

        public override string Name
        {
            get
            {
                return "Spy & Play";
            }
        }

        /// <summary>
        /// Setting _designHasBeenInit before reading the Lazy value tells SaveLayout that the view
        /// now exists and may be touched.
        /// </summary>
        public FrameworkElement UserInterface
        {
            get
            {
                _designHasBeenInit = true;
                return _mainView.Value;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Any exception from InitPlugin is traced twice, first itself and then as a generic
        /// "Application Error", and is not rethrown. Construction still succeeds, and
        /// _pluginHasBeenInit stays false so later entry points retry the setup.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public SimulatorPlugin()
        {
            try
            {
                InitPlugin();
            }
            catch (Exception e)
            {
                CFileTools.TraceError(e);
                CFileTools.TraceError(new Exception("Application Error"));
            }
        }
        #endregion

        #region Public Methods and Operators


        /// <summary>
        /// The getter always reports true. With no coupler it also raises a disable event as a side
        /// effect. The setter ignores the value it is given.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                if (Coupler == null)
                {
                    OnPluginEnableChanged(new EnablePluginEventArgs(false));
                }
                return true;
            }
            set
            {

            }
        }

        /// <summary>
        /// Same contract as UserInterface: the first call creates the view, and the flag lets
        /// SaveLayout use it afterwards.
        /// </summary>
        public override object GetPluginView()
        {
            _designHasBeenInit = true;
            return _mainView.Value;
        }

        /// <summary>
        /// When no WPF Application exists yet, it returns before setting _pluginHasBeenInit, so a
        /// later caller can finish the setup.
        /// </summary>
        private void InitPlugin()
        {
            if (Application.Current == null)
            {
                return;
            }

            ViewModelLocator.Instance.Init(Model, SimulatorController, WaveformReplayer);

            // The locator goes into the application's merged resources under "SimulatorLocator".
            // The same dictionary instance is passed to the view's constructor.
            var myResourceDictionary = new ResourceDictionary()
            {
                { "SimulatorLocator", ViewModelLocator.Instance },
            };


            Application.Current.Resources.MergedDictionaries.Add(myResourceDictionary);

            _viewModelLocator = ViewModelLocator.Instance;

            // The view is not built here. It is built on the first read of Value, from
            // UserInterface, GetPluginView, LoadLayout or ResetLayout, with the player view model
            // as its DataContext and OnPluginLoaded as its loaded callback.
            _mainView = new Lazy<SimulatorPlayerView>(() => new SimulatorPlayerView(myResourceDictionary, OnPluginLoaded)
            {
                DataContext = _viewModelLocator.SimulatorPlayerViewModel
            });

            // The ContainsKey guards keep a repeated setup from adding the ".mpscenario" entry a
            // second time to either the load or the save list.
            FileSettings = new CFileSimulatorSettings(Model);
            if (!FileSettings.FileExtensionLoad.ContainsKey(".mpscenario"))
            {
                FileSettings.FileExtensionLoad.Add(".mpscenario", "Replayer Scenario File");

            }
            if (!FileSettings.FileExtensionSave.ContainsKey(".mpscenario"))
            {
                FileSettings.FileExtensionSave.Add(".mpscenario", "Replayer Scenario File");

            }

            // Set only after every step above has returned, so a setup that failed partway is
            // attempted again later.
            _pluginHasBeenInit = true;
        }


        /// <summary>
        /// Finishes a deferred setup as soon as a coupler is supplied, and only then lets the base
        /// class handle the connection change.
        /// </summary>
        public void ConnectionChangedCallback(object sender, CouplerEventArgs args)
        {
            if (args.Coupler != null && !_pluginHasBeenInit)
            {
                InitPlugin();
            }

            base.ConnectionChangedCallback(sender, args);
        }

        private void OnPluginLoaded(object sender, RoutedEventArgs e)
        {
            LoadLayout();
        }

        public override bool AskForCanClose()
        {
            return true;
        }

        #endregion

        #region Members

        /// <summary>
        /// Null until InitPlugin runs. Reading Value creates the view on first use.
        /// </summary>
        private Lazy<SimulatorPlayerView> _mainView;

        /// <summary>
        /// Makes sure the stored layout is restored into the view only once.
        /// </summary>
        private bool _loadLayoutOk;

        private ViewModelLocator _viewModelLocator;

        /// <summary>
        /// True once the view has been handed out. SaveLayout relies on it so that it never forces
        /// the view into existence just to save a layout.
        /// </summary>
        private bool _designHasBeenInit;

        /// <summary>
        /// Guards InitPlugin against running again after a setup that completed.
        /// </summary>
        private bool _pluginHasBeenInit;

        #endregion

        /// <summary>
        /// Ensures setup has run before the base activation logic executes.
        /// </summary>
        public void ActivatePlugin()
        {
            if (!_pluginHasBeenInit)
            {
                InitPlugin();
            }
            base.ActivatePlugin();
        }

        #region Server mode Commands

        /// <summary>
        /// Commands are matched by prefix on StatusLabel, and the first match wins. For each pair,
        /// the second StartsWith picks the "N" variant, which is passed on as napaMode. Any label
        /// that matches no prefix gets the reply "NO_RESPONSE".
        /// </summary>
        public override object MPManagerServerModeCallback(object sender, PluginEventArgs args)
        {
            if (!_pluginHasBeenInit)
            {
                InitPlugin();
            }

            if (args.StatusLabel.StartsWith("COMMAND_EXECUTE_SPY_AND_PLAY") || args.StatusLabel.StartsWith("COMMAND_N_EXECUTE_SPY_AND_PLAY"))
            {
                return Execute(args.ObjectParameter, args.StatusLabel.StartsWith("COMMAND_N_EXECUTE_SPY_AND_PLAY"));
            }
            if (args.StatusLabel.StartsWith("COMMAND_SPY_AND_PLAY_GET_RESULT"))
            {
                return GetResult();
            }
            if (args.StatusLabel.StartsWith("COMMAND_SPY_AND_PLAY_TIMING"))
            {
                return Timing(args.ObjectParameter);
            }
            if (args.StatusLabel.StartsWith("COMMAND_SPY_AND_PLAY_SAVE_SCENARIO"))
            {
                return SaveScenario(args.ObjectParameter);
            }
            if (args.StatusLabel.StartsWith("COMMAND_SPY_AND_PLAY_SAVE_SCRIPT") || args.StatusLabel.StartsWith("COMMAND_SPY_AND_PLAY_N_SAVE_SCRIPT"))
            {
                return SaveAsScript(args.ObjectParameter, args.StatusLabel.StartsWith("COMMAND_SPY_AND_PLAY_N_SAVE_SCRIPT"));
            }
            if (args.StatusLabel.StartsWith("COMMAND_SPY_AND_PLAY_OPEN") || args.StatusLabel.StartsWith("COMMAND_SPY_AND_PLAY_N_OPEN"))
            {
                return Open(args.ObjectParameter, args.StatusLabel.StartsWith("COMMAND_SPY_AND_PLAY_N_OPEN"));
            }

            return "NO_RESPONSE";
        }

        /// <summary>
        /// param must be a Dictionary&lt;string, string&gt;. A single entry of any key is enough to
        /// pass the count check. A timing key that is absent stays null, and the value handed on is
        /// null. A key that is present but not parseable becomes 0, because TryParse writes 0 to
        /// its out argument on failure; for example, "SAP_PARAM_FWT" = "abc" forces fwt to 0.
        /// </summary>
        private string Timing(object param)
        {
            string msgError = string.Format("Error invalid parameters for this command - Expected : {0}", "SPY_AND_PLAY TIMNING /f:\"[value of FDT PCD]\" /d:\"[value of FDT PICC]\" /w:\"[value of FWT]\" /l:\"[value of SOF low]\" /h:\"[value of SOF high]\" /e:\"[value of EOF]\" /g:\"[value of EGT]\" /t:\"[value of guard time after power on]\"/0:\"[value of TR0]\" /1:\"[value of TR1]\"");
            string result = string.Empty;

            var parameters = (Dictionary<string, string>)param;
            if (parameters.Count >= 1)
            {
                long? fdt = null;
                if (parameters.ContainsKey("SAP_PARAM_FDT"))
                {
                    long tmp;
                    long.TryParse(parameters["SAP_PARAM_FDT"], out tmp);
                    fdt = tmp;
                }
                long? fdtPICC = null;
                if (parameters.ContainsKey("SAP_PARAM_FDT_PICC"))
                {
                    long tmp;
                    long.TryParse(parameters["SAP_PARAM_FDT_PICC"], out tmp);
                    fdtPICC = tmp;
                }
                int? guardTime = null;
                if (parameters.ContainsKey("SAP_PARAM_GUARD_TIME"))
                {
                    int tmp;
                    int.TryParse(parameters["SAP_PARAM_GUARD_TIME"], out tmp);
                    guardTime = tmp;
                }
                long? fwt = null;
                if (parameters.ContainsKey("SAP_PARAM_FWT"))
                {
                    long tmp;
                    long.TryParse(parameters["SAP_PARAM_FWT"], out tmp);
                    fwt = tmp;
                }
                int? sofLow = null;
                if (parameters.ContainsKey("SAP_PARAM_SOF_LOW"))
                {
                    int tmp;
                    int.TryParse(parameters["SAP_PARAM_SOF_LOW"], out tmp);
                    sofLow = tmp;
                }
                int? sofHigh = null;
                if (parameters.ContainsKey("SAP_PARAM_SOF_HIGH"))
                {
                    int tmp;
                    int.TryParse(parameters["SAP_PARAM_SOF_HIGH"], out tmp);
                    sofHigh = tmp;
                }
                int? eof = null;
                if (parameters.ContainsKey("SAP_PARAM_EOF"))
                {
                    int tmp;
                    int.TryParse(parameters["SAP_PARAM_EOF"], out tmp);
                    eof = tmp;
                }
                int? egt = null;
                if (parameters.ContainsKey("SAP_PARAM_EGT"))
                {
                    int tmp;
                    int.TryParse(parameters["SAP_PARAM_EGT"], out tmp);
                    egt = tmp;
                }
                int? tr0 = null;
                if (parameters.ContainsKey("SAP_PARAM_TR0"))
                {
                    int tmp;
                    int.TryParse(parameters["SAP_PARAM_TR0"], out tmp);
                    tr0 = tmp;
                }
                int? tr1 = null;
                if (parameters.ContainsKey("SAP_PARAM_TR1"))
                {
                    int tmp;
                    int.TryParse(parameters["SAP_PARAM_TR1"], out tmp);
                    tr1 = tmp;
                }
                // All ten values go to the controller in one call, nulls included, and the reply
                // is "TIMING DONE" without any check of what the controller did.
                SimulatorController.ForceTimingRemote(fdt, fdtPICC, guardTime, fwt, sofLow, sofHigh, eof, egt, tr0, tr1);

                return "TIMING" + ' ' + "DONE";
            }
            result = "TIMING" + ' ' + "FAIL" + ' ' + "SAP1100" + ' ' + msgError;
            return result;
        }

        /// <summary>
        /// Unlike Open, SaveAsScript and Execute, this command does not require a connected device.
        /// </summary>
        private string SaveScenario(object param)
        {
            string msgError = string.Format("Error invalid parameters for this command - Expected : {0}", "SPY_AND_PLAY SAVE_SCENARIO /p:\"[path of the new scenario file]\"");
            string result = string.Empty;

            var parameters = (Dictionary<string, string>)param;
            if (parameters.Count >= 1)
            {
                // Only the count has been checked at this point, so "SAP_PARAM_FILENAME" must be
                // present. The extension test is case-sensitive: "b.MPSCENARIO" is renamed to
                // "b.mpscenario".
                var fileToSave = parameters["SAP_PARAM_FILENAME"];
                if (Path.GetExtension(fileToSave) != ".mpscenario")
                {
                    // Only the extension is replaced, so "C:\a\b.txt" becomes "C:\a\b.mpscenario".
                    fileToSave = Path.ChangeExtension(fileToSave, ".mpscenario");
                }
                
                string configFile = parameters.ContainsKey("SAP_PARAM_CONFIG_FILENAME") ? parameters["SAP_PARAM_CONFIG_FILENAME"] : string.Empty;
               
                FileInfo fileInfo = new FileInfo(fileToSave);

                bool ok = true;
                // An empty or missing config key leaves ok true and skips loading. A config path
                // that does not exist fails with SAP2200, just as a failed load does.
                if (!string.IsNullOrEmpty(configFile))
                {
                    if (File.Exists(configFile))
                    {
                        ok = SimulatorController.LoadConfigurationRemote(configFile);
                    }
                    else
                    {
                        ok = false;
                    }
                }

                if (!ok)
                {
                    return "SAVE_SCENARIO" + ' ' +
                           "FAIL" + ' ' +
                           "SAP2200" + ' ' +
                           string.Format("Error while loading the {0} file ", "configuration");
                }

                try
                {
                    // The trace file name shown in the scenario view is copied onto the current
                    // scenario before saving.
                    _viewModelLocator.SimulatorPlayerViewModel.CurrentScenario.TracePath = _viewModelLocator.SimulatorPlayerViewModel.ScenarioViewModel.FilePath;
                    SimulatorController.SaveScenario(fileInfo);
                    // Only FileInfo.Name, meaning the file name without its directory, is shown as
                    // the scenario path after the save.
                    _viewModelLocator.SimulatorPlayerViewModel.ScenarioViewModel.ScenarioFilePath = fileInfo.Name;
                    return "SAVE_SCENARIO" + ' ' + "DONE";
                }
                catch (Exception)
                {
                    result = "SAVE_SCENARIO" + ' ' + "FAIL" + ' ' + "SAP1300" + ' ' + "Error while saving the file";
                }
            }
            else
            {
                result = "SAVE_SCENARIO" + ' ' + "FAIL" + ' ' + "SAP1100" + ' ' + msgError;
            }
            return result;
        }


        /// <summary>
        /// The reply prefix is "N_OPEN" or "OPEN". Checks run in order: connected device (SAP1200),
        /// file exists (SAP2000), load (SAP2100).
        /// </summary>
        private string Open(object param, bool napaMode = false)
        {
            string command = napaMode ? "N_OPEN" : "OPEN";
            string msgError = string.Format("Error invalid parameters for this command - Expected : {0}", "SPY_AND_PLAY OPEN /p:\"[path of the trace file]\"");
            string result = string.Empty;


            var parameters = (Dictionary<string, string>) param;
            if (parameters.Count >= 1)
            {
                var filename = parameters["SAP_PARAM_FILENAME"];
                // Only the presence of this key counts. Its value is never read.
                var noLoadInterpreter = parameters.ContainsKey("SPY_AND_PLAY_PARAM_NO_LOAD_IONTERPRETER");

                if (Coupler == null || !Coupler.IsConnected)
                {
                    return command + ' ' + "FAIL" + ' ' + "SAP1200" + ' ' + "Error no device connected";
                }

                if (!File.Exists(filename))
                {
                    return command + ' ' + "FAIL" + ' ' + "SAP2000" + ' ' +
                           "File not found";
                }
                if (noLoadInterpreter)
                {
                    // The flag holds for this load only; it is cleared whether the load succeeds
                    // or fails.
                    SimulatorController.NoLoadInterpreter = true;
                }
                bool ok = false;
                // ok is assigned inside the delegate and read right after InvokeAction, so the
                // reply depends on the delegate having run by the time InvokeAction returns.
                CrossThreadUtility.InvokeAction((() =>
                {
                    ok = LoadSimulatorFile(filename, napaMode);
                }));
                if (ok)
                {
                    // This comparison ignores case, so "x.MPSCENARIO" counts as a scenario here
                    // and leaves FilePath untouched. Any other file becomes the displayed trace
                    // name, without its directory.
                    if (!string.Equals(Path.GetExtension(filename), ".mpscenario", StringComparison.OrdinalIgnoreCase))
                    {
                        _viewModelLocator.SimulatorPlayerViewModel.ScenarioViewModel.FilePath = Path.GetFileName(filename);
                    }

                    SimulatorController.NoLoadInterpreter = false;
                    return command + ' ' + "DONE";
                }

                SimulatorController.NoLoadInterpreter = false;
                result = command + ' ' + "FAIL" + ' ' + "SAP2100" + ' ' +
                         "Error while loading the file ";
            }
            else
            {
                result = command + ' ' + "FAIL" + ' ' + "SAP1100" + ' ' + msgError;

            }


            return result;

        }

        /// <summary>
        /// As with scenarios, a wrong extension is replaced by ".mpscript" in the same directory.
        /// </summary>
        private string SaveAsScript(object param, bool napaMode = false)
        {
            // Unlike SaveScenario, the connection check here comes after the parameters are read
            // and before any configuration is loaded.
            string command = napaMode ? "N_SAVE_AS_SCRIPT" : "SAVE_AS_SCRIPT";
            string msgError = string.Format("Error invalid parameters for this command - Expected : {0}", "SPY_AND_PLAY SAVE_AS_SCRIPT /p:\"[path of the new script file]\"");
            string result = string.Empty;

            var parameters = (Dictionary<string, string>)param;
            if (parameters.Count >= 1)
            {
                var filename = parameters["SAP_PARAM_FILENAME"];
                if (Path.GetExtension(filename) != ".mpscript")
                {
                    filename = Path.ChangeExtension(filename, ".mpscript");
                }

                string configFilename = parameters.ContainsKey("SAP_PARAM_CONFIG_FILENAME") ? parameters["SAP_PARAM_CONFIG_FILENAME"] : string.Empty;
                FileInfo fileInfo = new FileInfo(filename);

                if (Coupler == null || !Coupler.IsConnected)
                {
                    return command + ' ' + "FAIL" + ' ' + "SAP1200" + ' ' + "Error no device connected";
                }

                bool ok = true;
                if (!string.IsNullOrEmpty(configFilename))
                {
                    // File.Exists comes first, so a missing config path fails with SAP2200 without
                    // calling LoadConfigurationRemote.
                    ok = File.Exists(configFilename) && SimulatorController.LoadConfigurationRemote(configFilename);
                }

                if (!ok)
                {
                    return command + ' ' + "FAIL" + ' ' + "SAP2200" + ' ' +
                           (string.Format("Error while loading the {0} file ", "configuration"));
                }

                try
                {
                    SimulatorController.SaveScenarioAsScript(fileInfo);
                    return command + ' ' + "DONE";
                }
                catch (Exception)
                {
                    result = command + ' ' + "FAIL" + ' ' + "SAP1300" + ' ' + "Error while saving the file";
                }

            }
            else
            {
                result = command + ' ' + "FAIL" + ' ' + "SAP1100" + ' ' + msgError;

            }


            return result;

        }

        /// <summary>
        /// Each non-empty entry of ResultRemote is sent to the client as its own message, and empty
        /// or null entries are skipped. The list is cleared after the try/catch in both outcomes,
        /// so results are delivered at most once; after a failure partway through, the remaining
        /// entries are lost.
        /// </summary>
        private string GetResult()
        {
            string result = string.Empty;

            try
            {
                foreach (var item in SimulatorController.ResultRemote)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        Messenger.Default.Send(new SendToClientMessage(item));
                    }
                }

                result += "GET_RESULT" + ' ' + "DONE";
            }

            catch (Exception)
            {
                result = "GET_RESULT" + ' ' + "FAIL" + ' ' + "SAP3000" + ' ' + "Error while loading the result";
            }

            SimulatorController.ResultRemote.Clear();


            return result;

        }

        /// <summary>
        /// Reply codes, in check order: SAP1100 when the parameter dictionary is empty, SAP1200
        /// when no device is connected, SAP2200 when the configuration fails, SAP2000 when the file
        /// is not found, SAP2100 when the load fails. After that comes the simulation's own
        /// outcome.
        /// </summary>
        private string Execute(object param, bool napaMode = false)
        {
            string command = napaMode ? "N_EXECUTE" : "EXECUTE";
            string msgError = string.Format("Error invalid parameters for this command - Expected : {0} or {1}", "SPY_AND_PLAY EXECUTE /p:\"[path of the file]\"", "SPY_AND_PLAY EXECUTE /p:\"[path of the file]\" /o /s:\"[type of simulate]\" /u /d /e:\"[expected code]\" /t:\"[timeout]\" /f /n:\"[number of repetition]\" /a /r:\"[path of the replay trace]\" /c:\"[path of the configuration]\"");
            string result = string.Empty;

            var parameters = (Dictionary<string, string>)param;
            if (parameters.Count >= 1)
            {
                var filename = parameters["SAP_PARAM_FILENAME"];
                bool launchSpyParam = parameters.ContainsKey("SAP_PARAM_LAUUCH_SPY");
                string replayFilename = parameters.ContainsKey("SAP_PARAM_REPLAY_FILENAME") ? parameters["SAP_PARAM_REPLAY_FILENAME"] : string.Empty;
                string configFilename = parameters.ContainsKey("SAP_PARAM_CONFIG_FILENAME") ? parameters["SAP_PARAM_CONFIG_FILENAME"] : string.Empty;
                // Defaults when keys are absent: simulator "Reader", expected code 0, timeout
                // 10000, one repetition.
                string simulator = parameters.ContainsKey("SAP_PARAM_SIMULATOR") ? parameters["SAP_PARAM_SIMULATOR"] : "Reader";
                int expectedCode = 0;
                if (parameters.ContainsKey("SAP_PARAM_EXPECTED_ERROR"))
                {
                    int.TryParse(parameters["SAP_PARAM_EXPECTED_ERROR"], out expectedCode);
                }
                int timeout = 10000;
                if (parameters.ContainsKey("SAP_PARAM_TIMEOUT"))
                {
                    // A present but unparseable value replaces the default with 0:
                    // "SAP_PARAM_TIMEOUT" = "abc" gives timeout 0, not 10000. The same applies to
                    // the expected code and the repetition count.
                    int.TryParse(parameters["SAP_PARAM_TIMEOUT"], out timeout);
                }
                int repetitionNumber = 1;
                if (parameters.ContainsKey("SAP_PARAM_REPETITION_NUMBER"))
                {
                    int.TryParse(parameters["SAP_PARAM_REPETITION_NUMBER"], out repetitionNumber);
                }
                // These six switches depend only on whether their key exists, not on its value.
                bool stopOnError = parameters.ContainsKey("SAP_PARAM_EROOR_OCCUR");
                bool uidParam = parameters.ContainsKey("SAP_PARAM_UID");
                bool determist = parameters.ContainsKey("SAP_PARAM_DETERMIST");
                bool polling = parameters.ContainsKey("SAP_PARAM_POLLING");
                bool addingFdt = parameters.ContainsKey("SAP_PARAM_ADDING_FDT");
                bool emvDecoding = parameters.ContainsKey("SAP_PARAM_EMV_DECODING");

                if (Coupler == null || !Coupler.IsConnected)
                {
                    return command + ' ' + "FAIL" + ' ' +
                           "SAP1200" + ' ' +
                           "Error no device connected";
                }

                // The controller parameters are reset before each run, so values left over from an
                // earlier command do not carry into this one.
                SimulatorController.ReinitParameter();
                bool ok = true;
                // Either the command-line switches or a configuration file is applied, never both.
                // When a config file is given, simulator, expected code, timeout, repetitions and
                // every flag above are ignored. Only "card", in any case, selects card mode; any
                // other value, including a misspelling, selects reader mode.
                if (string.IsNullOrEmpty(configFilename))
                {
                    SimulatorController.ApplyRemoteParameter(simulator.ToLower() == "card", expectedCode, timeout, repetitionNumber, uidParam, determist, polling, addingFdt, launchSpyParam, emvDecoding);
                }
                else if (File.Exists(configFilename))
                {
                    ok = SimulatorController.LoadConfigurationRemote(configFilename);
                }
                else
                {
                    ok = false;
                }

                if (!ok)
                {
                    return command + ' ' + "FAIL" + ' ' + "SAP2200" + ' ' +
                           (string.Format("Error while loading the {0} file ", "configuration"));
                }

                if (!File.Exists(filename))
                {
                    return command + ' ' + "FAIL" + ' ' + "SAP2000" + ' ' +
                           "File not found";
                }

                if (!string.IsNullOrEmpty(replayFilename))
                {
                    //Add mplog extension if necessary
                    if (!replayFilename.EndsWith(".mplog"))
                    {
                        // The suffix test is case-sensitive: "run" becomes "run.mplog", and
                        // "run.MPLOG" becomes "run.MPLOG.mplog".
                        replayFilename += ".mplog";
                    }
                    SimulatorController.SetSpyPath(replayFilename);
                }

                bool fileLoaded = false;
                // As in Open, fileLoaded is set inside the delegate and read once InvokeAction
                // returns.
                CrossThreadUtility.InvokeAction(() =>
                {
                    fileLoaded = LoadSimulatorFile(filename, napaMode);
                });

                if (fileLoaded)
                {
                    try
                    {
                        //Set path
                        if (!string.Equals(Path.GetExtension(filename), ".mpscenario", StringComparison.OrdinalIgnoreCase))
                        {
                            _viewModelLocator.SimulatorPlayerViewModel.ScenarioViewModel.FilePath = Path.GetFileName(filename);
                        }
                        // The handler is attached and the event reset before StartSimulation, so a
                        // run that finishes immediately still signals the wait rather than having
                        // its completion lost.
                        SimulatorController.ActionFinished += SimulatorControllerOnActionFinished;
                        _waitSimulationFinish.Reset();
                        SimulatorController.StartSimulation(stopOnError);
                        // Waits at most 100000 ms (10 * 10000) whatever the timeout parameter
                        // says; a run that has not finished by then fails.
                        bool finished = _waitSimulationFinish.WaitOne(10 * 10000);
                        // Detached on every path, here and in the catch, so repeated Execute calls
                        // do not stack handlers that set the event more than once.
                        SimulatorController.ActionFinished -= SimulatorControllerOnActionFinished;
                        if (!finished)
                        {
                            return command + ' ' + "FAIL" + ' ' + "Error the simulation did not finish";
                        }

                        // Uses the last recorded action result.
                        var actionResultOk = _actionResult.LastOrDefault();

                        // A failed run is reported with its error message as the reply, without a
                        // SAP code.
                        if (actionResultOk.Result)
                        {
                            return command + ' ' + "DONE";
                        }
                        else
                        {
                            return command + ' ' + "FAIL" + ' ' +
                                   actionResultOk.Error.Message;
                        }
                    }
                    catch (Exception ex)
                    {
                        SimulatorController.ActionFinished -= SimulatorControllerOnActionFinished;
                        return command + ' ' + "FAIL" + ' ' +
                               ex.Message;
                    }

                }

                result = command + ' ' + "FAIL" + ' ' + "SAP2100" + ' ' +
                         "Error while loading the file ";

            }
            else
            {
                result = command + ' ' + "FAIL" + ' ' + "SAP1100" + ' ' + msgError;

            }

            return result;
        }


        /// <summary>
        /// Only wakes the thread blocked in Execute. The event arguments are not read.
        /// </summary>
        private void SimulatorControllerOnActionFinished(object sender, SimulationResultEventArgs simulationResultEventArgs)
        {
            _waitSimulationFinish.Set();
        }

        #endregion

        /// <summary>
        /// The plugin is enabled only when a coupler exists and reports the simulator plugin as
        /// enabled. Both controllers receive the new coupler, including null.
        /// </summary>
        protected override void ChangeCoupler(ICoupler coupler)
        {
            bool enable = coupler != null && coupler.IsPluginSimulatorEnable;

            OnPluginEnableChanged(new EnablePluginEventArgs(enable));

            SimulatorController.ChangeCoupler(coupler);
            WaveformReplayer.ChangeCoupler(coupler);

        }

        /// <summary>
        /// Does nothing before setup or before the view has been requested, so saving never creates
        /// the view.
        /// </summary>
        public void SaveLayout()
        {
            if (_mainView != null && _designHasBeenInit)
            {
                _mainView.Value.SaveLayout();
            }
        }

        /// <summary>
        /// Reading _mainView.Value here creates the view if it does not exist yet. It returns until
        /// the view reports IsLoaded, which is why OnPluginLoaded calls it again once the view
        /// loads.
        /// </summary>
        public void LoadLayout()
        {
            
            if (!_mainView.Value.IsLoaded)
            {
                return;
            }

            // After one successful restore, later Loaded events do not overwrite the layout the
            // user has arranged since.
            if (_loadLayoutOk)
            {
                return;
            }

            _mainView.Value.LoadLayout(null);

            _loadLayoutOk = true;
        }

        /// <summary>
        /// Unlike SaveLayout, this creates the view if it has not been created yet.
        /// </summary>
        public void ResetLayout()
        {
            _mainView.Value.ResetLayout();
        }

        /// <summary>
        /// Cleanup is delegated to the shared ViewModelLocator instance that InitPlugin set up.
        /// </summary>
        public override void OnExit()
        {
            ViewModelLocator.Instance.CleanUp();
        }
    }
}
