/*
 * Sits between the simulator model and the hardware coupler. It turns trace files into scenarios,
 * loads and saves scenarios, configurations and the whole model as XML, applies parameters and
 * timings sent remotely, generates scripts, and runs a simulation on a background task through a
 * LowLevelReplayer. Progress and log text from the converter and the replayer pass through
 * OnProgressChanged, which feeds both the Messenger and the ProgressChanged event. Forced timings
 * are held as one-shot overrides that the next load, run or script generation consumes. A run
 * needs a coupler set through ChangeCoupler and a CurrentScenario, usually produced by
 * ConvertTrace or LoadScenario.
 */
using DecodeUtils.Events;
using GalaSoft.MvvmLight.Messaging;
using MPModel.Enums;
using MPModel.Resources;
using MPModel.Tools;
using MPModel.Tools.Wpf;
using MPReplay.Business;
using MPReplay.Business.Replayers;
using MPReplay.Enums;
using MPReplay.Replayers;
using MPSDK;
using MPSDK.SignalGeneration;
using MPSimulator.Message;
using MPSimulator.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Windows;
using Path = System.IO.Path;
using File = System.IO.File;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;

namespace MPSimulator.Business
{
    /// <summary>
    /// Represents the business object that is used to control the simulator view model.
    /// </summary>
    public class SimulatorPlayerController
    {
        /// <summary>
        /// Cleared at the start of each simulation run.
        /// </summary>
        private readonly List<ExecutionResult> _executionResults;
        /// <summary>
        /// Last progress value computed in replayer_CommandExecuted; text message handlers reuse
        /// it, so each log line carries the progress of the most recent command.
        /// </summary>
        private int _progressPercentage;
        /// <summary>
        /// One-shot reader timing override built by ForceTimingRemote. The next LoadScenario,
        /// StartSimulationAsync or GenerateScript, whichever runs first, copies it into the current
        /// scenario and resets it to null.
        /// </summary>
        private ScenarioTimingsReader _forceTimingsReader;
        /// <summary>
        /// One-shot card timing override, consumed and reset to null the same way as the reader
        /// override.
        /// </summary>
        private ScenarioTimingsCard _forceTimingsCard;
        /// <summary>
        /// Spy output path handed to the replayer. The finally block of every run resets it to
        /// null, so SetSpyPath must be called before each StartSimulation that should use it.
        /// </summary>
        private string _spyFilename;

        /// <summary>
        /// Gets the coupler which is used to control the hardware.
        /// </summary>
        public ICoupler Coupler { get; private set; }

        /// <summary>
        /// Gets the simulator player underlying model.
        /// </summary>
        public SimulatorPlayerModel Model { get; private set; }

        /// <summary>
        /// Receives every info and error text message from the replayer. Nothing in this class
        /// clears it, so messages from successive runs accumulate.
        /// </summary>
        public List<string> ResultRemote { get; set; }

        /// <summary>
        /// Creates a new instance of the proxy that is used to trigger actions from the simulator view model.
        /// </summary>
        /// <param name="model">The model that will be controlled by this instance.</param>
        public SimulatorPlayerController(SimulatorPlayerModel model)
        {
            // The model can later be replaced wholesale by LoadModel.
            Model = model;
            _executionResults = new List<ExecutionResult>();
            ResultRemote = new List<string>();
        }

        /// <summary>
        /// Saves the current trace.
        /// </summary>
        private void SaveScenarioInternal(FileInfo saveFileInfo)
        {
            // When trace timing is off, the timings from the two timing panels overwrite those in
            // the scenario before it is written. When it is on, the timings already in the
            // scenario are saved unchanged.
            if (!Model.SimulatorParameters.GetTraceTiming)
            {
                Model.CurrentScenario.TimingsReader = Model.SimulatorTimming.GetTimingsReader();
                Model.CurrentScenario.TimingsCard = Model.SimulatorTimmingCard.GetTimingsCard();
            }

            Scenario.SaveScenario(Model.CurrentScenario, saveFileInfo);
        }

