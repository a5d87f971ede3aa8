// Stand-in for the maker's SignalProcessing library (SignalProcessing.ObjectModel): the sampled signal
// that the instrument, the acquisition files and the analysis functions hand to each other.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SignalProcessing.ObjectModel
{
    /// <summary>
    /// A sampled signal: each point is (time in seconds, value).
    /// </summary>
    public class Signal
    {
        private List<Point> _points = new List<Point>();
        private SignalCharacteristics _characteristics = new SignalCharacteristics();
        private List<CursorsPair> _cursors = new List<CursorsPair>();

        public Signal()
        {
        }

        /// <summary>
        /// Copies the points, the characteristics and the cursors of another signal.
        /// </summary>
        public Signal(Signal signal)
        {
            _points = new List<Point>(signal.Points);
            _characteristics = new SignalCharacteristics { SamplingRate = signal.Characteristics.SamplingRate };
            _cursors = new List<CursorsPair>(signal.Cursors);
        }

        public List<Point> Points
        {
            get
            {
                return _points;
            }
            set
            {
                _points = value;
            }
        }

        public SignalCharacteristics Characteristics
        {
            get
            {
                return _characteristics;
            }
            set
            {
                _characteristics = value;
            }
        }

        public List<CursorsPair> Cursors
        {
            get
            {
                return _cursors;
            }
            set
            {
                _cursors = value;
            }
        }

        /// <summary>
        /// Computes the characteristics of a signal from its points: the sampling rate is the inverse
        /// of the mean time step.
        /// </summary>
        public static SignalCharacteristics CreateCharacteristics(Signal signal)
        {
            var characteristics = new SignalCharacteristics();
            if (signal.Points.Count > 1)
            {
                double duration = signal.Points.Last().X - signal.Points.First().X;
                if (duration > 0)
                {
                    characteristics.SamplingRate = (signal.Points.Count - 1) / duration;
                }
            }
            return characteristics;
        }
    }

    /// <summary>
    /// What is known of a signal's sampling.
    /// </summary>
    public class SignalCharacteristics
    {
        private double _samplingRate;

        /// <summary>
        /// Samples per second.
        /// </summary>
        public double SamplingRate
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
    }

    /// <summary>
    /// Two cursors placed on a signal, from Start to End (seconds), named by Label (t1, tr, ...).
    /// </summary>
    public class CursorsPair
    {
        private string _label;
        private double _start;
        private double _end;

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        public double Start
        {
            get
            {
                return _start;
            }
            set
            {
                _start = value;
            }
        }

        public double End
        {
            get
            {
                return _end;
            }
            set
            {
                _end = value;
            }
        }
    }
}
