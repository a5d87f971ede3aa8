/*
 * Backs the simulator player screen by turning its commands into file-dialog flows: open, save,
 * save-as and save-as-script for scenarios, converting a spy trace into a scenario, and loading or
 * saving a configuration. Each flow remembers the chosen folder and file in CPersistentContext and
 * then hands the file to SimulatorPlayerController. The controller's events report progress, the
 * end of a run, the end of a conversion, a coupler change and a scenario-load request, and the
 * handlers update the enable flags, the log list and the statistics. The scenario, timings and
 * parameters are read through the controller's model. IsFree is false while a file operation or
 * conversion is pending, and Start/Stop swap as a run begins and ends.
 */
using Alphaleonis.Win32.Filesystem;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MPModel.Enums;
using MPModel.Resources;
using MPModel.Tools;
using MPModel.Tools.Wpf;
using MPReplay.Business;
using MPReplay.Enums;
using MPSDK.Coupler.CouplerType;
using MPSimulator.Business;
using MPSimulator.Message;
using MPSimulator.Models;
using MPSimulator.ViewModels.Analogic;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;


namespace MPSimulator.ViewModels
{
  /// <summary>
  /// This class contains properties that the main View can data bind to.
  /// <para>
  /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
  /// </para>
  /// <para>
  /// You can also use Blend to data bind with the tool's support.
  /// </para>
  /// <para>
  /// See http://www.galasoft.ch/mvvm
  /// </para>
  /// </summary>
  public class SimulatorPlayerViewModel : ViewModelBase
  {
    #region Constants

    /// <summary>
    /// {0} receives the extension; with ".mpscenario" the filter reads "MP Manager Scenarios
    /// Files(*.mpscenario)|*.mpscenario|All Files(*.*)|*.*".
    /// </summary>
    private const String ScenarioFilesFilter = @"MP Manager Scenarios Files(*{0})|*{0}|All Files(*.*)|*.*";
    /// <summary>
    /// ConvertTrace passes ".mplog", so the first entry lists .mplog, .mplog2 and .mp007 files
    /// together.
    /// </summary>
    private const String MPLogFilesFilter = @"MP Manager Spy Log File (*{0};*.mplog2;*.mp007)|*{0};*.mplog2;*.mp007|All Files(*.*)|*.*";
    /// <summary>
    /// This filter has a single description/pattern pair, so the script save dialog offers no "All
    /// Files" entry.
    /// </summary>
    private const String MPScriptFilesFilter = @"MP Manager Scripts(*{0})|*{0}";
    private const String SaveScenarioTitle = "Save";
    private const String SaveScenarioAsScriptTitle = "Save as";
    private const String LoadScenarioTitle = "Please select the scenario file you wish to open";
    private const String LoadTraceTitle = "Please select the trace file you wish to convert to a scenario";
    /// <summary>
    /// Shown by ConvertTrace when the current scenario has unsaved changes; Yes saves first and
    /// Cancel aborts the conversion.
    /// </summary>
    private const String ScenarioDeletionConfirmationMessage = "The current scenario has not been saved.\r\nDo you wish to save it before ?";
    private const String OpenScriptDialogMessage = "Do you wish to open the script :\r\n{0} ?";
    private const String ScenarioDeletionConfirmationTitle = "Scenario Confirmation";

    private const String PatternQuestion = "--->";
    /// <summary>
    /// AddLogMessage splits Info messages on this marker so that each answer gets its own log line.
    /// </summary>
    private const String PatternAnswer = "<--";
    private const String PatternParameter = "\\|->";

    #endregion

    #region Attributes

    /// <summary>
    /// Supplies the model and performs every load, save, convert and simulate operation; the
    /// constructor subscribes to five of its events.
    /// </summary>
    private readonly SimulatorPlayerController _controller;
    /// <summary>
    /// Taken from the controller once, in the constructor; CurrentScenario, the timings and the
    /// parameters are all read through it.
    /// </summary>
    private SimulatorPlayerModel _model;
    private readonly ScenarioViewModel _scenarioViewModel;
    private readonly ScenarioStatisticsViewModel _scenarioStatistics;
    private readonly SimulatorTimmingViewModel _simulatorTimming;
    private readonly SimulatorTimmingCardViewModel _simulatorTimmingCard;
    private readonly ToolbarViewModel _toolbarViewModel;

    /// <summary>
    /// Bindable state for the view. The CanExecute predicates of the convert, open and save
    /// commands read IsFree and the current scenario, not these flags.
    /// </summary>
    private Boolean _isConvertTraceEnabled;
    private Boolean _isOpenScenarioEnabled;
    private Boolean _isSaveScenarioEnabled;
    private Boolean _isSaveScenarioAsEnabled;

    private Int32 _progressPercentage;

    private Boolean _isScenarioEnabled;
    /// <summary>
    /// True when no file operation or conversion is pending and a coupler is present;
    /// Controller_CouplerChanged sets it false when the coupler goes away.
    /// </summary>
    private Boolean _isFree;
    private Boolean _isRunning;
    private Boolean _isStartSimulationEnabled;
    private Boolean _isStopSimulationEnabled;
    /// <summary>
    /// Set by the view; this class only stores it and raises change notifications.
    /// </summary>
    private IReaderRequest _currentRequest;
    private List<IReaderRequest> _selectedRequests;
    /// <summary>
    /// Turned on after a scenario is opened or after a trace conversion is attempted; nothing in
    /// this class turns it off again.
    /// </summary>
    private Boolean _isSaveEnabled;

    #endregion

    #region Properties

    /// <summary>
    /// Created through CrossThreadUtility in the constructor. The four acquisition commands forward
    /// to it and do nothing while it is null.
    /// </summary>
    public Analogic.SpyAndPlayViewModel SpyAndPlayViewModel
    {
      get;
      set;
    }

