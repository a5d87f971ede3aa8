/*
 * Loads a captured contactless waveform, finds its modulation for the chosen card type and data
 * rate, then has the coupler reproduce it and keeps each result as a setup in a bank file. An
 * acquisition comes in through OnCaptureAcquisition or ImportAcquisition. It then passes through
 * LoadAcquisitionFile and DisplayAcquiredTrace, which fill _signal and _modulation.
 * OnGenerateWaveshape needs both: on a worker task it sets the field strength by bisection in
 * ConfigureFieldPower, then runs the automatic finder against the target from GetConsigne and
 * stores the outcome in _currentSetup. SaveInBank, the delete command and the bank dialogs keep
 * Setups and the bank file in step, and selecting a Setup redraws it; GetDeviceHandle must run
 * before any finder call, since the handlers it builds are shared fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Alphaleonis.Win32.Filesystem;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using MP300Modules;
using MPModel.Enums;
using MPModel.Exceptions;
using MPModel.Messages.Common;
using MPModel.Resources;
using MPModel.Tools.MpatFormat;
using MPModel.Tools.Serialization;
using MPModel.Tools.Wpf;
using MPScript.Utils.ModulationStrategy;
using MPSDK.MPCom.Enumeration;
using MPSDK.MPCom.Enumeration.ContactLess;
using MPSDK.Protocol;
using MPSDK.Scope;
using MPSDK.SignalGeneration;
using MPSimulator.Business;
using MPSimulator.Business.Analogic;
using MPSimulator.Business.Converter;
using MPSimulator.ViewModels.Waveform;
using MPSimulator.Views.Waveform;
using Ookii.Dialogs.Wpf;
using SignalComponentModules.ModulationFinder.AutomaticModulationFinder;
using SignalProcessing.DemodulatorFunctions;
using SignalProcessing.EstimatorFunctions;
using SignalProcessing.FilterFunctions;
using SignalProcessing.ObjectModel;
using SignalProcessing.Tools;
using SignalProcessing.Tools.ObjectModel;
using EClDataRateRx = MPSDK.MPCom.Enumeration.ContactLess.EClDataRateRx;
using EModulationType = SignalProcessing.ObjectModel.EModulationType;
using ESpecification = SignalProcessing.ObjectModel.ESpecification;

namespace MPSimulator.ViewModels.Analogic
{
    public partial class SpyAndPlayViewModel : ViewModelBase
    {
        /// <summary>
        /// Sample count for each burst measurement in ConfigureFieldPower. The same value arms the
        /// capture and sizes its download, so both uses must stay equal.
        /// </summary>
        private const int NbPoint = 5000;
        private string _name;
        private string _description;
        /// <summary>
        /// These defaults are among the entries offered by CardTypes and DataRates, so
        /// DisplayAcquiredTrace can analyze a capture before the user picks anything.
        /// </summary>
        private EClCardType _cardType = EClCardType.CLT_ISO14443_4A_ATQA;
        private EClDataRateRx _dataRate = EClDataRateRx.DR_ASK_106;
        private readonly SimulatorPlayerController _controller;
        /// <summary>
        /// The acquired trace and its modulation. Loading an acquisition sets both, and
        /// OnGenerateWaveshape and GetConsigne read them; GetConsigne casts _modulation to the
        /// class matching _cardType.
        /// </summary>
        private Signal _signal;
        private IModulation _modulation;
        /// <summary>
        /// Replaced by GetDeviceHandle for the current card type; every finder built below receives
        /// this pair, so it must match _cardType when a finder runs.
        /// </summary>
        private CDevicesHandler _deviceHandle;
        private CCommandsHandler _commandsHandler;
        private WaveformViewModel _realWaveformViewModel;
        private WaveformViewModel _importedWaveformViewModel;
        private Visibility _waitorVisibility;
        private bool _generationEnable;
        /// <summary>
        /// The last generated or selected setup. SaveInBank clones it, and SaveAsScript exports it
        /// through the Setup property.
        /// </summary>
        private Setup _currentSetup;
        private ObservableCollection<Setup> _setups;
        /// <summary>
        /// Iteration cap handed to the finder as IterationMaximum; it is 10 unless changed, and it
        /// is saved with each setup.
        /// </summary>
        private int _iteration;
        private bool _setupEnable;
        /// <summary>
        /// The bank file that SaveInBank and delete write to. While it is empty, SaveInBank falls
        /// back to Default.mpsetup in the setup folder and deletes are not written.
        /// </summary>
        private string _currentBankFilename;
        private int _captureDelay;

        public SpyAndPlayViewModel(SimulatorPlayerController controller)
        {
            // Commands are bound first. Then the last used bank, if its file still exists, is
            // loaded so the list reappears and later saves go to the same file.
            GenerateWaveshapeCommand = new RelayCommand(OnGenerateWaveshape);
            ImportSetupCommand = new RelayCommand(OnOpenSetup);
            ExportSetupCommand = new RelayCommand(OnSaveAsSetup);
            DeleteSetupCommand = new RelayCommand<Setup>(OnDeleteSetup);
            NewLibraryCommand = new RelayCommand(OnNewBank);
            _controller = controller;
            _generationEnable = false;
            _setupEnable = false;
            _waitorVisibility = Visibility.Hidden;
            Setups = new ObservableCollection<Setup>();
            _iteration = 10;
            ImportedWaveformViewModel = new WaveformViewModel();

            RealWaveformViewModel = new WaveformViewModel { HeaderValue = "Value" };
            if (File.Exists(CPersistentContext.SetupSapLastFilename))
            {
                LoadSetupFile(CPersistentContext.SetupSapLastFilename);
                _currentBankFilename = CPersistentContext.SetupSapLastFilename;
            }
        }

        public ICommand GenerateWaveshapeCommand { get; set; }
        public ICommand ImportSetupCommand { get; private set; }
        public ICommand ExportSetupCommand { get; private set; }
        public ICommand DeleteSetupCommand { get; private set; }
        public ICommand NewLibraryCommand { get; set; }

        public List<EClCardType> CardTypes
        {
            // Only five card types are offered, each of them handled by GetDeviceHandle; a new
            // list is built on each read.
            get { return Enum.GetValues(typeof(EClCardType)).Cast<EClCardType>().Where(t => t == EClCardType.CLT_ISO14443_4A_ATQA || t == EClCardType.CLT_ISO14443_4B_ATQB || t == EClCardType.Type_F_212 || t == EClCardType.Type_F_424 || t == EClCardType.CLT_ISOVCD_ICODE2).ToList(); }
        }
        public List<EClDataRateRx> DataRates
        {
            // Only the four ASK receive rates are offered; the CardType setter picks one of them
            // automatically.
            get { return Enum.GetValues(typeof(EClDataRateRx)).Cast<EClDataRateRx>().Where(t => t == EClDataRateRx.DR_ASK_106 || t == EClDataRateRx.DR_ASK_212 || t == EClDataRateRx.DR_ASK_424 || t == EClDataRateRx.DR_ASK_848).ToList(); }
        }

        public void OnCaptureAcquisition()
        {
            // Opens the capture dialog seeded with the current card type and data rate. A
            // non-empty CaptureFileName on return means a capture was made.
            var vm = ServiceLocator.Current.GetInstance<WaveformReplayerViewModel>();
            vm.CardType = CardType;
            vm.DataRate = DataRate;
            var view = new WaveformReplayerView { DataContext = vm };
            vm.CaptureFileName = string.Empty;
            ModalDialogTools.ShowModal(view);
            if (!string.IsNullOrEmpty(vm.CaptureFileName))
            {
                // Fields are set directly rather than through CardType, whose setter would reset
                // DataRate to a default and re-analyze the old trace; change notifications are
                // raised by hand instead.
                _cardType = vm.CardType;
                RaisePropertyChanged("CardType");
                _dataRate = vm.DataRate;
                RaisePropertyChanged("DataRate");
                _captureDelay = vm.GetDelay();
                // Loading ends by analyzing the new trace with the card type and data rate just
                // copied from the dialog.
                LoadAcquisitionFile(vm.CaptureFileName);
            }
            else 
            {
                // No capture was made, so the imported graph is cleared while _signal still holds
                // the previous trace.
                ImportedWaveformViewModel = new WaveformViewModel();
            }
        }
        public void SaveAsScript()
        {
            // The suggested file name is Name plus the script extension, for example a trace named
            // Capture1 becomes Capture1.mpscript; the script is built from the current Setup.
            string filename = string.Format("{0}{1}", Name, ".mpscript");
            string mpscriptDirectoryPath = CPersistentContext.ScriptDirectory;
            // Falls back to the user's documents folder when no script folder is stored or the
            // stored one no longer exists.
            if (string.IsNullOrWhiteSpace(mpscriptDirectoryPath) || !Directory.Exists(mpscriptDirectoryPath))
            {
                mpscriptDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            var dialog = new VistaSaveFileDialog
            {
                AddExtension = true,
                DefaultExt = ".mpscript",
                DereferenceLinks = true,
                FileName = filename,
                Filter = string.Format("MP Manager Scripts(*{0})|*{0}", ".mpscript"),
                FilterIndex = 0,
                InitialDirectory = mpscriptDirectoryPath,
                OverwritePrompt = true,
                Title = "Save as",
                ValidateNames = true
            };

            bool? result = dialog.ShowDialog();

            // A null result or false means the dialog was cancelled, and nothing is written or
            // remembered.
            if (!result.HasValue || !result.Value)
            {
                return;
            }

            var file = new FileInfo(dialog.FileName);
            // The chosen folder becomes the starting folder for the next script save.
            CPersistentContext.ScriptDirectory = file.Directory.FullName;

            // Cleared on failure so the user is not offered to open a file that was not written.
            bool openScript = true;
            try
            {
                _controller.SaveWaveformAsScript(file, Setup);
                if (CPersistentContext.ScriptRecentFiles == null)
                {
                    CPersistentContext.ScriptRecentFiles = new StringCollection();
                }
                CPersistentContext.ScriptRecentFiles.Add(file.FullName);
            }
            catch (Exception ex)
            {
                MessageBoxTools.ShowModal(string.Format("An error occurred while saving script file.\r\nMessage : {0}", ex.Message), "Script Generation Error", EModalMessageBoxButton.OK, MessageBoxImage.Error);
                CErrorTools.TraceError(ex);
                openScript = false;
            }

            if (openScript)
            {
                MessageBoxResult openResult = MessageBoxTools.ShowModal(string.Format("Do you wish to open the script :\r\n{0} ?", file.Name), "Open Script", EModalMessageBoxButton.YesNo, MessageBoxImage.Question);
                if (openResult == MessageBoxResult.Yes)
                {
                    // Opening is left to whatever listens for OpenFileMessage on the default
                    // messenger.
                    Messenger.Default.Send(new OpenFileMessage(file));
                }
            }
        }

        private void OnNewBank()
        {
            // Picks a file for a new, empty bank and makes it current and the one reloaded at next
            // start. Nothing is written until a setup is saved or deleted.
            string initialDirectory = CPersistentContext.SetupSAPDirectory;

            var fileDialog = new VistaSaveFileDialog
            {
                DefaultExt = "mpsetup",
                Filter = "Setup files *.mpsetup|*.mpsetup|All files *.*|*.*",
                InitialDirectory = initialDirectory
            };

            var result = fileDialog.ShowDialog();

            if (result.GetValueOrDefault() && result != null)
            {
                if (string.IsNullOrEmpty(fileDialog.FileName))
                {
                    return;
                }

                var file = new FileInfo(fileDialog.FileName);

                CPersistentContext.SetupSAPDirectory = file.Directory.FullName;
                CPersistentContext.SetupSapLastFilename = fileDialog.FileName;
                _currentBankFilename = fileDialog.FileName;
                // The list is emptied in place, so views bound to Setups stay attached.
                Setups.Clear();
            }
        }

        private void OnDeleteSetup(Setup setup)
        {
            // The whole bank is rewritten after the removal. With no bank file chosen, SaveSetup
            // skips the write and the removal stays in memory only.
            Setups.Remove(setup);
            SaveSetup(Setups, _currentBankFilename);
        }

        private void OnSaveAsSetup()
        {
            // Writes the current list to a newly chosen file, then makes that file the current
            // bank and the one reloaded at next start.
            if (Setups == null)
            {
                return;
            }

            string mpscriptDirectoryPath = CPersistentContext.SetupSAPDirectory;

            var dialog = new VistaSaveFileDialog
            {
                DefaultExt = "mpsetup",
                Filter = "Setup files *.mpsetup|*.mpsetup|All files *.*|*.*",
                InitialDirectory = mpscriptDirectoryPath
            };

            dialog.ShowDialog();
            // An empty file name is how a cancelled dialog is detected here.
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }

            var file = new FileInfo(dialog.FileName);

            CPersistentContext.SetupSAPDirectory = file.Directory.FullName;
            CPersistentContext.SetupSapLastFilename = dialog.FileName;

            // Saved before the file becomes current, but the current bank changes even if
            // SaveSetup reports an error.
            SaveSetup(Setups, dialog.FileName);
            _currentBankFilename = dialog.FileName;
        }

        private void OnOpenSetup()
        {
            // Replaces the list with the setups of a chosen bank file and records that file as the
            // one to reload at next start.
            string mpscriptDirectoryPath = CPersistentContext.SetupSAPDirectory;

            var dialog = new VistaOpenFileDialog
            {
                CheckFileExists = true,
                DefaultExt = ".mpsetup",
                Filter = "*.mpsetup|*.mpsetup|**.mpsetup|*.mpsetup|All files *.*|*.*",
                InitialDirectory = mpscriptDirectoryPath
            };

            dialog.ShowDialog();
            // Both checks end quietly: an empty name means cancel, and a missing file loads
            // nothing.
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            if (!File.Exists(dialog.FileName))
            {
                return;
            }

            var file = new FileInfo(dialog.FileName);

            CPersistentContext.SetupSAPDirectory = file.Directory.FullName;
            CPersistentContext.SetupSapLastFilename = dialog.FileName;

            LoadSetupFile(dialog.FileName);
        }

        private void DisplayAcquiredTrace()
        {
            // GetModulationFromMpatFile first sets the cursors and _modulation under ETS 300 577
            // rules. GetModulation then recomputes _modulation under ISO 14443 rules for drawing
            // and later generation, while the cursors from the first pass stay, pruned to timing
            // ones.
            try
            {
                // False means there is no trace, or the card type or data rate is None. Nothing is
                // drawn then, and GenerationEnable keeps its value.
                if (!GetModulationFromMpatFile())
                {
                    return;
                }
                if (_signal != null && _modulation != null)
                {
                    GetModulation(out _modulation, _signal);
                    DeleteSomeCursors(_signal);
                    if (ImportedWaveformViewModel == null)
                    {
                        ImportedWaveformViewModel = new WaveformViewModel();
                    }
                    ImportedWaveformViewModel.CreateAndDrawWaveform(_signal, _modulation);
                }
                // Reached after a successful analysis; generation needs both _signal and
                // _modulation to be set.
                GenerationEnable = true;
            }
            catch (Exception)
            {
                // Any analysis or drawing failure lands here. It clears the graph and disables
                // generation until a trace is analyzed again.
                MessageBoxTools.ShowModal("No modulation found.\r\nThe selected Card Type might not be correct.\r\nPlease ensure that Card Type is as expected.");
                ImportedWaveformViewModel = new WaveformViewModel();
                GenerationEnable = false;
            }
        }

        private void OnGenerateWaveshape()
        {
            // The busy indicator is shown on the UI thread. The hardware work then runs on a
            // thread-pool task, and graph updates plus the new setup are marshalled back to the UI
            // thread.
            WaitorVisibility = Visibility.Visible;
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Bisection first brings the measured field to the V1 of the acquired
                        // modulation. The strength it settles on is the finder's starting power.
                        int testGain = ConfigureFieldPower(_modulation);
                        var tokenSource = new CancellationTokenSource();
                        // The finder compares generated signals with the target from GetConsigne,
                        // for at most _iteration passes.
                        AutomaticModulationResult result = AutomaticModulationFinder(tokenSource, testGain, _iteration);
                        // Invoke blocks until the UI work ends, so the indicator is hidden only
                        // after drawing and the new setup are done.
                        DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                            {
                                if (RealWaveformViewModel == null)
                                {
                                    RealWaveformViewModel = new WaveformViewModel { HeaderValue = "Value" };
                                }
                                DeleteSomeCursors(result.Signal);
                                CutGeneratorSignal(result.Signal, result.Modulation);
                                RealWaveformViewModel.CreateAndDrawWaveform(result.Signal, result.Modulation);

                                SetupEnable = true;
                                // Assigned to the field, not the Setup property, so DisplaySetup
                                // does not run and the drawn result stays. The stored RfField is
                                // the V1 of the found modulation.
                                _currentSetup = new Setup
                                    {
                                        RfField = result.Modulation.V1, Points = result.Signal.Points, Name = _name, 
                                        Description = _description, CardType = _cardType, DataRate = _dataRate, Iteration = _iteration, WaveshapeReturnConfiguration = new WaveShapeReturnConfiguration
                                        {
                                            PauseTime = result.Waveshape.PauseTime,
                                            SignalSamplingRate = result.Waveshape.SignalSamplingRate,
                                            FallingEdge = result.Waveshape.FallingEdge,
                                            RisingEdge = result.Waveshape.RisingEdge
                                        }
                                    };
                            }));
                        WaitorVisibility = Visibility.Hidden;
                    }
                    catch (Exception ex)
                    {
                        // A failure in any step lands here, including an unsupported type in
                        // GetDeviceHandle or a cast in GetConsigne; the message box is shown from
                        // the worker task.
                        WaitorVisibility = Visibility.Hidden;
                        MessageBoxTools.ShowModal(ex.Message);
                    }
                });
        }
        public void ImportAcquisition()
        {
            // Loads a saved .mpat acquisition chosen by the user; the dialog's empty file name
            // signals a cancel.
            VistaOpenFileDialog dialog = new VistaOpenFileDialog
            {
                CheckFileExists = true,
                DefaultExt = ".mpat",
                Filter = "*.mpat|*.mpat|**.mpsetup|*.mpsetup|All files *.*|*.*"
            };
            dialog.ShowDialog();
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            if (!File.Exists(dialog.FileName))
            {
                return;
            }

            LoadAcquisitionFile(dialog.FileName);
        }
        public void SaveInBank()
        {
            // Appends a clone of the last generated or selected setup, then rewrites the whole
            // bank; nothing happens before a first generation or selection.
            if (_currentSetup == null)
            {
                return;
            }
            // The clone takes Name, Description and Iteration from the current fields, so edits
            // made after generation are saved with it.
            var setup = _currentSetup.ToClone();
            setup.Name = _name;
            setup.Description = _description;
            setup.Iteration = _iteration;
            Setups.Add(setup);

            if (string.IsNullOrEmpty(_currentBankFilename))
            {
                // No bank has been chosen yet, so Default.mpsetup in the setup folder becomes the
                // current bank.
                _currentBankFilename = Path.Combine(CPersistentContext.SetupSAPDirectory, "Default.mpsetup");
            }
            SaveSetup(Setups, _currentBankFilename);            
        }
        private EModulationType GetModulationType(EClCardType cardType)
        {
            // Maps a card type to the modulation family the analyzers expect. Type_F_106 maps to F
            // even though CardTypes does not offer it, and any other value falls back to A.
            switch (cardType)
            {
                case EClCardType.CLT_ISO14443_4A_ATQA:
                    return EModulationType.A;
                case EClCardType.CLT_ISO14443_4B_ATQB:
                    return EModulationType.B;
                case EClCardType.Type_F_424:
                case EClCardType.Type_F_212:
                case EClCardType.Type_F_106:
                    return EModulationType.F;
                case EClCardType.CLT_ISOVCD_ICODE2:
                    return EModulationType.VICINITY;
                default:
                    return EModulationType.A;
            }
        }
        private void GetDeviceHandle()
        {
            // Builds a device handler on the shared coupler and a command handler for _cardType,
            // replacing the previous pair. The command handler wraps the protocol interface cast
            // to its type-specific form. Any type outside the five offered, Type_F_106 included,
            // throws.
            switch (_cardType)
            {
                case EClCardType.CLT_ISO14443_4A_ATQA:
                    _deviceHandle = new CDevicesHandlerTypeA(_controller.Coupler, null, null, false);
                    _commandsHandler = new CCommandsHandlerTypeA(_deviceHandle.ProtocolInterface as IR14443_TypeA);
                    break;
                case EClCardType.CLT_ISO14443_4B_ATQB:
                    _deviceHandle = new CDevicesHandlerTypeB(_controller.Coupler, null, null, false);
                    _commandsHandler = new CCommandsHandlerTypeB(_deviceHandle.ProtocolInterface as IR14443_TypeB);
                    break;
                case EClCardType.Type_F_212:
                    _deviceHandle = new CDevicesHandlerNFCF212(_controller.Coupler, null, null, true);
                    _commandsHandler = new CCommandsHandlerNFCF(_deviceHandle.ProtocolInterface as IRNfc);
                    break;
                case EClCardType.Type_F_424:
                    _deviceHandle = new CDevicesHandlerNFCF424(_controller.Coupler, null, null, true);
                    _commandsHandler = new CCommandsHandlerNFCF(_deviceHandle.ProtocolInterface as IRNfc);
                    break;
                case EClCardType.CLT_ISOVCD_ICODE2:
                    _deviceHandle = new DevicesHandlerVicinity(_controller.Coupler, null, null, false);
                    _commandsHandler = new CommandsHandlerVicinity(_deviceHandle.ProtocolInterface as IR15693);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("GetDevicesHandler : cardType ", "Not Supported");
            }
        }
        private bool GetModulationFromMpatFile()
        {
            // Returns true once the trace is analyzed and _modulation and the cursors of _signal
            // are set. It returns false without any analysis when there is no trace, or when the
            // card type or data rate is None.
            if (_signal == null)
            {
                return false;
            }
            if (_cardType == EClCardType.None || _dataRate == EClDataRateRx.None)
            {
                MessageBoxTools.ShowModal("Choose the correct card type and the correct data rate of the waveshape.", "Missing Card Type or Data Rate", EModalMessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // The finder reads the handlers, so they must exist for the current card type first.
            // An unsupported type throws here and reaches the caller's catch.
            GetDeviceHandle();
            var automaticModulationFinder = new AutomaticModulationSapFinder(_controller.Coupler, new AutomaticModulationFinderParameters
                {
                    CommandsHandler = _commandsHandler,
                    DevicesHandler = _deviceHandle,
                    ModulationType = GetModulationType(CardType),
                    DataRate = _dataRate.ConvertEClDataRateRxToDataRate(),
                    Specification = ESpecification.ETS300_577
                });

            IModulation modulation;
            switch (_cardType)
            {
                case EClCardType.CLT_ISO14443_4A_ATQA:
                    modulation = automaticModulationFinder.AnalyzeTypeA(_signal);
                    break;
                case EClCardType.CLT_ISO14443_4B_ATQB:
                    modulation = automaticModulationFinder.AnalyzeTypeB(_signal);
                    break;
                case EClCardType.Type_F_424:
                case EClCardType.Type_F_212:
                case EClCardType.Type_F_106:
                    modulation = automaticModulationFinder.AnalyzeTypeF(_signal);
                    break;
                case EClCardType.CLT_ISOVCD_ICODE2:
                    modulation = automaticModulationFinder.AnalyzeTypeVicinity(_signal);
                    break;
                default:
                    modulation = automaticModulationFinder.AnalyzeTypeA(_signal);
                    break;
            }
            // Cursors come from the strategy that fits the found modulation, so each family gets
            // its own timing markers.
            _signal.Cursors = ModulationStrategyFactory.GetModulationStrategy(modulation).GetSignalCursorsPairs();
            _modulation = modulation;
            return true;
        }

        private void LoadAcquisitionFile(string filename)
        {
            // Reads a trace, names it, then analyzes and draws it, and clears any generated
            // result. A .tmp file is a fresh capture: it is named New acquisition and deleted once
            // read. Any failure is only shown in a message box.
            try
            {
                _signal = MpatReader.GetSignalFromFile(filename);
                // Characteristics such as the sampling rate are derived from the points;
                // DisplaySetup reads the sampling rate the same way.
                _signal.Characteristics = Signal.CreateCharacteristics(_signal);
                Name = filename.EndsWith(".tmp") ? "New acquisition" : Path.GetFileNameWithoutExtension(filename);
                Description = string.Empty;
                DisplayAcquiredTrace();
                // The generated graph and SetupEnable are reset because an earlier result does not
                // belong to the new trace.
                RealWaveformViewModel = new WaveformViewModel { HeaderValue = "Value" };
                SetupEnable = false;
                if (filename.EndsWith(".tmp"))
                {
                    File.Delete(filename);
                }
            }
            catch (Exception ex)
            {
                MessageBoxTools.ShowModal(ex.Message);
            }
        }

        private void LoadSetupFile(string filename)
        {
            // Clears and refills the existing collection so bindings to Setups stay valid; a null
            // deserialization leaves the list empty.
            Setups.Clear();
            var lstSetups = SerializerHelper.Deserialize<List<Setup>>(File.OpenRead(filename));
            if (lstSetups == null)
            {
                return;
            }
            foreach (Setup setup in lstSetups)
            {
                Setups.Add(setup);
            }
        }

        /// <summary>
        /// Overwrites the whole file with the full list. An empty file name writes nothing, and
        /// errors are traced and shown to the user.
        /// </summary>
        private void SaveSetup(ObservableCollection<Setup> setups, string filename)
        {
            try
            {
                if (!string.IsNullOrEmpty(filename))
                {
                    SerializerHelper.Serialize(File.Open(filename, System.IO.FileMode.Create), setups);
                }
            }
            catch (Exception e)
            {
                CErrorTools.TraceError("Spy and play analogic: SaveSetup", e);
                MessageBoxTools.ShowModal(string.Format("An error occurred while saving the bank.\r\nMessage : {0}", e.Message), "Save Bank Error", EModalMessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DisplaySetup(Setup setup)
        {
            // Shows a bank entry by copying its fields to the editable properties and redrawing
            // its stored points. CardType must be set before DataRate, because the CardType setter
            // resets DataRate and re-analyzes the acquired trace.
            if (setup == null)
            {
                return;
            }

            SetupEnable = true;
            Name = setup.Name;
            CardType = setup.CardType;
            DataRate = setup.DataRate;
            Description = setup.Description;
            Iteration = setup.Iteration;

            // Set after CardType, whose re-analysis may have turned generation on; the drawn trace
            // now comes from the bank, not from an acquisition.
            GenerationEnable = false;
            var newsignal = new Signal {Points = setup.Points};
            newsignal.Characteristics = Signal.CreateCharacteristics(newsignal);

            // The stored points are analyzed offline, without hardware, at the sampling rate
            // derived from them, truncated to int.
            IModulation modulation = WaveformEstimator.AnalyzeSignal(newsignal.Points, new SignalAnalyzerTransformation
                {
                    SamplingRate = (int) newsignal.Characteristics.SamplingRate, 
                    CardType = GetModulationType(_cardType), 
                    DataRate = _dataRate.ConvertEClDataRateRxToDataRate()
                });
            newsignal.Cursors = ModulationStrategyFactory.GetModulationStrategy(modulation).GetSignalCursorsPairs();
            if (RealWaveformViewModel == null)
            {
                RealWaveformViewModel = new WaveformViewModel { HeaderValue = "Value" };
            }
            RealWaveformViewModel.CreateAndDrawWaveform(newsignal, modulation);
            RealWaveformViewModel.GraphContent.OnAutoRange();
            // The imported graph is emptied so only the bank trace is on screen, though _signal
            // still holds the last acquisition.
            ImportedWaveformViewModel = new WaveformViewModel();
        }

        private int ConfigureFieldPower(IModulation modulation)
        {
            // Returns the field strength, in thousandths, at which the coupler's measured V1
            // matches the target V1. It measures one pulse per step and leaves _deviceHandle and
            // _commandsHandler set for the finder.
            double consigneFieldStrength = modulation.V1;
            int confMaxFieldStrengthThousand = 2000;
            int confMinFieldStrengthThousand = 0;
            int testFieldStrengthThousand = 2000;
            var analogMeasurement = new Mp500AnalogMeasurement(_controller.Coupler);
            bool okForAdjustFieldStrength = false;
            GetDeviceHandle();
            WaveshapeGeneratorUtils.InitTcl3(_deviceHandle, analogMeasurement);
            bool isFirstIteration = true;
            bool hardwareModificationDone = false;

            // Bisection on the generator field strength, in thousandths, over the range 0 to 2000,
            // starting at the top value 2000. It stops when the measured V1 is within 1 % of the
            // target V1, or when the bounds are one apart, the finest step there is. Each pass
            // halves the gap, so at most about 11 passes are needed (2000 -> 1000 -> 500 ...).
            while (!okForAdjustFieldStrength && confMaxFieldStrengthThousand - confMinFieldStrengthThousand > 1)
            {
                // Each pass sets the strength, arms a burst capture, sends one pulse, switches the
                // field off and downloads the capture. Arming comes before the pulse so the
                // capture catches it.
                _deviceHandle.SetFieldStrengthThousand(testFieldStrengthThousand);
                _deviceHandle.AdjustRxChannel();
                // The 1 Vrms range is used until a first pass at full strength reads below the
                // target; from then on the 10 Vrms range is used.
                if (!hardwareModificationDone)
                {
                    analogMeasurement.SelectVoltmeterRange(EVoltRange.Vrms_1);
                }
                else
                {
                    analogMeasurement.SelectVoltmeterRange(EVoltRange.Vrms_10);
                }
                analogMeasurement.StartRfBurstMeasure(new CBurstClConfig { Enabled = true, GlobalConfig = new CMeasureClConfig { Count = NbPoint, Delay = -1000, RfTrigger = ERfMeasureTrigger.CwWithModulation } });
                _commandsHandler.SendOnePulse(false);
                _deviceHandle.PowerOff();
                Signal signalReceive = analogMeasurement.DownloadSignalFile(NbPoint, string.Empty, true);

                var signal = new Signal(signalReceive)
                    {
                        Characteristics = Signal.CreateCharacteristics(signalReceive)
                    };
                SignalAnalyzerTransformation signalAnalyzerTransformation = WaveshapeGeneratorUtils.GetAnalyzerTransformation();
                signal.Points = Decimation.DecimateSignal(signalReceive.Points, signalAnalyzerTransformation);
                // The amplitude envelope of the raw capture is what GetModulation analyzes for the
                // measured V1.
                signal.Points = SignalDemodulation.AmplitudeDemodulateTest(signalReceive.Points, signalAnalyzerTransformation, 100);
                // Drawing runs on its own task and is not awaited. The measurement loop keeps
                // going while the graph loads; a failed load is traced and not shown.
                Task load = RealWaveformViewModel.GraphContent.LoadSignal(signalReceive, false, false);
                load.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        CErrorTools.TraceError("Spy and play analogic: LoadSignal", t.Exception);
                        return;
                    }
                    RealWaveformViewModel.GraphContent.Show();
                });

                IModulation modul;
                GetModulation(out modul, signal);
                double currentFieldStrength = modul.V1;

                // Error as a percentage of the target. With target 2.0, a reading of 2.5 gives
                // +25, so the upper bound drops to the tested value; a reading of 1.99 gives -0.5,
                // which is within 1 %, so the loop stops.
                double diff = ((currentFieldStrength - consigneFieldStrength) / consigneFieldStrength) * 100;
                if (Math.Abs(diff) <= 1)
                {
                    okForAdjustFieldStrength = true;
                }
                else
                {
                    // When the very first pass reads below target, the range is switched and 2000
                    // is measured again without moving the bounds. If it is still below, the lower
                    // bound becomes 2000, the gap closes and 2000 is returned.
                    if (diff <= 0)
                    {
                        if (isFirstIteration && !hardwareModificationDone)
                        {
                            hardwareModificationDone = true;
                            isFirstIteration = false;
                            continue;
                        }
                        if (isFirstIteration)
                        {
                            return testFieldStrengthThousand;
                        }
                        else
                        {
                            confMinFieldStrengthThousand = testFieldStrengthThousand;
                        }
                    }
                    else
                    {
                        confMaxFieldStrengthThousand = testFieldStrengthThousand;
                    }
                    // Example: bounds 0 and 2000 with a reading too high at 2000 give a next test
                    // of 1000; a reading too low at 1000 then gives 1500.
                    testFieldStrengthThousand = (confMaxFieldStrengthThousand + confMinFieldStrengthThousand) / 2;
                }
                isFirstIteration = false;
            }
            // If the bounds close before a match, the last computed midpoint is returned without
            // being measured.
            return testFieldStrengthThousand;
        }

        private Waveshape GetConsigne()
        {
            // Builds the target waveshape for generation from the acquired trace and its
            // modulation. Each cast must match the class the analyzer returned for the card type,
            // or it throws InvalidCastException; Type F is read as BModulation. Type_F_106 and any
            // unlisted type throw.
            switch (_cardType)
            {
                case EClCardType.CLT_ISO14443_4A_ATQA:
                    var adjusterConsignesA = (AModulation)_modulation;
                    return SignalCreationTools.ReplicateTypeALowDataRateSignal(_signal, adjusterConsignesA, true);
                case EClCardType.CLT_ISO14443_4B_ATQB:
                    var adjusterConsignesB = (BModulation)_modulation;
                    return SignalCreationTools.ReplicateTypeBRateSignal(_signal, adjusterConsignesB, _dataRate.ConvertEClDataRateRxToDataRate(), true);
                case EClCardType.Type_F_424:
                case EClCardType.Type_F_212:
                    var adjusterConsignesF = (BModulation)_modulation;
                    return SignalCreationTools.ReplicateTypeFRateSignal(_signal, adjusterConsignesF, _dataRate.ConvertEClDataRateRxToDataRate(), true);
                case EClCardType.CLT_ISOVCD_ICODE2:
                    var adjusterConsignesVicinity = (VicinityModulation)_modulation;
                    return SignalCreationTools.ReplicateTypeVicinitySignal(_signal, adjusterConsignesVicinity, true);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private AutomaticModulationResult AutomaticModulationFinder(CancellationTokenSource tokenSource, int testGain, int iterate = 30)
        {
            // Runs the automatic search on the coupler, starting from power testGain, with the
            // handlers left by ConfigureFieldPower and the target from GetConsigne, then tunes the
            // pause time of the result. The search type and the check come from the strategy for
            // _modulation; the limits are ErrorMaximum 2, RetryMaximum 3 and iterate passes.
            AModulationStrategy modulationStrategy = ModulationStrategyFactory.GetModulationStrategy(_modulation);
            var automaticModulationFinder = new AutomaticModulationSapFinder(_controller.Coupler, new AutomaticModulationFinderParameters
                {
                    Token = tokenSource.Token,
                    CommandsHandler = _commandsHandler,
                    DevicesHandler = _deviceHandle,
                    OscilloscopeHandler = null,
                    ModulationType = modulationStrategy.GetModulationType(),
                    DataRate = _dataRate.ConvertEClDataRateRxToDataRate(),
                    Specification = ESpecification.ETS300_577,
                    ErrorMaximum = 2,
                    IterationMaximum = iterate,
                    RetryMaximum = 3,
                    PowerFieldThousand = testGain,
                    Consigne = GetConsigne(),
                    CheckModulation = modulationStrategy.CheckModulation
                });
            AutomaticModulationResult result = automaticModulationFinder.StartResearch();
            result = automaticModulationFinder.AdjustPauseTime(result);
            return result;
        }

        private void DeleteSomeCursors(Signal signal)
        {
            // Keeps only timing cursors, those whose label contains t1 to t4, tr or tf, in their
            // original order. The test is by substring, so a label such as t10 also stays. A null
            // signal or cursor list is left as is.
            if (signal == null || signal.Cursors == null)
            {
                return;
            }
            var cursorsToKeep = new List<CursorsPair>();
            for (int i = 0; i < signal.Cursors.Count; i++)
            {
                if (signal.Cursors[i].Label.Contains("t1") ||
                    signal.Cursors[i].Label.Contains("t2") ||
                    signal.Cursors[i].Label.Contains("t3") ||
                    signal.Cursors[i].Label.Contains("t4") ||
                    signal.Cursors[i].Label.Contains("tr") ||
                    signal.Cursors[i].Label.Contains("tf"))
                {
                    cursorsToKeep.Add(signal.Cursors[i]);
                }
            }
            signal.Cursors = cursorsToKeep;
        }

        private void GetModulation(out IModulation modulation, Signal signal)
        {
            // Analyzes a signal with the analyzer for _cardType under ISO 14443 rules and returns
            // the result through modulation; it sets no cursors. It uses the handlers already
            // held, so GetDeviceHandle must have run.
            var automaticModulationFinder = new AutomaticModulationSapFinder(_controller.Coupler, new AutomaticModulationFinderParameters
                {
                    CommandsHandler = _commandsHandler,
                    DevicesHandler = _deviceHandle,
                    ModulationType = GetModulationType(_cardType),
                    DataRate = _dataRate.ConvertEClDataRateRxToDataRate(),
                    Specification = ESpecification.ISO14443
                });

            switch (_cardType)
            {
                case EClCardType.CLT_ISO14443_4A_ATQA:
                    modulation = automaticModulationFinder.AnalyzeTypeA(signal);
                    break;
                case EClCardType.CLT_ISO14443_4B_ATQB:
                    modulation = automaticModulationFinder.AnalyzeTypeB(signal);
                    break;
                case EClCardType.Type_F_424:
                case EClCardType.Type_F_212:
                case EClCardType.Type_F_106:
                    modulation = automaticModulationFinder.AnalyzeTypeF(signal);
                    break;
                case EClCardType.CLT_ISOVCD_ICODE2:
                    modulation = automaticModulationFinder.AnalyzeTypeVicinity(signal);
                    break;
                default:
                    modulation = automaticModulationFinder.AnalyzeTypeA(signal);
                    break;
            }
        }

        public int Iteration
        {
            get { return _iteration; }
            set { Set(() => Iteration, ref _iteration, value); }
        }

        public Visibility WaitorVisibility
        {
            // Also set from the worker task in OnGenerateWaveshape, not only from the UI thread.
            get { return _waitorVisibility; }
            set { Set(() => WaitorVisibility, ref _waitorVisibility, value); }
        }

        public bool GenerationEnable
        {
            get { return _generationEnable; }
            set { Set(() => GenerationEnable, ref _generationEnable, value); }
        }
        public bool SetupEnable
        {
            get { return _setupEnable; }
            set { Set(() => SetupEnable, ref _setupEnable, value); }
        }

        public WaveformViewModel RealWaveformViewModel
        {
            get { return _realWaveformViewModel; }
            set { Set(() => RealWaveformViewModel, ref _realWaveformViewModel, value); }
        }

        public WaveformViewModel ImportedWaveformViewModel
        {
            get { return _importedWaveformViewModel; }
            set { Set(() => ImportedWaveformViewModel, ref _importedWaveformViewModel, value); }
        }
        public string Name
        {
            get { return _name; }
            set { Set(() => Name, ref _name, value); }
        }
        public string Description
        {
            get { return _description; }
            set { Set(() => Description, ref _description, value); }
        }
        public EClCardType CardType
        {
            get { return _cardType; }
            // Each change also picks the data rate for the type: 212 or 424 for Type F, 106
            // otherwise. It then re-analyzes the acquired trace, so a type that does not fit the
            // trace brings up the no-modulation message.
            set
            {
                Set(() => CardType, ref _cardType, value);
                if (_cardType == EClCardType.Type_F_212)
                {
                    DataRate = EClDataRateRx.DR_ASK_212;
                }
                else if (_cardType == EClCardType.Type_F_424)
                {
                    DataRate = EClDataRateRx.DR_ASK_424;
                }
                else
                {
                    DataRate = EClDataRateRx.DR_ASK_106;
                }
                DisplayAcquiredTrace();
            }
        }
        public EClDataRateRx DataRate
        {
            get { return _dataRate; }
            set { Set(() => DataRate, ref _dataRate, value); }
        }

        public ObservableCollection<Setup> Setups
        {
            get { return _setups; }
            set { Set(() => Setups, ref _setups, value); }
        }


        public Setup Setup
        {
            get { return _currentSetup; }
            // Selecting a bank entry goes through here and redraws it with DisplaySetup. A null
            // selection changes the value but redraws nothing.
            set
            {
                Set(() => Setup, ref _currentSetup, value);
                DisplaySetup(value);
            }
        }
    }
}
