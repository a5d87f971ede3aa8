// Stand-in for the maker's SignalComponentModules library (ModulationFinder.AutomaticModulationFinder): the search for
// the waveshape whose generated signal shows the modulation of a target (the Consigne).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MP300Modules;
using SignalProcessing.EstimatorFunctions;
using SignalProcessing.ObjectModel;
using SignalProcessing.Tools.ObjectModel;

namespace SignalComponentModules.ModulationFinder.AutomaticModulationFinder
{
    /// <summary>
    /// Plays a waveshape (GetSignal, written by the derived class for its instrument), cuts the signal at Offset,
    /// measures it, and adjusts the waveshape until the measure matches the Consigne's modulation.
    /// </summary>
    public abstract class AutomaticModulationFinder
    {
        /// <summary>
        /// Ten samples a carrier period, used when no Consigne gives the rate.
        /// </summary>
        private const int DefaultSamplingRate = 135600000;

        private readonly AutomaticModulationFinderParameters _parameters;
        private int _samplingRate;
        private int _offset;

        protected AutomaticModulationFinder(AutomaticModulationFinderParameters parameters)
        {
            _parameters = parameters;
            Waveshape consigne = parameters.Consigne;
            _samplingRate = consigne != null && consigne.SignalSamplingRate > 0 ? (int)consigne.SignalSamplingRate : DefaultSamplingRate;
        }

        public AutomaticModulationFinderParameters Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// Samples per second of the waveshapes played and of the signals captured (the Consigne's rate).
        /// </summary>
        public int SamplingRate
        {
            get
            {
                return _samplingRate;
            }
            set
            {
                _samplingRate = value;
            }
        }

        /// <summary>
        /// Samples cut from the start of each captured signal before it is measured.
        /// </summary>
        protected virtual int Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        /// <summary>
        /// Plays the pulse (falling edge, pause of pauseTime seconds, rising edge) and returns the envelope captured.
        /// </summary>
        public abstract Signal GetSignal(double pauseTime, List<int> fallingPoints, List<int> risingPoints);

        public AModulation AnalyzeTypeA(Signal signal)
        {
            return (AModulation)Analyze(signal, EModulationType.A);
        }

        public BModulation AnalyzeTypeB(Signal signal)
        {
            return (BModulation)Analyze(signal, EModulationType.B);
        }

        public BModulation AnalyzeTypeF(Signal signal)
        {
            return (BModulation)Analyze(signal, EModulationType.F);
        }

        public VicinityModulation AnalyzeTypeVicinity(Signal signal)
        {
            return (VicinityModulation)Analyze(signal, EModulationType.VICINITY);
        }

        /// <summary>
        /// Starting from the Consigne, plays and measures up to IterationMaximum waveshapes (at least one), each time
        /// moving the pause time by the pause length still missing and the bottom level by the depth still missing,
        /// until CheckModulation(measured, Consigne.Modulation, ErrorMaximum) holds. Stops early when the token is
        /// cancelled. Returns the last waveshape played, its signal and its measure.
        /// </summary>
        public AutomaticModulationResult StartResearch()
        {
            Waveshape shape = Consigne().Copy();
            AutomaticModulationResult result = null;
            for (int i = 0; i < Math.Max(1, _parameters.IterationMaximum) && !_parameters.Token.IsCancellationRequested; i++)
            {
                result = Play(shape);
                if (_parameters.CheckModulation != null && _parameters.CheckModulation(result.Modulation, Consigne().Modulation, _parameters.ErrorMaximum))
                {
                    break;
                }
                shape = Adjust(shape, (Modulation)result.Modulation, true);
            }
            if (result == null)
            {
                throw new OperationCanceledException(_parameters.Token);
            }
            return result;
        }