    /// <summary>
    /// Reset to 0 by StartSimulation and incremented once per non-Info progress message. On
    /// ActionFinished it is subtracted from the request count: 50 requests with 3 error messages
    /// report 47 replayed commands.
    /// </summary>
    public Int32 ErrorRequestCount { get; set; }

    public ScenarioViewModel ScenarioViewModel  {  get { return _scenarioViewModel; } }
    public ScenarioStatisticsViewModel Statistique  {  get { return _scenarioStatistics; } }
    /// <summary>
    /// These two properties return the model's timing objects, so the values loaded into the model
    /// are the ones the view edits.
    /// </summary>
    public SimulatorTimmingViewModel SimulatorTimming { get { return _model.SimulatorTimming; } }
    public SimulatorTimmingCardViewModel SimulatorTimmingCard { get { return _model.SimulatorTimmingCard; } }
    public ToolbarViewModel ToolbarViewModel { get { return _toolbarViewModel; } }
    /// <summary>
    /// Title text for the view. A scenario named "Test" with unsaved changes shows as "Test *".
    /// CurrentScenario_Changed and OnCurrentScenarioChanged re-raise it.
    /// </summary>
    public String ScenarioFullPath
    {
      get
      {
        if (CurrentScenario == null)
        {
          return "No Scenario";
        }

        if (!CurrentScenario.HasChanges)
        {
          return CurrentScenario.Name;
        }

        return String.Format("{0} *", CurrentScenario.Name);
      }
    }

    /// <summary>
    /// Like the other flag setters below, this raises PropertyChanged only when the value actually
    /// changes.
    /// </summary>
    public Boolean IsConvertTraceEnabled
    {
      get
      {
        return this._isConvertTraceEnabled;
      }
      set
      {
        if (value != this._isConvertTraceEnabled)
        {
          this._isConvertTraceEnabled = value;
          this.RaisePropertyChanged("IsConvertTraceEnabled");
        }

      }
    }

    public Boolean IsOpenScenarioEnabled
    {
      get
      {
        return this._isOpenScenarioEnabled;
      }
      set
      {
        if (value != this._isOpenScenarioEnabled)
        {
          this._isOpenScenarioEnabled = value;
          this.RaisePropertyChanged("IsOpenScenarioEnabled");
        }

      }
    }

    public Boolean IsScenarioEnabled
    {
      get
      {
        return this._isScenarioEnabled;
      }
      set
      {
        if (value == this._isScenarioEnabled)
        {
          return;
        }

        this._isScenarioEnabled = value;
        RaisePropertyChanged("IsScenarioEnabled");
      }

    }

    public Boolean IsSaveScenarioEnabled
    {
      get
      {
        return this._isSaveScenarioEnabled;
      }
      set
      {
        if (value != this._isSaveScenarioEnabled)
        {
          this._isSaveScenarioEnabled = value;
          this.RaisePropertyChanged("IsSaveScenarioEnabled");
        }

      }
    }

    public Boolean IsSaveScenarioAsEnabled
    {
      get
      {
        return this._isSaveScenarioAsEnabled;
      }
      set
      {
        if (value != this._isSaveScenarioAsEnabled)
        {
          this._isSaveScenarioAsEnabled = value;
          this.RaisePropertyChanged("IsSaveScenarioAsEnabled");
        }

      }
    }

    public Boolean IsStartSimulationEnabled
    {
      get
      {
        return _isStartSimulationEnabled;
      }
      set
      {
        if (value == _isStartSimulationEnabled)
        {
          return;
        }

        _isStartSimulationEnabled = value;
        RaisePropertyChanged("IsStartSimulationEnabled");
      }

    }

    public Boolean IsStopSimulationEnabled
    {
      get
      {
        return _isStopSimulationEnabled;
      }
      set
      {
        if (value == _isStopSimulationEnabled)
        {
          return;
        }

        _isStopSimulationEnabled = value;
        RaisePropertyChanged("IsStopSimulationEnabled");
      }

    }

    /// <summary>
    /// Also raises a notification for IsNotRunning, so bindings to that name re-read whenever
    /// IsFree changes.
    /// </summary>
    public Boolean IsFree
    {
      get
      {
        return this._isFree;
      }
      set
      {
        if (value != this._isFree)
        {
          this._isFree = value;
          this.RaisePropertyChanged("IsFree");
          this.RaisePropertyChanged("IsNotRunning");
        }

      }
    }

    public Boolean IsRunning
    {
      get
      {
        return this._isRunning;
      }
      set
      {
        if (value != this._isRunning)
        {
          this._isRunning = value;
          this.RaisePropertyChanged("IsRunning");
        }

      }
    }

    /// <summary>
    /// Stored on the model. The setter raises the notification even when the value is unchanged,
    /// which Controller_CouplerChanged relies on when it toggles the value.
    /// </summary>
    public Boolean IsCardEmulationEnabled
    {
      get { return _model.IsCardEmulationEnabled; }

      private set
      {
        _model.IsCardEmulationEnabled = value;
        RaisePropertyChanged("IsCardEmulationEnabled");
      }
    }

    public ReplayerParameters SimulatorParameters
    {
      get { return _model.SimulatorParameters; }
    }

    /// <summary>
    /// Writing the scenario raises no notification here; the view is refreshed in
    /// OnCurrentScenarioChanged when a ScenarioChangedMessage arrives.
    /// </summary>
    public Scenario CurrentScenario
    {
      get { return _model.CurrentScenario; }
      set
      {
        if (value == _model.CurrentScenario)
        {
          return;
        }

        _model.CurrentScenario = value;
      }


    }

    /// <summary>
    /// Unlike the flags, this setter and CurrentRequest's raise a notification on every assignment,
    /// even an identical one.
    /// </summary>
    public List<IReaderRequest> SelectedRequests
    {
      get { return _selectedRequests; }
      set
      {
        _selectedRequests = value;
        this.RaisePropertyChanged("SelectedRequests");
      }
    }