        #region Replayer trace conversion event handling

        /// <summary>
        /// Runs when the asynchronous TraceConverter finishes. It builds a scenario from the
        /// decoded requests, using the current filter flags and panel timings, and makes it the
        /// current scenario.
        /// </summary>
        private void traceConverter_ConversionTerminated(object sender, ConversionTerminatedEventArgs e)
        {
            try
            {
                // The requests are copied into a new list before the scenario is built.
                var scenario = new Scenario(
                    new List<CEventBase>(e.Requests),
                    "Not Saved Scenario",
                    Model.SimulatorParameters.BeginFilter,
                    Model.SimulatorParameters.EndFilter, e.NapaMode, Model.SimulatorTimming.GetTimingsReader(), Model.SimulatorTimmingCard.GetTimingsCard());

                // Conversion completed => Set the progress to 100%.
                OnProgressChanged(
                    new ProgressChangedEventArgs<ReplayerLogMessage>(
                        100,
                        ReplayerLogMessage.GetInfoLogMessage(string.Format("{0} events read", scenario.Events.Length)),
                        null));

                // The new scenario replaces the current one before its indexes and lines are
                // updated.
                Model.CurrentScenario = scenario;

                scenario.UpdateIndexes();
                scenario.UpdateLine();
            }
            catch (Exception ex)
            {
                // In connect-server mode the exception is rethrown instead of showing a modal box.
                // The finally block still raises ConversionTerminated before the exception
                // propagates.
                if (CPersistentContext.IsConnectServerMode)
                    throw;

                MessageBoxTools.ShowModal(
                    string.Format("An error occurred while loading trace.\r\nMessage : {0}", ex.Message),
                    "Load Trace Error",
                    EModalMessageBoxButton.p_mmbb_OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                // Raised on success and on failure, so subscribers learn that conversion ended
                // even when CurrentScenario was not replaced.
                OnConversionTerminated(e);
            }
        }

        /// <summary>
        /// Forwards only the percentage; these progress reports carry no log message.
        /// </summary>
        private void traceConverter_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            OnProgressChanged(new ProgressChangedEventArgs<ReplayerLogMessage>(e.ProgressPercentage, null, null));
        }
        #endregion

        #region Events

        public event EventHandler<ProgressChangedEventArgs<ReplayerLogMessage>> ProgressChanged;

        protected virtual void OnProgressChanged(ProgressChangedEventArgs<ReplayerLogMessage> e)
        {
            // The Messenger broadcast happens first and does not depend on subscribers; the event
            // is raised afterwards only if someone is subscribed.
            Messenger.Default.Send<ProgressChangedMessage>(ProgressChangedMessage.GetEmptyMessage(e.ProgressPercentage));
            if (ProgressChanged != null)
            {
                ProgressChanged(this, e);
            }
        }

        /// <summary>
        /// Notifies the subscribers when the simulation terminates.
        /// </summary>
        public event EventHandler<SimulationResultEventArgs> ActionFinished;

        protected virtual void OnConversionTerminated(ConversionTerminatedEventArgs e)
        {
            if (ConversionTerminated != null)
            {
                ConversionTerminated(this, e);
            }
        }

        protected virtual void OnScenarioLoaded(LoadScenarioEventArgs e)
        {
            if (ScenarioLoaded != null)
            {
                ScenarioLoaded(this, e);
            }
        }

        protected virtual void OnActionFinished(SimulationResultEventArgs e)
        {
            if (ActionFinished != null)
            {
                ActionFinished(this, e);
            }
        }

