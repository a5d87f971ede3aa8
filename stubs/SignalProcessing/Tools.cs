// Stand-in for the maker's SignalProcessing library (SignalProcessing.Tools and its ObjectModel): the settings of a
// signal analysis, and the waveshapes that replicate an imported signal's modulation.
using System;
using System.Collections.Generic;
using System.Windows;
using SignalProcessing.DemodulatorFunctions.ObjectModel;
using SignalProcessing.EstimatorFunctions;
using SignalProcessing.FilterFunctions;
using SignalProcessing.ObjectModel;

namespace SignalProcessing.Tools.ObjectModel
{
    /// <summary>
    /// The chain from a captured carrier to the measured modulation: filters, decimation, demodulation, and what the
    /// signal is expected to hold.
    /// </summary>
    public class SignalAnalyzerTransformation
    {
        private List<AbstractFilter> _preDecimationFilters = new List<AbstractFilter>();
        private int _decimationLevel = 1;
        private List<AbstractFilter> _preDemodulationFilters = new List<AbstractFilter>();
        private AmplitudeDemodulatorParameters _demodulatorParameters;
        private List<AbstractFilter> _postDemodulationFilters = new List<AbstractFilter>();
        private double _histogramSensibility;
        private double _histogramRange;
        private int _samplingRate;
        private double _carrierFrequency = 13560000;
        private EModulationType _cardType;
        private DataRate _dataRate;

        public List<AbstractFilter> PreDecimationFilters
        {
            get
            {
                return _preDecimationFilters;
            }
            set
            {
                _preDecimationFilters = value;
            }
        }

        /// <summary>
        /// One point kept in this many.
        /// </summary>
        public int DecimationLevel
        {
            get
            {
                return _decimationLevel;
            }
            set
            {
                _decimationLevel = value;
            }
        }

        public List<AbstractFilter> PreDemodulationFilters
        {
            get
            {
                return _preDemodulationFilters;
            }
            set
            {
                _preDemodulationFilters = value;
            }
        }

        public AmplitudeDemodulatorParameters DemodulatorParameters
        {
            get
            {
                return _demodulatorParameters;
            }
            set
            {
                _demodulatorParameters = value;
            }
        }

        public List<AbstractFilter> PostDemodulationFilters
        {
            get
            {
                return _postDemodulationFilters;
            }
            set
            {
                _postDemodulationFilters = value;
            }
        }

        /// <summary>
        /// Kept for the caller; the stand-in takes the levels as medians, not from a histogram.
        /// </summary>
        public double HistogramSensibility
        {
            get
            {
                return _histogramSensibility;
            }
            set
            {
                _histogramSensibility = value;
            }
        }

        /// <summary>
        /// Kept for the caller, as HistogramSensibility.
        /// </summary>
        public double HistogramRange
        {
            get
            {
                return _histogramRange;
            }
            set
            {
                _histogramRange = value;
            }
        }

        /// <summary>
        /// Samples per second.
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
        /// Hz (13.56 MHz unless set).
        /// </summary>
        public double CarrierFrequency
        {
            get
            {
                return _carrierFrequency;
            }
            set
            {
                _carrierFrequency = value;
            }
        }

        /// <summary>
        /// The modulation to measure.
        /// </summary>
        public EModulationType CardType
        {
            get
            {
                return _cardType;
            }
            set
            {
                _cardType = value;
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
    }
}

namespace SignalProcessing.Tools
{
    /// <summary>
    /// Builds the waveshape that replays an imported signal's first pulse, the target (Consigne) of the automatic
    /// modulation finder. Levels are thousandths of the measured V1; the falling edge runs from its 90 % crossing to its
    /// low crossing and ends at V2, the rising edge runs from V2 to its 90 % crossing and ends at V1, and the pause is the
    /// time between the two low crossings. With copyEdges the edge points are the signal's own samples, otherwise a
    /// straight line over as many samples.
    /// </summary>
    public static class SignalCreationTools
    {
        public static Waveshape ReplicateTypeALowDataRateSignal(Signal signal, AModulation modulation, bool copyEdges)
        {
            return Replicate(signal, modulation, copyEdges, 0);
        }

        /// <summary>
        /// When the capture ends before the rise, the pause lasts one bit at the data rate.
        /// </summary>
        public static Waveshape ReplicateTypeBRateSignal(Signal signal, BModulation modulation, DataRate dataRate, bool copyEdges)
        {
            return Replicate(signal, modulation, copyEdges, BitTime(dataRate));
        }

        /// <summary>
        /// As ReplicateTypeBRateSignal.
        /// </summary>
        public static Waveshape ReplicateTypeFRateSignal(Signal signal, BModulation modulation, DataRate dataRate, bool copyEdges)
        {
            return Replicate(signal, modulation, copyEdges, BitTime(dataRate));
        }

        public static Waveshape ReplicateTypeVicinitySignal(Signal signal, VicinityModulation modulation, bool copyEdges)
        {
            return Replicate(signal, modulation, copyEdges, 0);
        }

        /// <summary>
        /// Seconds of one bit: 128 carrier periods at 106 kbit/s, halved at each higher rate.
        /// </summary>
        private static double BitTime(DataRate dataRate)
        {
            return 128 / 13.56E+6 / (1 << (int)dataRate);
        }

        private static Waveshape Replicate(Signal signal, Modulation modulation, bool copyEdges, double bitTime)
        {
            double rate = signal.Characteristics.SamplingRate > 0 ? signal.Characteristics.SamplingRate : Signal.CreateCharacteristics(signal).SamplingRate;
            List<double> envelope = WaveformEstimator.Envelope(signal.Points, 13.56E+6);
            int bottom = Level(modulation.V2, modulation.V1);
            bool riseSeen = signal.Points.Count > 0 && modulation.RiseHigh < signal.Points[signal.Points.Count - 1].X;
            double pause = riseSeen || bitTime <= 0 ? modulation.RiseLow - modulation.FallLow : bitTime - (modulation.FallLow - modulation.FallHigh);
            return new Waveshape
            {
                SignalSamplingRate = rate,
                PauseTime = Math.Max(0, pause),
                Modulation = modulation,
                FallingEdge = Edge(signal.Points, envelope, modulation.FallHigh, modulation.FallLow, 1000, bottom, copyEdges ? modulation.V1 : 0, rate),
                RisingEdge = Edge(signal.Points, envelope, modulation.RiseLow, modulation.RiseHigh, bottom, 1000, copyEdges ? modulation.V1 : 0, rate)
            };
        }

        /// <summary>
        /// first, then the levels between the start and end times (the samples scaled by v1 when v1 is set, else a
        /// straight line), then last.
        /// </summary>
        private static List<int> Edge(List<Point> points, List<double> envelope, double start, double end, int first, int last, double v1, double rate)
        {
            var edge = new List<int> { first };
            if (v1 > 0)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    if (points[i].X > start && points[i].X < end)
                    {
                        edge.Add(Level(envelope[i], v1));
                    }
                }
            }
            else
            {
                int count = (int)Math.Round((end - start) * rate);
                for (int i = 1; i < count; i++)
                {
                    edge.Add(first + (last - first) * i / count);
                }
            }
            edge.Add(last);
            return edge;
        }

        private static int Level(double value, double v1)
        {
            return v1 > 0 ? Math.Max(0, Math.Min(1000, (int)Math.Round(1000 * value / v1))) : 0;
        }
    }
}