    public IReaderRequest CurrentRequest
    {
      get { return _currentRequest; }
      set
      {
        _currentRequest = value;
        this.RaisePropertyChanged("CurrentRequest");
      }

    }

    public Int32 ProgressPercentage
    {
      get
      {
        return this._progressPercentage;
      }
      set
      {
        if (value != this._progressPercentage)
        {
          this._progressPercentage = value;
          this.RaisePropertyChanged("ProgressPercentage");
        }

      }
    }

    /// <summary>
    /// The bound log. AddLogMessage adds to it through the dispatcher, while StartSimulation clears
    /// it directly.
    /// </summary>
    public ObservableCollection<ReplayerLogMessage> LogMessages
    {
      get;
      private set;
    }

    public ICommand ConvertTraceCommand
    {
      get;
      private set;
    }

    public ICommand OpenScenarioCommand
    {
      get;
      private set;
    }

    public ICommand SaveScenarioCommand
    {
      get;
      private set;
    }

    public ICommand SaveScenarioAsCommand
    {
      get;
      private set;
    }

    public ICommand SaveScenarioAsScriptCommand
    {
      get;
      private set;
    }

    public ICommand StartSimulationCommand
    {
      get;
      private set;
    }
    public ICommand LoadConfigCommand
    {
      get;
      private set;
    }
    public ICommand SaveConfigCommand
    {
      get;
      private set;
    }
    public ICommand StopSimulationCommand
    {
      get;
      private set;
    }

    public ICommand OpenAcquisition
    {
      get;
      private set;
    }

    
    public ICommand NewAcquisition
    {
      get;
      private set;
    }

    public ICommand SaveInBankCommand
    {
      get;
      private set;
    }

    /// <summary>
    /// The only command with a public setter; the constructor binds it to OnSaveAsScript.
    /// </summary>
    public ICommand SaveAsScript
    {
      get;
      set;
    }

    private bool _isDigitalView;
    /// <summary>
    /// Set returns true only when the value changed, and only then is IsAnalogView, which is the
    /// inverse of this flag, re-raised.
    /// </summary>
    public bool IsDigitalView
    {
      get { return _isDigitalView; }
      set
      {
        if (Set(() => IsDigitalView, ref _isDigitalView, value))
        {
          this.RaisePropertyChanged(() => IsAnalogView);
        }
        
      }
    }

    /// <summary>
    /// True only when the coupler is a CTCL3 whose measurement features report advanced analog
    /// measurement; a null coupler or any other coupler type gives false. Controller_CouplerChanged
    /// re-raises it.
    /// </summary>
    public bool AnalogViewEnable 
    { 
      get 
      {
        return ( _controller.Coupler as CTCL3)!=null 
          ? (_controller.Coupler as CTCL3).MeasurementFeatureSupported.AdvancedAnalogMeasurementAvailable
          :false; 
      } 
    }

    
    public bool IsAnalogView 
    { 
      get 
      { 
        return !_isDigitalView; 
      } 
    }

    public bool IsSaveEnabled
    {
      get
      {
        return _isSaveEnabled;
      }
      set
      {
        if (_isSaveEnabled == value)
        {
          return;
        }
        _isSaveEnabled = value;
        RaisePropertyChanged("IsSaveEnabled");
      }
    }
    #endregion

    #region Constructors

    /// <summary>
    /// Tells the SimpleIoc container to build this view model with this constructor.
    /// </summary>
    [PreferredConstructor]
    public SimulatorPlayerViewModel(SimulatorPlayerController controller)
    {
      // The SpyAndPlay child view model is created through CrossThreadUtility.InvokeAction rather
      // than directly on the calling thread.
      CrossThreadUtility.InvokeAction(() => { SpyAndPlayViewModel = new SpyAndPlayViewModel(controller); });
      
      _model = controller.Model;
      _isDigitalView = true;
      _scenarioViewModel = new ScenarioViewModel(this);
      _scenarioStatistics = new ScenarioStatisticsViewModel(_scenarioViewModel);
      _simulatorTimming = new SimulatorTimmingViewModel();
      _simulatorTimmingCard = new SimulatorTimmingCardViewModel();
      _toolbarViewModel = new ToolbarViewModel(this);
      _controller = controller;
      // These subscriptions connect the controller's asynchronous results back to this class. They
      // are never removed, so the controller holds this instance for as long as the controller
      // itself lives.
      _controller.ActionFinished += Controller_ActionFinished;
      _controller.ConversionTerminated += Controller_ConversionTerminated;
      _controller.CouplerChanged += Controller_CouplerChanged;
      _controller.ProgressChanged += Controller_ProgressChanged;
      _controller.ScenarioLoaded += ControllerOnScenarioLoaded;
      LogMessages = new ObservableCollection<ReplayerLogMessage>();
      ConvertTraceCommand = new RelayCommand(ConvertTrace, CanExecuteConvertTrace);
      OpenScenarioCommand = new RelayCommand(OpenScenario, CanExecuteOpenScenario);
      SaveScenarioCommand = new RelayCommand(SaveScenario, CanExecuteSaveScenario);
      SaveScenarioAsCommand = new RelayCommand(SaveScenarioAs, CanExecuteSaveScenario);
      SaveScenarioAsScriptCommand = new RelayCommand(SaveScenarioAsScript, CanExecuteSaveScenario);
      StartSimulationCommand = new RelayCommand(StartSimulation, CanStartSimulation);
      StopSimulationCommand = new RelayCommand(StopSimulation, CanStopSimulation);
      LoadConfigCommand = new RelayCommand(LoadConfiguration);
      SaveConfigCommand = new RelayCommand(SaveConfiguration);
      OpenAcquisition = new RelayCommand(OnImportAcquisition);
      SaveInBankCommand = new RelayCommand(OnSaveInBank);
      SaveAsScript = new RelayCommand(OnSaveAsScript);
      NewAcquisition = new RelayCommand(OnNewAcquisition);
      // These assignments write the fields directly, so no notifications fire. The start state
      // allows convert and open only; save and start wait for a scenario.
      _isConvertTraceEnabled = true;
      _isOpenScenarioEnabled = true;
      _isSaveScenarioAsEnabled = false;
      _isSaveScenarioEnabled = false;
      _isStartSimulationEnabled = false;
      _isStopSimulationEnabled = false;
      _isFree = true;
      _isRunning = false;
      _selectedRequests = new List<IReaderRequest>();
      ProgressPercentage = 0;
      // Saving and starting become available when a ScenarioChangedMessage arrives with a scenario
      // present.
      Messenger.Default.Register<ScenarioChangedMessage>(this, OnCurrentScenarioChanged);
    }