        /// <summary>
        /// Raised with EventArgs.Empty; subscribers read the new value from the Coupler property.
        /// </summary>
        protected virtual void OnCouplerChanged()
        {
            if (CouplerChanged != null)
            {
                CouplerChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Controller Logic
        /// <summary>
        /// Partial timing override from a remote caller. Any null argument keeps the value already
        /// taken from the timing panels or from a default instance.
        /// </summary>
        public void ForceTimingRemote(long? fdtPcd, long? fdtPicc, int? guardTime, long? fwt, int? sofLow, int? sofHigh, int? eof, int? egt, int? tr0, int? tr1)
        {
            // Starts from the current panel timings, or from a new default object when the panel
            // returns null, so the forced set is always non-null after this call.
            _forceTimingsReader = Model.SimulatorTimming.GetTimingsReader() ?? new ScenarioTimingsReader();
            _forceTimingsCard = Model.SimulatorTimmingCard.GetTimingsCard() ?? new ScenarioTimingsCard();
            if (fdtPcd != null)
                _forceTimingsReader.FdtPcd = fdtPcd.Value;
            if (guardTime != null)
                _forceTimingsReader.GuardTime = guardTime.Value;
            if (fwt != null)
                _forceTimingsReader.Fwt = fwt.Value;
            if (sofLow != null)
                _forceTimingsReader.SofLow = sofLow.Value;
            if (sofHigh != null)
                _forceTimingsReader.SofHigh = sofHigh.Value;
            if (eof != null)
                _forceTimingsReader.Eof = eof.Value;
            if (egt != null)
                _forceTimingsReader.Egt = egt.Value;

            // fdtPicc is written into the card's FdtPcd field.
            if (fdtPicc != null)
                _forceTimingsCard.FdtPcd = fdtPicc.Value;
            // sofLow, sofHigh, eof and egt go into both the reader set and the card set. guardTime
            // and fwt affect only the reader, and tr0 and tr1 only the card.
            if (sofLow != null)
                _forceTimingsCard.SofLow = sofLow.Value;
            if (sofHigh != null)
                _forceTimingsCard.SofHigh = sofHigh.Value;
            if (eof != null)
                _forceTimingsCard.Eof = eof.Value;
            if (egt != null)
                _forceTimingsCard.Egt = egt.Value;
            if (tr0 != null)
                _forceTimingsCard.TR0 = tr0.Value;
            if (tr1 != null)
                _forceTimingsCard.TR1 = tr1.Value;
        }

        /// <summary>
        /// Resets every simulator parameter on the UI thread through CrossThreadUtility: all flags
        /// false, ExecutionTimeout 10000, ExpectedErrorCode 0 and RepeatCount 1.
        /// </summary>
        public void ReinitParameter()
        {
            CrossThreadUtility.InvokeAction(() =>
            {
                Model.SimulatorParameters.AddFdtToScript = false;
                Model.SimulatorParameters.EmvDecoding = false;
                Model.SimulatorParameters.BeginFilter = false;
                Model.SimulatorParameters.UseDeterministicMode = false;
                Model.SimulatorParameters.UseDynamicUID = false;
                Model.SimulatorParameters.ExecutionTimeout = 10000;
                Model.SimulatorParameters.ExpectedErrorCode = 0;
                Model.SimulatorParameters.RepeatExecution = false;
                Model.SimulatorParameters.RepeatCount = 1;
                Model.SimulatorParameters.EmulateCard = false;
                Model.SimulatorParameters.LaunchSpy = false;
                Model.SimulatorParameters.EndFilter = false;
            });
        }

        /// <summary>
        /// Applies remote parameters on the UI thread. EndFilter is not among the arguments, so it
        /// keeps its current value; only ReinitParameter resets it.
        /// </summary>
        public void ApplyRemoteParameter(bool emulateCard, int expectedErrorCode, int timeout, int executionNumber, bool uidDynamic, bool determinist, bool filterPolling, bool addingFdt, bool launchSpy, bool emvDecoding)
        {
            CrossThreadUtility.InvokeAction(() =>
            {
                Model.SimulatorParameters.AddFdtToScript = addingFdt;
                Model.SimulatorParameters.EmvDecoding = emvDecoding;
                Model.SimulatorParameters.BeginFilter = filterPolling;
                Model.SimulatorParameters.UseDeterministicMode = determinist;
                Model.SimulatorParameters.UseDynamicUID = uidDynamic;
                Model.SimulatorParameters.ExecutionTimeout = timeout;
                Model.SimulatorParameters.ExpectedErrorCode = expectedErrorCode;
                // RepeatExecution is set true only for counts above 1 and is never set back to
                // false here. For example, after an earlier call with 3, a call with 1 leaves
                // RepeatExecution true with RepeatCount 1, which still gives one loop.
                if (executionNumber > 1)
                {
                    Model.SimulatorParameters.RepeatExecution = true;
                }
                Model.SimulatorParameters.RepeatCount = executionNumber;
                Model.SimulatorParameters.EmulateCard = emulateCard;
                Model.SimulatorParameters.LaunchSpy = launchSpy;
            });
        }

        public void SetSpyPath(string filename)
        {
            _spyFilename = filename;
        }

        /// <summary>
        /// Runs LoadConfiguration on the UI thread and reports any exception from it as false.
        /// </summary>
        public bool LoadConfigurationRemote(string filename)
        {
            try
            {
                CrossThreadUtility.InvokeAction(() => { LoadConfiguration(filename); });
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        public void LoadConfiguration(string filename)
        {
            var serializer = new XmlSerializer(typeof(ConfigurationSimulation));
            ConfigurationSimulation config;
            using (FileStream fs = File.Open(filename.Replace('/', Path.DirectorySeparatorChar), FileMode.Open))
            {
                var textReader = new StreamReader(fs);

                config = (ConfigurationSimulation) serializer.Deserialize(textReader);
                textReader.Close();
            }
            // Applied only after the stream is closed. Parameters and both timing panels are all
            // replaced from the deserialized configuration.
            Model.SimulatorParameters.SetAllValue(config.SimulatorParameters);
            Model.SimulatorTimming.InitTiming(config.TimingsReader);
            Model.SimulatorTimmingCard.InitTiming(config.TimingsCard);
        }

        public void SaveConfiguration(string filename)
        {
            try
            {
                // Snapshots the parameters and both panel timing sets into one serializable
                // object.
                var config = new ConfigurationSimulation(Model.SimulatorParameters, Model.SimulatorTimming.GetTimingsReader(), Model.SimulatorTimmingCard.GetTimingsCard());
                var serializer = new XmlSerializer(typeof (ConfigurationSimulation));
                // FileMode.Create replaces any existing file at that path.
                using (FileStream fs = File.Open(filename.Replace('/', Path.DirectorySeparatorChar), FileMode.Create))
                {
                    var textWriter = new StreamWriter(fs);

                    serializer.Serialize(textWriter, config);
                    textWriter.Close();
                }
            }
            catch (Exception ex)
            {
                // Save errors are traced and passed on to the caller. A partially written file may
                // remain, since FileMode.Create truncates it first.
                CFileTools.TraceError(ex);
                throw;
            }
            
        }

        /// <summary>
        /// Saves the current trace.
        /// </summary>
        public void SaveScenario()
        {
            // Writes back to the file the current scenario was last saved to.
            SaveScenarioInternal(Model.CurrentScenario.LastSavedFile);
        }

        /// <summary>
        /// Saves the current trace.
        /// </summary>
        public void SaveScenario(FileInfo saveFileInfo)
        {
            SaveScenarioInternal(saveFileInfo);
        }

        /// <summary>
        /// Loads a scenario from disk.
        /// </summary>
        public void LoadScenario(FileInfo loadFileInfo)
        {
            // The loaded scenario replaces the current one. Pending forced timings then override
            // the timings stored in the file and are consumed.
            Model.CurrentScenario = Scenario.LoadScenario(loadFileInfo);
            if (_forceTimingsReader != null)
            {
                Model.CurrentScenario.TimingsReader = _forceTimingsReader;
                _forceTimingsReader = null;
            }

            if (_forceTimingsCard != null)
            {
                Model.CurrentScenario.TimingsCard = _forceTimingsCard;
                _forceTimingsCard = null;
            }
        }

        /// <summary>
        /// Loads a scenario from remote.
        /// </summary>
        public void LoadRemoteScenario(FileInfo loadFileInfo)
        {
            // Does not read the file itself; it raises ScenarioLoaded so that subscribers perform
            // the load.
            OnScenarioLoaded(new LoadScenarioEventArgs(loadFileInfo));
        }

        /// <summary>
        /// Opens and initializes the specified coupler type.
        /// </summary>
        /// <param name="coupler">The coupler.</param>
        public void ChangeCoupler(ICoupler coupler)
        {
            // The static ScriptConverter.Coupler is set as well, so converters created later use
            // the same coupler.
            ScriptConverter.Coupler = coupler;
            Coupler = coupler;
            // Card emulation is enabled when the coupler holds any one of the three simulator
            // licenses. When the coupler is null, IsCardEmulationEnabled keeps its previous value.
            if (coupler != null)
            {
                Model.IsCardEmulationEnabled = coupler.GetLicenses().Contains(MPSDK.MPCom.Enumeration.CLicense.LICENSE_SIMULATOR_TCL2) || coupler.GetLicenses().Contains(MPSDK.MPCom.Enumeration.CLicense.LICENSE_SIMULATOR) || coupler.GetLicenses().Contains(MPSDK.MPCom.Enumeration.CLicense.LICENSE_SIMULATOR_2);
            }

            // Raised even when the new coupler is null.
            OnCouplerChanged();


        }

        public void DeactivateReplay()
        {
        }

        public void ActivateReplay()
        {
        }

        /// <summary>
        /// Serializes the whole model. FileMode.Create overwrites an existing project, and
        /// FileShare.Read lets other readers open the file during the write.
        /// </summary>
        public void SaveModel(string projectFilename)
        {
            var projectFileInfo = new FileInfo(projectFilename);

            using (FileStream fs = projectFileInfo.Open(FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                var serializer = new XmlSerializer(typeof(SimulatorPlayerModel));
                serializer.Serialize(fs, Model);
            }
        }

        public void LoadModel(string filename)
        {
            var projectFileInfo = new FileInfo(filename);

            using (FileStream fs = projectFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Write))
            {
                var serializer = new XmlSerializer(typeof(SimulatorPlayerModel));
                // The deserialized object replaces the Model reference; objects still holding the
                // previous model keep the old instance.
                Model = serializer.Deserialize(fs) as SimulatorPlayerModel;
            }

        }

        /// <summary>
        /// Converts a trace file to a list of request.
        /// </summary>
        /// <param name="traceFileInfo">The trace file info.</param>
        /// <param name="napaMode">True if Napa mode is activated; otherwise false.</param>
        public void ConvertTrace(FileInfo traceFileInfo, bool napaMode)
        {
            // A new converter is created for each call. Both handlers are attached before
            // DecodeAsync starts, so no progress or completion event is missed.
            var traceConverter = new TraceConverter(traceFileInfo);
            traceConverter.ProgressChanged += traceConverter_ProgressChanged;
            traceConverter.ConversionTerminated += traceConverter_ConversionTerminated;
            // NoLoadInterpreter is static on TraceConverter, so this value applies to every
            // converter, not just this one.
            TraceConverter.NoLoadInterpreter = NoLoadInterpreter;
            traceConverter.DecodeAsync(napaMode);
        }

        /// <summary>
        /// Launches the simulation.
        /// </summary>
        /// <param name="stopOnError">true if the script shall stop if an error occurred while executing a command; otherwise false.</param>
        public void StartSimulation(bool stopOnError)
        {
            // Each run gets a new CancellationTokenSource; StopSimulation cancels whichever source
            // was created last.
            _executionResults.Clear();
            _cancellationSource = new CancellationTokenSource();
            CancellationToken cancellationToken = _cancellationSource.Token;

            // The token is also passed to StartNew. If it is cancelled before the task starts, the
            // body never runs and ActionFinished is not raised for that run.
            Task.Factory.StartNew(
                () => StartSimulationAsync(cancellationToken, stopOnError),
                cancellationToken);
        }

        /// <summary>
        /// Executes the script asynchronously and reports the results to the user if a reporter has been assigned.
        /// </summary>
        /// <param name="token">The token to handle the cancellation.</param>
        /// <param name="stopOnError">true if the script shall stop if an error occurred while executing a command; otherwise false.</param>
        private void StartSimulationAsync(CancellationToken token, bool stopOnError)
        {
            // Stays null until the replayer returns, which lets the catch block tell whether any
            // results exist.
            ExecutionResult[] replayerResults = null;
            try
            {
                // Same rule as SaveScenarioInternal: panel timings are copied in unless trace
                // timing is on. Forced timings are applied after this step, so they win over both.
                if (!Model.SimulatorParameters.GetTraceTiming)
                {
                    Model.CurrentScenario.TimingsReader = Model.SimulatorTimming.GetTimingsReader();
                    Model.CurrentScenario.TimingsCard = Model.SimulatorTimmingCard.GetTimingsCard();
                }

                if (_forceTimingsReader != null)
                {
                    Model.CurrentScenario.TimingsReader = _forceTimingsReader;
                    _forceTimingsReader = null;
                }


                if (_forceTimingsCard != null)
                {
                    Model.CurrentScenario.TimingsCard = _forceTimingsCard;
                    _forceTimingsCard = null;
                }

                // The converter takes a snapshot of the current parameters; the script language is
                // always MPScript.
                var scriptConverter = new ScriptConverter(
                    Model.SimulatorParameters.EmulateCard,
                    Model.SimulatorParameters.UseDynamicUID,
                    Model.SimulatorParameters.UseDeterministicMode,
                    Model.SimulatorParameters.ExpectedErrorCode,
                    Model.SimulatorParameters.AddFdtToScript,
                    Model.SimulatorParameters.EmvDecoding,
                    ScriptGenerationLanguage.MPScript);

                // ExecutionTimeout is cast to int for script creation, but passed uncast to the
                // replayer.
                scriptConverter.CreateScript(Model.CurrentScenario, (int)Model.SimulatorParameters.ExecutionTimeout, Model.SimulatorParameters.LaunchSpy);

                // RepeatCount is used only when RepeatExecution is true. For example,
                // RepeatExecution false with RepeatCount 5 gives one loop.
                int repeatCount = Model.SimulatorParameters.RepeatExecution ? Model.SimulatorParameters.RepeatCount : 1;


                // Both branches create a LowLevelReplayer with the same arguments, attach the same
                // three handlers and run the generated script. UseDeterministicMode reaches the
                // run through the ScriptConverter built above.
                if (Model.SimulatorParameters.UseDeterministicMode)
                {
                    IReplayer replayer = new LowLevelReplayer(
                        Coupler,
                        Model.SimulatorParameters.EmulateCard,
                        Model.SimulatorParameters.ExecutionTimeout,
                        repeatCount,
                        true);

                    replayer.CommandExecuted += replayer_CommandExecuted;
                    replayer.TextMessageAvailable += replayer_TextMessageAvailable;
                    replayer.TextMessageError += replayer_TextMessageError;

                    // Blocks this worker task until the script ends, fails or the token is
                    // cancelled; the spy path set by SetSpyPath is passed along.
                    replayerResults = replayer.ExecuteScriptNative(scriptConverter.GeneratedScript, token, stopOnError, _spyFilename);
                }
                else
                {
                    IReplayer replayer = new LowLevelReplayer(
                        Coupler,
                        Model.SimulatorParameters.EmulateCard,
                        Model.SimulatorParameters.ExecutionTimeout,
                        repeatCount,
                        true);

                    replayer.CommandExecuted += replayer_CommandExecuted;
                    replayer.TextMessageAvailable += replayer_TextMessageAvailable;
                    replayer.TextMessageError += replayer_TextMessageError;

                    replayerResults = replayer.ExecuteScriptNative(scriptConverter.GeneratedScript, token, stopOnError, _spyFilename);
                }
            }
            catch (Exception ex)
            {
                // The error is traced. If the replayer produced no results, a single failed result
                // with ResultId 0 carries the exception, so subscribers always receive at least
                // one entry.
                CFileTools.TraceError(ex);
                if (replayerResults == null)
                {

                    var executionResult = new ExecutionResult
                                            {
                                                ResultId = 0,
                                                Result = false,
                                                Error = ex
                                            };
                    replayerResults = new[] { executionResult };
                }
            }
            finally
            {
                // Runs in every outcome. The spy path is reset, and ActionFinished is raised on
                // the worker thread, not the UI thread.
                _spyFilename = null;
                OnActionFinished(new SimulationResultEventArgs(replayerResults));
            }
        }

        /// <summary>
        /// Logs an info message using the last computed progress and records it in ResultRemote.
        /// </summary>
        private void replayer_TextMessageAvailable(object sender, TextMessageAvailableEventArgs e)
        {
            OnProgressChanged(new ProgressChangedEventArgs<ReplayerLogMessage>(_progressPercentage, ReplayerLogMessage.GetInfoLogMessage(e.Message), null));
            ResultRemote.Add(e.Message);
        }

        private void replayer_TextMessageError(object sender, TextMessageAvailableEventArgs e)
        {
            // Same as the info handler, but logs the text as an error.
            OnProgressChanged(new ProgressChangedEventArgs<ReplayerLogMessage>(_progressPercentage, ReplayerLogMessage.GetErrorLogMessage(e.Message), null));
            ResultRemote.Add(e.Message);
        }

        private void replayer_CommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            // Progress counts the commands of the loops already run plus those of this loop, so it
            // rises steadily and reaches 100 only on the last command of the last loop. For
            // example, command 5 of 10 in loop 2 of 4 gives (10+5)*100/40 = 37. The product is
            // evaluated in int before the division, and a zero total count throws
            // DivideByZeroException.
            _progressPercentage = ((e.CurrentLoopIndex - 1) * e.TotalCommandCount + e.CurrentCommandIndex) * 100 / (e.TotalCommandCount * e.TotalLoopCount);

            // A log message is created only for failed commands. Successful commands report
            // progress with a null message, and a failed command is expected to carry a non-null
            // Error.
            ReplayerLogMessage logMessage = null;

            if (!e.Result)
            {
                logMessage = ReplayerLogMessage.GetErrorLogMessage(e.Error.Message);
            }

            OnProgressChanged(
                new ProgressChangedEventArgs<ReplayerLogMessage>(
                    _progressPercentage,
                    logMessage,
                    null));
        }

        /// <summary>
        /// Stops the simulation.
        /// </summary>
        /// <returns>true if stopped; otherwise false.</returns>
        public bool StopSimulation()
        {
            // The hardware is aborted first. If Abort throws, false is returned and the token is
            // left uncancelled, so the task keeps its current state.
            try
            {
                Coupler.Abort();
            }
            catch (Exception)
            {
                return false;
            }

            // Cancels the token of the most recent StartSimulation call.
            _cancellationSource.Cancel();

            return true;

        }

        /// <summary>
        /// Generate the script from scenario.
        /// </summary>
        public void GenerateScript()
        {
            // Only pending forced timings are applied here. Unlike StartSimulationAsync and
            // SaveScenarioAsScript, the panel timings are not copied into the scenario before
            // generation.
            if (_forceTimingsReader != null)
            {
                Model.CurrentScenario.TimingsReader = _forceTimingsReader;
                _forceTimingsReader = null;
            }


            if (_forceTimingsCard != null)
            {
                Model.CurrentScenario.TimingsCard = _forceTimingsCard;
                _forceTimingsCard = null;
            }
            var scriptConverter = new ScriptConverter(Model.SimulatorParameters.EmulateCard,
                                                                Model.SimulatorParameters.UseDynamicUID,
                                                                Model.SimulatorParameters.UseDeterministicMode, Model.SimulatorParameters.ExpectedErrorCode, Model.SimulatorParameters.AddFdtToScript, Model.SimulatorParameters.EmvDecoding, ScriptGenerationLanguage.MPScript);

            scriptConverter.CreateScript(Model.CurrentScenario, (int)Model.SimulatorParameters.ExecutionTimeout, Model.SimulatorParameters.LaunchSpy);

            // The script text is stored on the model rather than written to disk.
            Model.GeneratedScript = scriptConverter.GeneratedScript;

        }

        /// <summary>
        /// Saves the scenario to a script file.
        /// </summary>
        /// <param name="scriptFileInfo">The script file info.</param>
        public void SaveScenarioAsScript(FileInfo scriptFileInfo)
        {
            // Panel timings are copied in unless trace timing is on. Pending forced timings are
            // neither applied nor consumed by this save.
            if (!Model.SimulatorParameters.GetTraceTiming)
            {
                Model.CurrentScenario.TimingsReader = Model.SimulatorTimming.GetTimingsReader();
                Model.CurrentScenario.TimingsCard = Model.SimulatorTimmingCard.GetTimingsCard();
            }

            var scriptConverter = new ScriptConverter(
                Model.SimulatorParameters.EmulateCard,
                Model.SimulatorParameters.UseDynamicUID,
                Model.SimulatorParameters.UseDeterministicMode,
                Model.SimulatorParameters.ExpectedErrorCode,
                Model.SimulatorParameters.AddFdtToScript,
                Model.SimulatorParameters.EmvDecoding,
                ScriptGenerationLanguage.MPScript);

            // Waveform information from the parameters is attached to the scenario before
            // CreateScript receives it.
            Model.CurrentScenario.WaveformInfo = Model.SimulatorParameters.GetWaveformInfo();

            scriptConverter.CreateScript(Model.CurrentScenario, (int)Model.SimulatorParameters.ExecutionTimeout, Model.SimulatorParameters.LaunchSpy);

            // The uncast ExecutionTimeout is passed again when the script is written.
            scriptConverter.SaveScript(scriptFileInfo, Model.SimulatorParameters.ExecutionTimeout);
        }

        /// <summary>
        /// Saves the waveform to a script file.
        /// </summary>
        /// <param name="scriptFileInfo">The script file info.</param>
        /// <param name="setup">The waveform setup</param>
        public void SaveWaveformAsScript(FileInfo scriptFileInfo, Setup setup)
        {
            // The waveform script is built from the setup alone; the current scenario and its
            // timings are not used.
            var scriptConverter = new ScriptConverter(
                            Model.SimulatorParameters.EmulateCard,
                            Model.SimulatorParameters.UseDynamicUID,
                            Model.SimulatorParameters.UseDeterministicMode,
                            Model.SimulatorParameters.ExpectedErrorCode,
                            Model.SimulatorParameters.AddFdtToScript,
                            Model.SimulatorParameters.EmvDecoding,
                            ScriptGenerationLanguage.MPScript);

            scriptConverter.CreateWaveFormScript(setup);

            scriptConverter.SaveScript(scriptFileInfo, Model.SimulatorParameters.ExecutionTimeout);
        }

        public void SetTraceFileName(string path)
        {
        }

        /// <summary>
        /// Notifies the subscribers when the scenario has been loaded.
        /// </summary>
        public event EventHandler<LoadScenarioEventArgs> ScenarioLoaded;

        /// <summary>
        /// Notifies the subscribers when the coupler has been changed.
        /// </summary>
        public event EventHandler CouplerChanged;

        /// <summary>
        /// Gets or sets the cancellation source.
        /// </summary>
        private CancellationTokenSource _cancellationSource;

        /// <summary>
        /// Copied into the static TraceConverter.NoLoadInterpreter each time ConvertTrace runs.
        /// </summary>
        public bool NoLoadInterpreter { get; set; }

        /// <summary>
        /// Notifies the subscribers when the conversion has terminated.
        /// </summary>
        public event EventHandler<ConversionTerminatedEventArgs> ConversionTerminated;
    }

    #endregion
}
