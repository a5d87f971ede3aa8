// Stand-in for the maker's SignalProcessing library (SignalProcessing.DemodulatorFunctions and its ObjectModel): amplitude
// demodulation of a sampled carrier into its envelope.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SignalProcessing.DemodulatorFunctions.ObjectModel;
using SignalProcessing.FilterFunctions;
using SignalProcessing.Tools.ObjectModel;

namespace SignalProcessing.DemodulatorFunctions
{
    /// <summary>
    /// Amplitude demodulation: pre-demodulation filters, gain, rectification and the maximum over one carrier period,
    /// the demodulator's loop and output filters and delay, then the post-demodulation filters.
    /// </summary>
    public static class SignalDemodulation
    {
        /// <summary>
        /// The envelope of the carrier in the points, at the same times.
        /// </summary>
        public static List<Point> AmplitudeDemodulate(List<Point> points, SignalAnalyzerTransformation transformation)
        {
            AmplitudeDemodulatorParameters parameters = transformation.DemodulatorParameters ?? new AmplitudeDemodulatorParameters();
            List<double> values = points.Select(p => p.Y).ToList();
            double inputRms = Rms(values);
            foreach (AbstractFilter filter in transformation.PreDemodulationFilters)
            {
                values = filter.Apply(values);
            }
            double filteredRms = Rms(values);
            double gain = parameters.AutoAdjustLoopGain ? (filteredRms > 0 ? inputRms / filteredRms : 1) : parameters.OutputGain;
            double carrier = parameters.CarrierFrequency > 0 ? parameters.CarrierFrequency : transformation.CarrierFrequency;
            values = MovingMax(values.Select(v => Math.Abs(v) * gain).ToList(), CarrierPeriod(points, carrier));
            if (parameters.LoopFilter != null)
            {
                values = parameters.LoopFilter.Apply(values);
            }
            if (parameters.OutputFilter != null)
            {
                values = parameters.OutputFilter.Apply(values);
            }
            values = AbstractFilter.Advance(values, parameters.Delay);
            foreach (AbstractFilter filter in transformation.PostDemodulationFilters)
            {
                values = filter.Apply(values);
            }
            return points.Select((p, i) => new Point(p.X, values[i])).ToList();
        }

        /// <summary>
        /// As AmplitudeDemodulate, without the first <paramref name="settlingPoints"/> points, where the filters have
        /// not settled yet.
        /// </summary>
        public static List<Point> AmplitudeDemodulateTest(List<Point> points, SignalAnalyzerTransformation transformation, int settlingPoints)
        {
            List<Point> envelope = AmplitudeDemodulate(points, transformation);
            return envelope.Skip(Math.Min(Math.Max(0, settlingPoints), Math.Max(0, envelope.Count - 1))).ToList();
        }

        /// <summary>
        /// Samples in one period of the carrier, from the points' time step (at least 1).
        /// </summary>
        internal static int CarrierPeriod(IList<Point> points, double carrierFrequency)
        {
            double step = points.Count > 1 ? points[1].X - points[0].X : 0;
            return step > 0 && carrierFrequency > 0 ? Math.Max(1, (int)Math.Round(1 / (step * carrierFrequency))) : 1;
        }

        /// <summary>
        /// Maximum over a window of <paramref name="window"/> samples centred on each sample.
        /// </summary>
        internal static List<double> MovingMax(IList<double> values, int window)
        {
            var result = new List<double>(values.Count);
            for (int i = 0; i < values.Count; i++)
            {
                int first = Math.Max(0, i - window / 2);
                int last = Math.Min(values.Count - 1, first + window - 1);
                double max = values[first];
                for (int j = first + 1; j <= last; j++)
                {
                    max = Math.Max(max, values[j]);
                }
                result.Add(max);
            }
            return result;
        }

        private static double Rms(List<double> values)
        {
            return values.Count == 0 ? 0 : Math.Sqrt(values.Sum(v => v * v) / values.Count);
        }
    }
}

namespace SignalProcessing.DemodulatorFunctions.ObjectModel
{
    /// <summary>
    /// Settings of the amplitude demodulator.
    /// </summary>
    public class AmplitudeDemodulatorParameters
    {
        private double _carrierFrequency;
        private double _samplingRate;
        private double _loopGain;
        private double _outputGain = 1;
        private AbstractFilter _loopFilter;
        private AbstractFilter _outputFilter;
        private int _delay;
        private bool _autoAdjustLoopGain;
        private bool _debugMode;

        /// <summary>
        /// Hz; sets the window (one carrier period) over which the rectified signal's maximum is the envelope.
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
        /// Samples per second the settings were made for (the stand-in reads the rate from the points).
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

        /// <summary>
        /// Kept for the caller; the stand-in's envelope detector has no tracking loop.
        /// </summary>
        public double LoopGain
        {
            get
            {
                return _loopGain;
            }
            set
            {
                _loopGain = value;
            }
        }

        /// <summary>
        /// Gain applied to the rectified signal when AutoAdjustLoopGain is off.
        /// </summary>
        public double OutputGain
        {
            get
            {
                return _outputGain;
            }
            set
            {
                _outputGain = value;
            }
        }

        /// <summary>
        /// Smooths the envelope, when set.
        /// </summary>
        public AbstractFilter LoopFilter
        {
            get
            {
                return _loopFilter;
            }
            set
            {
                _loopFilter = value;
            }
        }

        /// <summary>
        /// Applied after the loop filter, when set.
        /// </summary>
        public AbstractFilter OutputFilter
        {
            get
            {
                return _outputFilter;
            }
            set
            {
                _outputFilter = value;
            }
        }

        /// <summary>
        /// Samples the envelope is moved earlier by.
        /// </summary>
        public int Delay
        {
            get
            {
                return _delay;
            }
            set
            {
                _delay = value;
            }
        }

        /// <summary>
        /// When on, the gain is the ratio of the signal's RMS before the pre-demodulation filters to its RMS after them,
        /// so the filters shape the envelope without changing its level.
        /// </summary>
        public bool AutoAdjustLoopGain
        {
            get
            {
                return _autoAdjustLoopGain;
            }
            set
            {
                _autoAdjustLoopGain = value;
            }
        }

        public bool DebugMode
        {
            get
            {
                return _debugMode;
            }
            set
            {
                _debugMode = value;
            }
        }
    }
}