    #endregion

    #region Privates Methods
    /// <summary>
    /// This method and the next three are null-guarded forwarders to the SpyAndPlay view model.
    /// </summary>
    private void OnNewAcquisition()
    {
      if (SpyAndPlayViewModel != null)
        SpyAndPlayViewModel.OnCaptureAcquisition();
    }

    private void OnSaveAsScript()
    {
      if (SpyAndPlayViewModel != null)
        SpyAndPlayViewModel.SaveAsScript();
    }

    private void OnSaveInBank()
    {
      if (SpyAndPlayViewModel!= null)
        SpyAndPlayViewModel.SaveInBank();
    }

    private void OnImportAcquisition()
    {
      if (SpyAndPlayViewModel != null)
        SpyAndPlayViewModel.ImportAcquisition();
    }

    /// <summary>
    /// Shows an open dialog for an XML configuration. It records the folder before loading, so the
    /// folder is kept even when the load fails. It then reloads the parameters binding and copies
    /// the model's timings into the timing editors.
    /// </summary>
    private void LoadConfiguration()
    {
      var initialDirectory = CPersistentContext.SpyAndPlayConfigDirectory;
      var openFileDialog = new VistaOpenFileDialog
      {
        DefaultExt = "xml",
        AddExtension = true,
        Filter = "Spy&Play Confifiguration file|*.xml",
        InitialDirectory = initialDirectory
      };

      if (openFileDialog.ShowDialog() == true)
      {
        try
        {
          // The wait cursor is set inside the try, and the finally block restores an arrow cursor
          // on both success and failure.
          CPersistentContext.SpyAndPlayConfigDirectory = new FileInfo(openFileDialog.FileName).Directory.FullName;
          Mouse.OverrideCursor = Cursors.Wait;
          _controller.LoadConfiguration(openFileDialog.FileName);
          this.RaisePropertyChanged("SimulatorParameters");
          SimulatorTimming.UpdateValue(_controller.Model.SimulatorTimming);
          SimulatorTimmingCard.UpdateValue(_controller.Model.SimulatorTimmingCard);
        }

        catch (Exception ex)
        {
          // Any exception raised by the load is reported under this "File not found" wording,
          // along with the exception's own message.
          MessageBoxTools.ShowModal(
            String.Format("File not found {0} : {1}", openFileDialog.FileName, ex.Message),
            "Load configuration Error");
        }
        finally
        {
          Mouse.OverrideCursor = Cursors.Arrow;
        }

       }
      
    }

   
    /// <summary>
    /// Saves the parameters and current timings to XML. The timings are also copied into
    /// CurrentScenario when one is loaded; a failed save is shown to the user.
    /// </summary>
    private void SaveConfiguration()
    {
      var initialDirectory = CPersistentContext.SpyAndPlayConfigDirectory;

      var saveFileDialog = new VistaSaveFileDialog
      {
        AddExtension = true,
        DefaultExt = "xml",
        Filter = "Spy&Play Configuration file|*.xml",
        InitialDirectory = initialDirectory
      };
      if (saveFileDialog.ShowDialog() == true)
      {
        string fileName = saveFileDialog.FileName;

        // Adds the extension when it is missing, so "setup" is saved as "setup.xml".
        if (!fileName.EndsWith(".xml"))
        {
          fileName = fileName + ".xml";
        }
        
        CPersistentContext.SpyAndPlayConfigDirectory = new FileInfo(fileName).Directory.FullName;
        // The timings are copied before the try, so the scenario keeps the edited timings even if
        // the save then throws.
        if (_controller.Model.CurrentScenario != null)
        {
          _controller.Model.CurrentScenario.TimingsReader = SimulatorTimming.GetTimingsReader();
          _controller.Model.CurrentScenario.TimingsCard = SimulatorTimmingCard.GetTimingsCard();
        }
        try
        {
          _controller.SaveConfiguration(fileName);
        }
        catch (Exception ex)
        {
          MessageBoxTools.ShowModal(
            String.Format("An error occurred while saving file {0}.\r\nMessage : {1}", fileName, ex.Message),
            "Save configuration Error");
        }
      }


    }

    /// <summary>
    /// A load requested by the controller goes through LoadScenario, so it gets the same error
    /// handling and refresh as a load the user starts.
    /// </summary>
    private void ControllerOnScenarioLoaded(object sender, LoadScenarioEventArgs loadScenarioEventArgs)
    {
      LoadScenario(loadScenarioEventArgs.LoadFileInfo);
    }

    /// <summary>
    /// Ends a trace conversion by putting the buttons back to idle and logging either success or
    /// e.LastError. It then loads the converted scenario's request count, timings and waveform
    /// settings into the editors. Only the waveform step is marshalled through CrossThreadUtility.
    /// </summary>
    private void Controller_ConversionTerminated(Object sender, ConversionTerminatedEventArgs e)
    {
      IsStartSimulationEnabled = true;
      IsStopSimulationEnabled = false;
      IsRunning = false;
      IsFree = true;
      LogMessageSeverity severity = e.Result ? LogMessageSeverity.Info : LogMessageSeverity.Error;
      String message = e.Result ? "Conversion successful" : String.Format("Conversion failed with error : {0}", e.LastError.Message);
      AddLogMessage(ReplayerLogMessage.GetLogMessage(severity, message));
      ScenarioViewModel.TotalCommands = CurrentScenario.Requests.Count;
      SimulatorTimming.InitTiming(CurrentScenario.TimingsReader);
      SimulatorTimmingCard.InitTiming(CurrentScenario.TimingsCard);
     CrossThreadUtility.InvokeAction(() =>  SimulatorParameters.InitWaveformInfo(CurrentScenario.WaveformInfo));
    }

