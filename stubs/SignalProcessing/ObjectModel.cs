// Stand-in for the maker's SignalProcessing library (SignalProcessing.ObjectModel): the enumerations, the waveshape
// played by the field generator, and the measured modulations of a signal.
using System.Collections.Generic;

namespace SignalProcessing.ObjectModel
{
    /// <summary>
    /// Kind of modulation. The analysis kinds share the values of the card families they stand for
    /// (Amplitude = A, PhaseDeviation = B, Psk = F, Subcarrier = VICINITY), so either name selects one analysis.
    /// </summary>
    public enum EModulationType
    {
        A = 0,
        B = 1,
        F = 2,
        VICINITY = 3,
        Amplitude = A,
        PhaseDeviation = B,
        Psk = F,
        Subcarrier = VICINITY
    }

    /// <summary>
    /// Standard a measurement refers to.
    /// </summary>
    public enum ESpecification
    {
        ISO14443,
        ETS300_577
    }

    /// <summary>
    /// Data rate of the reader's frames; each step doubles the rate of the previous one.
    /// </summary>
    public enum DataRate
    {
        Rate_106,
        Rate_212,
        Rate_424,
        Rate_848
    }

    /// <summary>
    /// A modulation pulse for the field generator: field levels in thousandths of the unmodulated field, one a sample at
    /// SignalSamplingRate, down the falling edge, held at the last falling level for PauseTime seconds, then up the
    /// rising edge. Modulation is the measure the pulse is meant to reproduce (the Consigne's target), when known.
    /// </summary>
    public class Waveshape
    {
        private List<int> _fallingEdge = new List<int>();
        private List<int> _risingEdge = new List<int>();
        private double _pauseTime;
        private double _signalSamplingRate;
        private IModulation _modulation;

        public List<int> FallingEdge
        {
            get
            {
                return _fallingEdge;
            }
            set
            {
                _fallingEdge = value;
            }
        }

        public List<int> RisingEdge
        {
            get
            {
                return _risingEdge;
            }
            set
            {
                _risingEdge = value;
            }
        }

        /// <summary>
        /// Seconds spent at the bottom level between the edges.
        /// </summary>
        public double PauseTime
        {
            get
            {
                return _pauseTime;
            }
            set
            {
                _pauseTime = value;
            }
        }

        /// <summary>
        /// Samples per second of the edge lists.
        /// </summary>
        public double SignalSamplingRate
        {
            get
            {
                return _signalSamplingRate;
            }
            set
            {
                _signalSamplingRate = value;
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

        /// <summary>
        /// A copy with its own edge lists.
        /// </summary>
        public Waveshape Copy()
        {
            return new Waveshape
            {
                FallingEdge = new List<int>(_fallingEdge),
                RisingEdge = new List<int>(_risingEdge),
                PauseTime = _pauseTime,
                SignalSamplingRate = _signalSamplingRate,
                Modulation = _modulation
            };
        }
    }
}
