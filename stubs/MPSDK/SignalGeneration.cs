// Stand-in for the instrument SDK MPSDK (MPSDK.SignalGeneration): the waveshape the coupler's generator plays and the
// setups of a setup bank (saved with XmlSerializer).
using System.Collections.Generic;
using System.Windows;
using MPSDK.MPCom.Enumeration.ContactLess;

namespace MPSDK.SignalGeneration
{
    /// <summary>
    /// One modulation pause of the generator: the falling edge, then the last falling level held for PauseTime (s), then
    /// the rising edge. Edge points are levels in thousandths of the unmodulated field, played at SignalSamplingRate
    /// (samples per second).
    /// </summary>
    public class WaveShapeReturn
    {
        private List<int> _fallingEdge = new List<int>();
        private List<int> _risingEdge = new List<int>();
        private double _pauseTime;
        private double _signalSamplingRate;

        public List<int> FallingEdge
        {
            get { return _fallingEdge; }
            set { _fallingEdge = value; }
        }

        public List<int> RisingEdge
        {
            get { return _risingEdge; }
            set { _risingEdge = value; }
        }

        public double PauseTime
        {
            get { return _pauseTime; }
            set { _pauseTime = value; }
        }

        public double SignalSamplingRate
        {
            get { return _signalSamplingRate; }
            set { _signalSamplingRate = value; }
        }
    }

    /// <summary>
    /// A waveshape as a setup saves it.
    /// </summary>
    public class WaveShapeReturnConfiguration : WaveShapeReturn
    {
    }

    /// <summary>
    /// The timings (s) and levels asked of a generated type A pause.
    /// </summary>
    public class WaveShapeParameters
    {
        private double _pauseTime;
        private double _fallingTime;
        private double _risingTime;
        private double _t4Time;
        private double _overShootAfterRisingEdge;
        private double _modulationIndex;

        public double PauseTime
        {
            get { return _pauseTime; }
            set { _pauseTime = value; }
        }

        public double FallingTime
        {
            get { return _fallingTime; }
            set { _fallingTime = value; }
        }

        public double RisingTime
        {
            get { return _risingTime; }
            set { _risingTime = value; }
        }

        public double T4Time
        {
            get { return _t4Time; }
            set { _t4Time = value; }
        }

        /// <summary>
        /// Overshoot after the rising edge, in percent.
        /// </summary>
        public double OverShootAfterRisingEdge
        {
            get { return _overShootAfterRisingEdge; }
            set { _overShootAfterRisingEdge = value; }
        }

        /// <summary>
        /// Modulation index, in percent.
        /// </summary>
        public double ModulationIndex
        {
            get { return _modulationIndex; }
            set { _modulationIndex = value; }
        }
    }

    /// <summary>
    /// A generation setup: the waveshape found for a card type and data rate, the field (RfField, the V1 level) and the
    /// points of the generated signal (time s, value).
    /// </summary>
    public class Setup
    {
        private string _name;
        private string _description;
        private EClCardType _cardType;
        private EClDataRateRx _dataRate;
        private int _iteration;
        private double _rfField;
        private List<Point> _points = new List<Point>();
        private WaveShapeReturnConfiguration _waveshapeReturnConfiguration;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public EClCardType CardType
        {
            get { return _cardType; }
            set { _cardType = value; }
        }

        public EClDataRateRx DataRate
        {
            get { return _dataRate; }
            set { _dataRate = value; }
        }

        public int Iteration
        {
            get { return _iteration; }
            set { _iteration = value; }
        }

        public double RfField
        {
            get { return _rfField; }
            set { _rfField = value; }
        }

        public List<Point> Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public WaveShapeReturnConfiguration WaveshapeReturnConfiguration
        {
            get { return _waveshapeReturnConfiguration; }
            set { _waveshapeReturnConfiguration = value; }
        }

        /// <summary>
        /// A deep copy: later changes to either setup leave the other as it was.
        /// </summary>
        public Setup ToClone()
        {
            var clone = (Setup)MemberwiseClone();
            clone._points = _points == null ? null : new List<Point>(_points);
            if (_waveshapeReturnConfiguration != null)
            {
                clone._waveshapeReturnConfiguration = new WaveShapeReturnConfiguration
                {
                    PauseTime = _waveshapeReturnConfiguration.PauseTime,
                    SignalSamplingRate = _waveshapeReturnConfiguration.SignalSamplingRate,
                    FallingEdge = _waveshapeReturnConfiguration.FallingEdge == null ? null : new List<int>(_waveshapeReturnConfiguration.FallingEdge),
                    RisingEdge = _waveshapeReturnConfiguration.RisingEdge == null ? null : new List<int>(_waveshapeReturnConfiguration.RisingEdge)
                };
            }
            return clone;
        }
    }
}