    /// <summary>
    /// A non-null coupler makes the screen free and refreshes AnalogViewEnable; a null coupler sets
    /// IsFree to false, which disables every command gated on IsFree. The parameters are told about
    /// the coupler in both cases, including null.
    /// </summary>
    private void Controller_CouplerChanged(Object sender, EventArgs e)
    {
      if (_controller.Coupler != null)
      {
        // When card emulation is off, the flag is raised to true, EmulateCard is cleared, and the
        // flag is set back to false. The net result is EmulateCard false, the flag unchanged, and
        // two change notifications.
        if (!IsCardEmulationEnabled)
        {
          IsCardEmulationEnabled = true;
          _model.SimulatorParameters.EmulateCard = false;
          IsCardEmulationEnabled = false;
        }
        else
        {
          IsCardEmulationEnabled = true;
        }

        IsFree = true;
        RaisePropertyChanged("AnalogViewEnable");
      }
      else
      {
        IsFree = false;
      }

      SimulatorParameters.ChangeCoupler(_controller.Coupler);
      
    }

    /// <summary>
    /// Resets the log and the error count, switches the buttons to running, and copies the
    /// on-screen reader timings, waveform and card timings into the scenario. The controller then
    /// runs the scenario with the toolbar's stop-on-error choice, and Controller_ActionFinished
    /// later restores the buttons.
    /// </summary>
    public void StartSimulation()
    {
      try
      {
        LogMessages.Clear();
        ErrorRequestCount = 0;
        IsRunning = true;
        IsStartSimulationEnabled = false;
        IsStopSimulationEnabled = true;
        CurrentScenario.TimingsReader = SimulatorTimming.GetTimingsReader();
        CurrentScenario.WaveformInfo = SimulatorParameters.GetWaveformInfo();
        CurrentScenario.TimingsCard = SimulatorTimmingCard.GetTimingsCard();
        _controller.StartSimulation(ToolbarViewModel.StopOnError);
      }
      catch (Exception ex)
      {
        MessageBoxTools.ShowModal(String.Format("An error occurred during simulation.\r\nMessage : {0}", ex.Message), "Simulation Error");
        IsRunning = false;
        // A run that did not start puts the Start/Stop buttons back to idle at once; a started
        // one keeps Stop enabled until Controller_ActionFinished.
        IsStartSimulationEnabled = true;
        IsStopSimulationEnabled = false;
      }
    }

    /// <summary>
    /// Reads the field, so the command follows IsStartSimulationEnabled.
    /// </summary>
    public bool CanStartSimulation()
    {
      return _isStartSimulationEnabled;
    }

    /// <summary>
    /// Stop stays enabled when the controller reports that it did not stop the simulation.
    /// </summary>
    private void StopSimulation()
    {
      IsStopSimulationEnabled = !_controller.StopSimulation();
    }

    private bool CanStopSimulation()
    {
      return _isStopSimulationEnabled;
    }

    /// <summary>
    /// The default folder is the last-saved file's folder, otherwise
    /// CPersistentContext.ReplayerDirectory, otherwise Documents\MPManager\Replayer, which is
    /// created if needed. The chosen folder and name are persisted before saving. IsFree is false
    /// during the save, and the finally block restores it.
    /// </summary>
    private void SaveScenarioAs()
    {
      // on calcule le nom de fichier par défaut
      string directoryDefaultPath = null;
      string fileDefaultName = null;
      if (_model.CurrentScenario != null && _model.CurrentScenario.LastSavedFile != null)
      {
        directoryDefaultPath = _model.CurrentScenario.LastSavedFile.Directory.FullName;
        fileDefaultName = _model.CurrentScenario.LastSavedFile.Name;
      }

      // on prend le répertoire du fichier ouvert pour la dernière fois
      if (string.IsNullOrWhiteSpace(directoryDefaultPath))
      {
        directoryDefaultPath = CPersistentContext.ReplayerDirectory;
        if (String.IsNullOrWhiteSpace(directoryDefaultPath) || !Directory.Exists(directoryDefaultPath))
        {
          directoryDefaultPath = CreateDirectoryIfNecessary();
        }
      
      }

      var saveFileDialog = new VistaSaveFileDialog
      {
        AddExtension = true,
        DefaultExt = ".mpscenario",
        DereferenceLinks = true,
        FileName = fileDefaultName,
        Filter = String.Format(ScenarioFilesFilter, ".mpscenario"),
        FilterIndex = 0,
        InitialDirectory = directoryDefaultPath,
        OverwritePrompt = true,
        Title = SaveScenarioTitle,
        ValidateNames = true
      };

      // on affiche la boite de dialogue
      bool? dialogResult = saveFileDialog.ShowDialog();
      if ((dialogResult ?? false))
      {
        // on sauvegarde le répertoire parent du fichier pour une prochaine ouverture
        FileInfo selectedFile = new FileInfo(saveFileDialog.FileName);
        CPersistentContext.ReplayerDirectory = selectedFile.Directory.FullName;
        CPersistentContext.ReplayerFileName = selectedFile.Name;
        CPersistentContext.Save();
        
        IsFree = false;
        try
        {
          // Stores the trace file name shown in the scenario view in the scenario before the
          // controller writes it out.
          _model.CurrentScenario.TracePath = ScenarioViewModel.FilePath;
          _controller.SaveScenario(selectedFile);
          // The displayed scenario file name changes only when the save succeeds.
          ScenarioViewModel.ScenarioFilePath = selectedFile.Name;
        }
        catch (Exception ex)
        {
          MessageBoxTools.ShowModal(String.Format("An error occurred while saving file.\r\nMessage : {0}", ex.Message), "Save File Error");
        }
        finally
        {
          IsFree = true;
        }
      }
    }
    