        /// <summary>
        /// Moves only the pause time of the result's waveshape, replaying it up to IterationMaximum times, until the
        /// measured pause is within ErrorMaximum per cent of the Consigne's. Returns the last result.
        /// </summary>
        public AutomaticModulationResult AdjustPauseTime(AutomaticModulationResult result)
        {
            double target = ((Modulation)Consigne().Modulation).PauseDuration;
            for (int i = 0; i < _parameters.IterationMaximum && !_parameters.Token.IsCancellationRequested; i++)
            {
                double pause = ((Modulation)result.Modulation).PauseDuration;
                if (target == 0 || Math.Abs(pause - target) / target * 100 <= _parameters.ErrorMaximum)
                {
                    break;
                }
                result = Play(Adjust(result.Waveshape, (Modulation)result.Modulation, false));
            }
            return result;
        }

        private Waveshape Consigne()
        {
            if (_parameters.Consigne == null || !(_parameters.Consigne.Modulation is Modulation))
            {
                throw new InvalidOperationException("The Consigne and its modulation are needed for the research.");
            }
            return _parameters.Consigne;
        }

        private IModulation Analyze(Signal signal, EModulationType type)
        {
            return WaveformEstimator.AnalyzeSignal(signal.Points, new SignalAnalyzerTransformation
            {
                CardType = type,
                DataRate = _parameters.DataRate,
                SamplingRate = (int)signal.Characteristics.SamplingRate
            });
        }

