/*
 * Holds the replay options bound by the UI and keeps them in step with CPersistentContext. The
 * default constructor loads the persisted options, then subscribes to its own PropertyChanged so
 * that each change a setter notifies calls Save. Save writes the persisted fields back and calls
 * CPersistentContext.Save(). Most setters skip equal values, so assigning an unchanged value
 * neither notifies nor saves. BeginFilter and EndFilter also raise FilterChanged, and
 * ChangeCoupler decides whether the analog option is shown.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.CommandWpf;
using CommonServiceLocator;
using MPModel.Resources;
using MPModel.Tools.Wpf;
using MPReplay.Business;
using System.Xml.Serialization;
using MPSDK.SignalGeneration;
using MPSimulator.Annotations;
using MPSimulator.ViewModels.Waveform;
using MPSimulator.Views.Waveform;

namespace MPSimulator.Business
{
	public class ReplayerParameters : INotifyPropertyChanged,ISimulatorParameters
	{
		#region Fields

		/// <summary>
		/// Bounds for RepeatCount, exposed through MinRepeatCount and MaxRepeatCount; the
		/// RepeatCount setter itself does not check them.
		/// </summary>
		private const int MinLoopCount = 1;
		private const int MaxLoopCount = 10;
		/// <summary>
		/// Millisecond bounds for ExecutionTimeout, exposed through MinExecutionTimeout and
		/// MaxExecutionTimeout.
		/// </summary>
		private const long MinExecutionTimeoutMs = 10;
		private const long MaxExecutionTimeoutMs = 10000;
		private bool _emulateCard = false;
		private bool _useDeterministicMode = false;
		private bool _launchSpy = false;
		private bool _repeatExecution = false;
		private long _executionTimeout = 0;
		private int _repeatCount = 1;
		private bool _useDynamicUID = false;
		/// <summary>
		/// Not loaded from or written to CPersistentContext, so each instance starts at true.
		/// </summary>
		private bool _isCardEmulationEnabled = true;
		private bool _beginFilter = false;
		private bool _endFilter = false;
		/// <summary>
		/// Copied by SetAllValue but not written by Save, so it starts at 0 in each new instance.
		/// </summary>
		private int _expectedErrorCode = 0;
		private bool _addFdtToScript = false;
        /// <summary>
        /// Set by ChangeCoupler and by the test constructor; not persisted.
        /// </summary>
        private bool _spyNPlayAnalogVisible = false;
        private bool _getTraceTiming = false;
        private bool _emvDecoding = false;

		#endregion

		//############################################################################################
		#region Properties

		public bool EmulateCard
		{
			get { return _emulateCard; }
			set
			{
				if (value == _emulateCard) return;
				_emulateCard = value;
				// Turning card emulation on forces deterministic mode on, so EmulateCard implies
				// UseDeterministicMode; turning it off leaves deterministic mode as it is.
				if(value)
				{
					UseDeterministicMode = true;
				}
				OnPropertyChanged();
				// IsReaderAndDetermist is derived from _emulateCard, so its bindings must be
				// notified as well.
				OnPropertyChanged(nameof(IsReaderAndDetermist));
			}
		}
        public bool GetTraceTiming
        {
            get { return _getTraceTiming; }
            set
            {
                // This setter has no equality check, so it notifies, and therefore saves, even
                // when the value is unchanged.
                _getTraceTiming = value;
                OnPropertyChanged();
            }
        }
        
		public bool UseDynamicUID
		{
			get { return _useDynamicUID; }
			set
			{
				if (value == _useDynamicUID) return;
				_useDynamicUID = value;
				OnPropertyChanged();
			}
		}
		public bool UseDeterministicMode
		{
			get { return _useDeterministicMode; }
			set
			{
				if (value == _useDeterministicMode) return;
				_useDeterministicMode = value;
				OnPropertyChanged();
				OnPropertyChanged(nameof(IsReaderAndDetermist));
			}
		}
		public bool LaunchSpy
		{
			get { return _launchSpy; }
			set
			{
				if (value == _launchSpy) return;
				_launchSpy = value;
				OnPropertyChanged();
			}
		}
		public bool RepeatExecution
		{
			get { return _repeatExecution; }
			set
			{
				if (value == _repeatExecution) return;
				_repeatExecution = value;
				OnPropertyChanged();
			}
		}
		public bool BeginFilter
		{
			get { return _beginFilter; }
			set
			{
				if (value == _beginFilter) return;
				_beginFilter = value;
				// FilterChanged is raised before PropertyChanged, so filter listeners run before
				// the change is saved.
				OnFilterChanged();
				OnPropertyChanged();
			}
		}
		public bool EndFilter
		{
			get { return _endFilter; }
			set
			{
				if (value == _endFilter) return;
				_endFilter = value;
				OnFilterChanged();
				OnPropertyChanged();
			}
		}
		public bool AddFdtToScript
		{
			get { return _addFdtToScript; }
			set
			{
				if (value == _addFdtToScript) return;
				_addFdtToScript = value;
				OnPropertyChanged();
			}
        }

        public bool EmvDecoding
        {
            get { return _emvDecoding; }
            set
            {
                if (value == _emvDecoding) return;
                _emvDecoding = value;
                OnPropertyChanged();
            }
        }

		public int ExpectedErrorCode
		{
			get { return _expectedErrorCode; }
			set
			{
				if (value == _expectedErrorCode) return;
				_expectedErrorCode = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// XmlIgnore keeps this read-only constant out of XML serialization; the same holds for the
		/// other derived members marked below.
		/// </summary>
		[XmlIgnore]
		public int MinRepeatCount
		{
			get { return MinLoopCount; }
		}

		public int RepeatCount
		{
			get { return _repeatCount; }
			set
			{
				if (value == _repeatCount) return;
				_repeatCount = value;
				OnPropertyChanged();
			}
		}

		[XmlIgnore]
		public int MaxRepeatCount
		{
			get { return MaxLoopCount; }
		}

		[XmlIgnore]
		public long MinExecutionTimeout
		{
			get { return MinExecutionTimeoutMs; }
		}

		public long ExecutionTimeout
		{
			get { return _executionTimeout; }
			set
			{
				if (value == _executionTimeout) return;
				_executionTimeout = value;
				OnPropertyChanged();
			}
		}

		[XmlIgnore]
		public long MaxExecutionTimeout
		{
			get { return MaxExecutionTimeoutMs; }
		}

		public bool IsCardEmulationEnabled
		{
			get { return _isCardEmulationEnabled; }
			set
			{
				if (value == _isCardEmulationEnabled) return;
				_isCardEmulationEnabled = value;
				OnPropertyChanged();
			}
		}

		[XmlIgnore]
		public bool IsReaderAndDetermist
		{
            // True only in reader mode with deterministic mode on: EmulateCard false and
            // UseDeterministicMode true gives true, and switching EmulateCard on then gives false.
            get { return !_emulateCard && _useDeterministicMode; }
		}

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler FilterChanged;

		protected void OnFilterChanged()
		{
			var handler = FilterChanged;
			if (handler != null) handler(this, System.EventArgs.Empty);
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Fills the backing fields directly from CPersistentContext, so loading raises no
		/// notification and causes no save.
		/// </summary>
		public ReplayerParameters()
		{
			_emulateCard = CPersistentContext.ReplayerEmulateCard;
			_isCardEmulationEnabled = true;//default
			_useDynamicUID = CPersistentContext.ReplayerDynamicUid;
			_launchSpy = CPersistentContext.ReplayerLaunchSpy;
			_useDeterministicMode = CPersistentContext.ReplayerUseDeterministicMode;
			_executionTimeout = CPersistentContext.ReplayerExecutionTimeout;
			_repeatExecution = CPersistentContext.ReplayerRepeatExecution;
			_repeatCount = CPersistentContext.ReplayerLoopCount;
			_beginFilter = CPersistentContext.ReplayerBeginFilter;
			_addFdtToScript = CPersistentContext.ReplayerAddFdt;
		    _emvDecoding = CPersistentContext.ReplayerEmvDecoding;
			_endFilter = CPersistentContext.ReplayerEndFilter;
            _getTraceTiming = CPersistentContext.ReplayerGetTraceTiming;

			// Applies the emulation rule to loaded values: a persisted EmulateCard true with
			// deterministic mode false loads as false.
			if (!_useDeterministicMode) _emulateCard = false;
			// Subscribed only after loading, so from here on every notified property change
			// rewrites all persisted options.
			PropertyChanged += ReplayerParameters_PropertyChanged;
			WaveformFindCommand = new RelayCommand(OnWaveformFind);
		}
		/// <summary>
		/// Uses fixed values instead of reading CPersistentContext. It sets up neither the Save
		/// subscription nor WaveformFindCommand, so changes on this instance are not persisted and
		/// the command stays null.
		/// </summary>
		public ReplayerParameters(bool test)
		{
			_emulateCard = false;
			_isCardEmulationEnabled = true;//default
			_useDynamicUID = false;
			_launchSpy = false;
			_useDeterministicMode = false;
			_executionTimeout = 100;
			_repeatExecution = false;
			_repeatCount = 1;
			_beginFilter = true;
			_addFdtToScript = false;
			_endFilter = false;
			// Goes through the setter, but no PropertyChanged handler is attached yet, so nothing
			// is saved.
			GetTraceTiming = true;
            _spyNPlayAnalogVisible = true;
            _emvDecoding = false;

			if (!_useDeterministicMode) _emulateCard = false;
		}

		/// <summary>
		/// set all value from other ReplayerParameters.
		/// </summary>
		/// <param name="param">input object</param>
		public void SetAllValue(ReplayerParameters param)
		{
			// Each assignment goes through a setter, so every changed value notifies and triggers
			// its own Save. EmulateCard is copied first; when it is true it forces deterministic
			// mode on, and the next assignments then set deterministic mode to the source's value.
			EmulateCard = param.EmulateCard;
			UseDynamicUID = param.UseDynamicUID;
			LaunchSpy = param.LaunchSpy;
			UseDeterministicMode = param.UseDeterministicMode;
			ExecutionTimeout = param.ExecutionTimeout;
			RepeatExecution = param.RepeatExecution;
			RepeatCount = param.RepeatCount;
			BeginFilter = param.BeginFilter;
			AddFdtToScript = param.AddFdtToScript;
			ExpectedErrorCode = param.ExpectedErrorCode;
		    EmvDecoding = param.EmvDecoding;
			EndFilter = param.EndFilter;
			GetTraceTiming = param.GetTraceTiming;
		}
		#endregion
		/// <summary>
		/// Resolves the waveform view model from the service locator and shows it in a new
		/// WaveformReplayerView as a modal dialog.
		/// </summary>
		private void OnWaveformFind()
		{
			var viewmodel = ServiceLocator.Current.GetInstance<WaveformReplayerViewModel>();
			var window = new WaveformReplayerView() {DataContext = viewmodel};
			
			ModalDialogTools.ShowModal(window);
		}

		[XmlIgnore]
		public RelayCommand WaveformFindCommand { get; private set; }

		[XmlIgnore]
		public bool SpyNPlayAnalogVisible
		{
			get { return _spyNPlayAnalogVisible; }
			set
			{
				_spyNPlayAnalogVisible = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Ignores which property changed, so any notification, including the derived
		/// IsReaderAndDetermist, rewrites all persisted options.
		/// </summary>
		private void ReplayerParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Save();
		}

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
		/// <summary>
		/// Writes the persisted fields straight from the backing fields, then asks
		/// CPersistentContext to store them. ExpectedErrorCode, IsCardEmulationEnabled and
		/// SpyNPlayAnalogVisible are not written.
		/// </summary>
		public void Save()
		{
			CPersistentContext.ReplayerEmulateCard = _emulateCard;
			CPersistentContext.ReplayerDynamicUid = _useDynamicUID;
			CPersistentContext.ReplayerLaunchSpy = _launchSpy;
			CPersistentContext.ReplayerUseDeterministicMode = _useDeterministicMode;
			CPersistentContext.ReplayerExecutionTimeout = _executionTimeout;
			CPersistentContext.ReplayerLoopCount = _repeatCount;
			CPersistentContext.ReplayerRepeatExecution = _repeatExecution;
			CPersistentContext.ReplayerBeginFilter = _beginFilter;
			CPersistentContext.ReplayerAddFdt = _addFdtToScript;
			CPersistentContext.ReplayerEndFilter = _endFilter;
            CPersistentContext.ReplayerGetTraceTiming = _getTraceTiming;
		    CPersistentContext.ReplayerEmvDecoding = _emvDecoding;
			CPersistentContext.Save();
		}
		public WaveShapeReturn GetWaveformInfo()
		{
            WaveShapeReturn shape = null;
            return shape;
		}
		public void InitWaveformInfo(WaveShapeReturn waveformInfo)
		{
            ServiceLocator.Current.GetInstance<WaveformReplayerViewModel>();
		}

        public void ChangeCoupler(MPSDK.ICoupler coupler)
        {
            // Only a contactless coupler whose measurement features report advanced analog
            // measurement shows the analog option; a null coupler or any other coupler type hides
            // it.
            var cplr = coupler as MPSDK.Coupler.CouplerType.CouplerContactless;
            if (cplr == null ||
                !cplr.MeasurementFeatureSupported.AdvancedAnalogMeasurementAvailable)
                SpyNPlayAnalogVisible = false;
            else
                SpyNPlayAnalogVisible = true;
        }
    }
}