    /// <summary>
    /// A scenario that has never been saved has no LastSavedFile, so it goes through the Save As
    /// dialog. The command's CanExecuteSaveScenario, and the null tests in OpenScenario and
    /// ConvertTrace, ensure a scenario exists before this runs.
    /// </summary>
    private void SaveScenario()
    {
      if (_model.CurrentScenario.LastSavedFile == null)
      {
        SaveScenarioAs();
      }
      else
      {

        IsFree = false;
        try
        {
          _model.CurrentScenario.TracePath = ScenarioViewModel.FilePath;
          _controller.SaveScenario();
        }
        catch (Exception ex)
        {
          MessageBoxTools.ShowModal(String.Format("An error occurred while saving file.\r\nMessage : {0}", ex.Message), "Save File Error");
        }
        finally
        {
          IsFree = true;
        }
      }

    }

    /// <summary>
    /// The default script name is the last-saved file name without its last extension, plus a
    /// suffix for the emulation mode. "Test.mpscenario" with EmulateCard on gives
    /// "Test_Card.mpscript"; an unsaved scenario in reader mode gives "Scenario_Reader.mpscript".
    /// </summary>
    private void SaveScenarioAsScript()
    {
      string fileName = "Scenario";

      if (_model.CurrentScenario.LastSavedFile != null)
      {
        fileName = _model.CurrentScenario.LastSavedFile.Name;
        fileName = fileName.Substring(0, fileName.LastIndexOf(".", StringComparison.Ordinal));
      }
      fileName = fileName + (_model.SimulatorParameters.EmulateCard ? "_Card" : "_Reader");

      string defaultFileName = String.Format("{0}{1}", fileName, ".mpscript");
      string directoryDefaultPath = CPersistentContext.ScriptDirectory;
      // Scripts have their own remembered folder and fall back to Documents rather than to the
      // Replayer folder.
      if (String.IsNullOrWhiteSpace(directoryDefaultPath) || !Directory.Exists(directoryDefaultPath))
      {
        directoryDefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }

      var saveFileDialog = new VistaSaveFileDialog
      {
        AddExtension = true,
        DefaultExt = ".mpscript",
        DereferenceLinks = true,
        FileName = defaultFileName,
        Filter = String.Format(MPScriptFilesFilter, ".mpscript"),
        FilterIndex = 0,
        InitialDirectory = directoryDefaultPath,
        OverwritePrompt = true,
        Title = SaveScenarioAsScriptTitle,
        ValidateNames = true
      };

      bool? dialogResult = saveFileDialog.ShowDialog();
      if (!(dialogResult ?? false))
      {
        return;
      }

      // on sauvegarde le répertoire parent du fichier pour une prochaine ouverture
      FileInfo selectedFile = new FileInfo(saveFileDialog.FileName);
      CPersistentContext.ScriptDirectory = selectedFile.Directory.FullName;
      CPersistentContext.Save();
      IsFree = false;
      // Stays true only if generation succeeds, so the offer to open the script appears only after
      // a successful save.
      var success = true;
      try
      {
        _controller.SaveScenarioAsScript(selectedFile);

        // The recent-files list is created the first time it is needed, and a new entry is
        // persisted together with the context.
        if (CPersistentContext.ScriptRecentFiles == null)
        {
          CPersistentContext.ScriptRecentFiles = new StringCollection();
        }
        CPersistentContext.ScriptRecentFiles.Add(selectedFile.FullName);
        CPersistentContext.Save();
      
        
      }
      catch (Exception ex)
      {
        
        MessageBoxTools.ShowModal(String.Format("An error occurred while saving script file.\r\nMessage : {0}", ex.Message), "Script Generation Error");
        CFileTools.TraceError(ex);
        success = false;
      }
      finally
      {
        IsFree = true;
      }

      if (success)
      {
        MessageBoxResult msgRes = MessageBoxTools.ShowModal(String.Format(OpenScriptDialogMessage, selectedFile.Name),"Open Script", EModalMessageBoxButton.YesNo,MessageBoxImage.Question);

        if (msgRes == MessageBoxResult.Yes)
        {
          // Opening the script is requested through the Messenger rather than handled here.
          Messenger.Default.Send(new MPModel.Messages.Common.OpenFileMessage(selectedFile));
        }
      }

    }


    /// <summary>
    /// Shared by Save, Save As and Save As Script; it needs a free screen and a loaded scenario.
    /// </summary>
    private Boolean CanExecuteSaveScenario()
    {
      return IsFree && _controller != null && _model.CurrentScenario != null;
    }