        /// <summary>
        /// GetSignal, the cut at Offset and the measure, tried again up to RetryMaximum times when they throw.
        /// </summary>
        private AutomaticModulationResult Play(Waveshape shape)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Signal signal = GetSignal(shape.PauseTime, shape.FallingEdge, shape.RisingEdge);
                    int offset = Offset;
                    if (offset > 0 && offset < signal.Points.Count)
                    {
                        signal.Points = signal.Points.Skip(offset).ToList();
                    }
                    return new AutomaticModulationResult { Signal = signal, Modulation = Analyze(signal, _parameters.ModulationType), Waveshape = shape };
                }
                catch (Exception) when (attempt < _parameters.RetryMaximum && !_parameters.Token.IsCancellationRequested)
                {
                }
            }
        }

        /// <summary>
        /// The next waveshape: the pause time moved by the pause length missing; with depth, the edges rescaled between
        /// 1000 and a bottom level moved by the missing V2 / V1 (in thousandths, kept within 0 to 990).
        /// </summary>
        private Waveshape Adjust(Waveshape shape, Modulation measured, bool depth)
        {
            var wanted = (Modulation)Consigne().Modulation;
            Waveshape next = shape.Copy();
            next.PauseTime = Math.Max(0, shape.PauseTime + wanted.PauseDuration - measured.PauseDuration);
            if (depth && shape.FallingEdge.Count > 0 && measured.V1 > 0 && wanted.V1 > 0)
            {
                int bottom = shape.FallingEdge.Min();
                int newBottom = Math.Max(0, Math.Min(990, bottom + (int)Math.Round(1000 * (wanted.V2 / wanted.V1 - measured.V2 / measured.V1))));
                next.FallingEdge = Rescale(shape.FallingEdge, newBottom);
                next.RisingEdge = Rescale(shape.RisingEdge, newBottom);
            }
            return next;
        }

        private static List<int> Rescale(List<int> edge, int newBottom)
        {
            int bottom = edge.Count > 0 ? edge.Min() : 0;
            if (bottom >= 1000)
            {
                return edge.Select(p => newBottom).ToList();
            }
            return edge.Select(p => 1000 - (int)Math.Round((1000 - p) * (1000.0 - newBottom) / (1000 - bottom))).ToList();
        }
    }

    /// <summary>
    /// What the finder works with.
    /// </summary>
    public class AutomaticModulationFinderParameters
    {
        private CancellationToken _token;
        private CDevicesHandler _devicesHandler;
        private CCommandsHandler _commandsHandler;
        private object _oscilloscopeHandler;
        private EModulationType _modulationType;
        private DataRate _dataRate;
        private ESpecification _specification;
        private double _errorMaximum;
        private int _iterationMaximum;
        private int _retryMaximum;
        private int _powerFieldThousand;
        private Waveshape _consigne;
        private Func<IModulation, IModulation, double, bool> _checkModulation;

        public CancellationToken Token
        {
            get
            {
                return _token;
            }
            set
            {
                _token = value;
            }
        }

        public CDevicesHandler DevicesHandler
        {
            get
            {
                return _devicesHandler;
            }
            set
            {
                _devicesHandler = value;
            }
        }

        public CCommandsHandler CommandsHandler
        {
            get
            {
                return _commandsHandler;
            }
            set
            {
                _commandsHandler = value;
            }
        }

        /// <summary>
        /// Kept for the caller; the stand-in uses no oscilloscope.
        /// </summary>
        public object OscilloscopeHandler
        {
            get
            {
                return _oscilloscopeHandler;
            }
            set
            {
                _oscilloscopeHandler = value;
            }
        }

        /// <summary>
        /// The measure taken of each captured signal.
        /// </summary>
        public EModulationType ModulationType
        {
            get
            {
                return _modulationType;
            }
            set
            {
                _modulationType = value;
            }
        }

        public DataRate DataRate
        {
            get
            {
                return _dataRate;
            }
            set
            {
                _dataRate = value;
            }
        }

        public ESpecification Specification
        {
            get
            {
                return _specification;
            }
            set
            {
                _specification = value;
            }
        }

        /// <summary>
        /// Tolerance handed to CheckModulation and to the pause time adjustment (per cent).
        /// </summary>
        public double ErrorMaximum
        {
            get
            {
                return _errorMaximum;
            }
            set
            {
                _errorMaximum = value;
            }
        }

        public int IterationMaximum
        {
            get
            {
                return _iterationMaximum;
            }
            set
            {
                _iterationMaximum = value;
            }
        }

        /// <summary>
        /// Further tries of a capture and measure that throws.
        /// </summary>
        public int RetryMaximum
        {
            get
            {
                return _retryMaximum;
            }
            set
            {
                _retryMaximum = value;
            }
        }

        /// <summary>
        /// Field strength of the generator, in thousandths.
        /// </summary>
        public int PowerFieldThousand
        {
            get
            {
                return _powerFieldThousand;
            }
            set
            {
                _powerFieldThousand = value;
            }
        }

        /// <summary>
        /// The target: the waveshape to start from, and in its Modulation the measure to reach.
        /// </summary>
        public Waveshape Consigne
        {
            get
            {
                return _consigne;
            }
            set
            {
                _consigne = value;
            }
        }

        /// <summary>
        /// (measured, target, ErrorMaximum): whether the measure is close enough to the target.
        /// </summary>
        public Func<IModulation, IModulation, double, bool> CheckModulation
        {
            get
            {
                return _checkModulation;
            }
            set
            {
                _checkModulation = value;
            }
        }
    }

    /// <summary>
    /// A waveshape played, the signal captured and its measure.
    /// </summary>
    public class AutomaticModulationResult
    {
        private Signal _signal;
        private IModulation _modulation;
        private Waveshape _waveshape;

        public Signal Signal
        {
            get
            {
                return _signal;
            }
            set
            {
                _signal = value;
            }
        }

        public IModulation Modulation
        {
            get
            {
                return _modulation;
            }
            set
            {
                _modulation = value;
            }
        }

        public Waveshape Waveshape
        {
            get
            {
                return _waveshape;
            }
            set
            {
                _waveshape = value;
            }
        }
    }
}

namespace SignalComponentModules.ModulationFinder.ManualModulationFinderControl.ViewModel
{
    /// <summary>
    /// One row of a modulation's measures: its name and its value with the unit.
    /// </summary>
    public class ItemViewModel
    {
        private string _name;
        private string _value;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
    }
}