    /// <summary>
    /// When there are unsaved changes, Cancel stops the open, while Yes runs SaveScenario and then
    /// continues to the open dialog whatever that save did, including a cancelled Save As dialog.
    /// </summary>
    private void OpenScenario()
    {
      if (_model.CurrentScenario != null && _model.CurrentScenario.HasChanges)
      {
        MessageBoxResult res = MessageBoxTools.ShowModal("The current scenario has changed.\r\nDo you wish to save it before ?", "Close Confirmation", EModalMessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
        if (res == MessageBoxResult.Cancel)
        {
          return;
        }
        if (res == MessageBoxResult.Yes)
        {
          SaveScenario();
        }
      }


      // on prend le répertoire du fichier ouvert en dernier 
      string directoryDefaultPath =  CPersistentContext.ReplayerDirectory;
      if (String.IsNullOrWhiteSpace(directoryDefaultPath) || !Directory.Exists(directoryDefaultPath))
      {
        // si le répertoire n'existe plus alors on le cré
        directoryDefaultPath = CreateDirectoryIfNecessary();
      }

      // Preselects the file opened last time in the dialog.
      string fileDefaultName = CPersistentContext.ReplayerFileName;
      var openFileDialog = new VistaOpenFileDialog
      {
        AddExtension = true,
        CheckFileExists = true,
        DefaultExt = ".mpscenario",
        DereferenceLinks = true,
        FileName = fileDefaultName,
        Filter = String.Format(ScenarioFilesFilter, ".mpscenario"),
        FilterIndex = 0,
        InitialDirectory = directoryDefaultPath,
        Multiselect = false,
        Title = LoadScenarioTitle,
        ValidateNames = true
      };
      bool? dialogResult = openFileDialog.ShowDialog();
      if (!(dialogResult ?? false))
      {
        return;
      }

      // on sauvegarde le répertoire parent du fichier pour une prochaine ouverture
      FileInfo selectedFile = new FileInfo(openFileDialog.FileName);
      CPersistentContext.ReplayerDirectory = selectedFile.Directory.FullName;
      CPersistentContext.ReplayerFileName = selectedFile.Name;
      CPersistentContext.Save();

      // Set before loading; LoadScenario's finally block sets it back to true.
      IsFree = false;

      // Outside server mode, a load error is shown but not rethrown, so the lines after this call
      // still run on whatever scenario is current, if there is one.
      LoadScenario(selectedFile);

      // Copies the trace path stored in the loaded scenario back to the scenario view and enables
      // saving.
      if (_model.CurrentScenario != null)
      {
        ScenarioViewModel.FilePath = _model.CurrentScenario.TracePath;
        IsSaveEnabled = true;
      }

    }

    /// <summary>
    /// Loads a scenario file and then refreshes the command table, timings and waveform settings.
    /// In server-connect mode errors are rethrown for the caller to handle; otherwise they are
    /// shown in a dialog and the current scenario, unchanged, is not refreshed.
    /// </summary>
    public void LoadScenario(FileInfo loadFileInfo)
    {
      try
      {
        _controller.LoadScenario(loadFileInfo);
        ScenarioViewModel.ScenarioFilePath = loadFileInfo.Name;
      }
      catch (Exception ex)
      {
        if (CPersistentContext.IsConnectServerMode)
        {
          throw;
        }
        MessageBoxTools.ShowModal(
          String.Format("An error occurred while loading file.\r\nMessage : {0}", ex.Message),
          "Load File Error");
        return;
      }
      finally
      {
        // The finally block runs on success, on the early return and on the rethrow, so IsFree is
        // restored on every path.
        IsFree = true;
      }

        // on initialise le tableau des commandes replay-ées
      SetCommandLines();

        // on initialise les timings reader et les timings cards
      SimulatorTimming.InitTiming(CurrentScenario.TimingsReader);
      SimulatorTimmingCard.InitTiming(CurrentScenario.TimingsCard);
 
        // on initialise les parametres de la simulation
      SimulatorParameters.InitWaveformInfo(CurrentScenario.WaveformInfo);
    }

    /// <summary>
    /// Recomputes the request indexes and line data before TotalCommands reads the request count.
    /// </summary>
    public void SetCommandLines()
    {
      CurrentScenario.UpdateIndexes();
      CurrentScenario.UpdateLine();
      ScenarioViewModel.TotalCommands = CurrentScenario.Requests.Count;
    }


    /// <summary>
    /// Clears IsSelected on every request in the scenario; the SelectedRequests list is left as it
    /// is.
    /// </summary>
    public void DeselectRequests()
    {
      foreach (var request in CurrentScenario.Requests)
      {
        request.IsSelected = false;
      }

    }

    private Boolean CanExecuteOpenScenario()
    {
      return IsFree;
    }

    /// <summary>
    /// Prompts about unsaved changes the same way OpenScenario does, but uses its own remembered
    /// trace folder and file. It starts the controller's conversion, which finishes in
    /// Controller_ConversionTerminated.
    /// </summary>
    private void ConvertTrace()
    {
      if (_model.CurrentScenario != null && _model.CurrentScenario.HasChanges)
      {
        MessageBoxResult res = MessageBoxTools.ShowModal(ScenarioDeletionConfirmationMessage, ScenarioDeletionConfirmationTitle, EModalMessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
        switch (res)
        {
          case MessageBoxResult.Cancel:
            return;

          case MessageBoxResult.Yes:
            SaveScenario();
            break;
        }
      }


      string fileDefaultName = CPersistentContext.ReplayerTraceFileName;
      string directoryDefaultPath = CPersistentContext.ReplayerTraceDirectory;
      // on prend le répertoire du fichier ouvert en dernier 
      if (String.IsNullOrWhiteSpace(directoryDefaultPath) || !Directory.Exists(directoryDefaultPath))
      {
        // si le répertoire n'existe plus alors on le cré
        directoryDefaultPath = CreateDirectoryIfNecessary();
      }


      var openFileDialog = new VistaOpenFileDialog
      {
        AddExtension = true,
        CheckFileExists = true,
        DefaultExt = ".mplog",
        DereferenceLinks = true,
        FileName = fileDefaultName,
        Filter = String.Format(MPLogFilesFilter, ".mplog"),
        FilterIndex = 0,
        InitialDirectory = directoryDefaultPath,
        Multiselect = false,
        Title = LoadTraceTitle,
        ValidateNames = true
      };
      bool? dialogResult = openFileDialog.ShowDialog();
      if (!(dialogResult ?? false))
      {
        return;
      }

      // on sauvegarde le répertoire parent du fichier pour une prochaine ouverture
      FileInfo selectedFile = new FileInfo(openFileDialog.FileName);
      CPersistentContext.ReplayerTraceDirectory = selectedFile.Directory.FullName;
      CPersistentContext.ReplayerTraceFileName = selectedFile.Name;
      CPersistentContext.Save();
      ScenarioViewModel.FilePath = selectedFile.Name;
      // The converted scenario has no scenario file yet, so the displayed scenario file name is
      // emptied while the trace name is shown.
      ScenarioViewModel.ScenarioFilePath = String.Empty;
      // On success IsFree stays false until Controller_ConversionTerminated sets it true; a
      // reported error restores it right away.
      IsFree = false;
      try
      {
        _controller.ConvertTrace(selectedFile, false);
      }
      catch (Exception ex)
      {
        if (CPersistentContext.IsConnectServerMode)
        {
          // In server-connect mode the exception propagates and the lines below are skipped.
          throw;
        }
        MessageBoxTools.ShowModal(String.Format("An error occurred while loading trace.\r\nMessage : {0}", ex.Message), "Load Trace Error");
        IsFree = true;
      }

      // Reached after a shown error as well as after a successful start of the conversion.
      IsSaveEnabled = true;
    
    }

    private Boolean CanExecuteConvertTrace()
    {
      return IsFree;
    }
    #endregion

    #region Overrides of SimulatorViewModel

    /// <summary>
    /// With a scenario present, enables saving, save-as and start, marks the screen free, and
    /// subscribes to the scenario's Changed event so the title refreshes. A null scenario leaves
    /// the flags as they were and only raises the two notifications.
    /// </summary>
    protected virtual void OnCurrentScenarioChanged(ScenarioChangedMessage message)
    {
      if (_model.CurrentScenario != null)
      {
        IsSaveScenarioEnabled = true;
        IsSaveScenarioAsEnabled = true;
        IsFree = true;
        IsStartSimulationEnabled = true;
        // on met en place l'altération 
        _model.CurrentScenario.Changed += CurrentScenario_Changed;
      }
      RaisePropertyChanged("CurrentScenario");
      RaisePropertyChanged("ScenarioFullPath");
    }

    private void CurrentScenario_Changed(Object sender, EventArgs e)
    {
      RaisePropertyChanged("ScenarioFullPath");
    }

    private void Controller_ProgressChanged(Object sender, ProgressChangedEventArgs<ReplayerLogMessage> e)
    {
      ReportProgressChange(e.ProgressPercentage, e.Value);
    }

    /// <summary>
    /// Puts the buttons back to idle and logs one line per result. ResultId counts from zero, so
    /// result 0 is logged as "Simulation #1 completed". The replay statistics accumulate across
    /// runs rather than being reset.
    /// </summary>
    private void Controller_ActionFinished(Object sender, SimulationResultEventArgs e)
    {
      IsStartSimulationEnabled = true;
      IsStopSimulationEnabled = false;
      IsRunning = false;
      IsFree = true;
      foreach (ExecutionResult result in e.Results)
      {
        LogMessageSeverity severity = result.Result ? LogMessageSeverity.Info : LogMessageSeverity.Error;
        String message = result.Result ? String.Format("Simulation #{0} completed ", result.ResultId + 1) : String.Format("Simulation #{0} completed with error : {1}", result.ResultId + 1, result.Error.Message);
        AddLogMessage(ReplayerLogMessage.GetLogMessage(severity, message));
      }

      ScenarioViewModel.ReplayedCommands = CurrentScenario.Requests.Count - ErrorRequestCount;
      _scenarioStatistics.ReplaysCount += CurrentScenario.Requests.Count;
      _scenarioStatistics.FailedReplaysCount += ErrorRequestCount;
    }


    /// <summary>
    /// Posts the percentage to the dispatcher, but updates ErrorRequestCount immediately on the
    /// calling thread. Every severity other than Info counts as one error.
    /// </summary>
    private void ReportProgressChange(Int32 progressPercentage, ReplayerLogMessage message)
    {
      if (Application.Current != null)
      {
        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
         {
           ProgressPercentage = progressPercentage;
         }));
      }

      if (message != null)
        
      {
        AddLogMessage(message);
        if (message.Severity != LogMessageSeverity.Info)
        {
          ErrorRequestCount += 1;
        }
      }
    }

    
    #endregion

    #region private methods

    /// <summary>
    /// An Info message is split on "&lt;--" with empty pieces dropped, and each piece becomes its
    /// own info entry: "A&lt;--B&lt;--" produces "A" and "B". Other messages are added whole.
    /// Nothing is added when there is no WPF application.
    /// </summary>
    private void AddLogMessage(ReplayerLogMessage message)
    {
      if (message.Severity == LogMessageSeverity.Info)
      {

        string[] messageDelimiter = new String[] { PatternAnswer};

        // Le message est splité eu un tablau, car on trouve parfois plus d'un <-- dans message.Message
        // Et sinon les lignes se suivent sans être espacées
        String[] strArray = message.Message.Split(messageDelimiter, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0 ; i < strArray.Length ; i++ )
        {
          if (Application.Current != null)
          {
            // Each posted action needs its own copy of the index. A for loop has a single i, so a
            // lambda that captured i would read its final value, Length, once the dispatcher ran
            // it.
            var j = i;
              Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                { LogMessages.Add(ReplayerLogMessage.GetInfoLogMessage(strArray[j])); }));
          }
        }
      }
      else
      {
        if (Application.Current != null)
        {
          Application.Current.Dispatcher.BeginInvoke((Action)(() => LogMessages.Add(message)));
        }

      }
    }
   

    /// <summary>
    /// Builds Documents\MPManager\Replayer, creates it when it is absent, and returns the full
    /// path. SaveScenarioAs, OpenScenario and ConvertTrace use it when no valid remembered folder
    /// exists.
    /// </summary>
    private static String CreateDirectoryIfNecessary()
    {
      var directoryInfo = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MPManager", "Replayer"));
      if (!directoryInfo.Exists)
      {
          directoryInfo.Create();
      }

      return directoryInfo.FullName;
    }


    #endregion

  }
}
