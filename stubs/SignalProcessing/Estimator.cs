// Stand-in for the maker's SignalProcessing library (SignalProcessing.EstimatorFunctions): measures the first modulation
// pulse of a signal (levels, edge crossing times, overshoot, depth).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SignalProcessing.DemodulatorFunctions;
using SignalProcessing.ObjectModel;
using SignalProcessing.Tools.ObjectModel;

namespace SignalProcessing.EstimatorFunctions
{
    /// <summary>
    /// Measures a modulation on the envelope of the points. V1 is the median of the values in the upper half of the
    /// range; the pause measured is the first run of values under the middle between V1 and V2 that follows a value
    /// above it (the start, when there is none). The edge levels are fractions of V2 + (V1 - V2), so a pause that is not
    /// complete still has its times; crossing times are interpolated between samples, and a level an edge never reaches
    /// (a capture ending in the pause) is taken at the end.
    /// </summary>
    public static class WaveformEstimator
    {
        /// <summary>
        /// Measures the points as the modulation of transformation.CardType: AModulation for A, VicinityModulation for
        /// VICINITY, BModulation for B and F. Throws InvalidOperationException when the points hold no modulation.
        /// </summary>
        public static IModulation AnalyzeSignal(List<Point> points, SignalAnalyzerTransformation transformation)
        {
            Modulation modulation;
            switch (transformation.CardType)
            {
                case EModulationType.A:
                    modulation = new AModulation();
                    break;
                case EModulationType.VICINITY:
                    modulation = new VicinityModulation();
                    break;
                default:
                    modulation = new BModulation();
                    break;
            }
            modulation.ModulationType = transformation.CardType;
            Measure(points, Envelope(points, transformation.CarrierFrequency), modulation);
            return modulation;
        }

        /// <summary>
        /// The values themselves when they are an envelope; for a carrier (values well below zero), the maximum of
        /// their absolute value over one carrier period, averaged over one period.
        /// </summary>
        internal static List<double> Envelope(List<Point> points, double carrierFrequency)
        {
            List<double> values = points.Select(p => p.Y).ToList();
            if (values.Count == 0 || values.Min() >= -0.2 * values.Max())
            {
                return values;
            }
            int period = SignalDemodulation.CarrierPeriod(points, carrierFrequency);
            List<double> peaks = SignalDemodulation.MovingMax(values.Select(v => Math.Abs(v)).ToList(), period);
            var envelope = new List<double>(peaks.Count);
            for (int i = 0; i < peaks.Count; i++)
            {
                int first = Math.Max(0, i - period / 2);
                envelope.Add(peaks.GetRange(first, Math.Min(period, peaks.Count - first)).Average());
            }
            return envelope;
        }

        private static void Measure(List<Point> points, List<double> y, Modulation m)
        {
            double max = y.Count < 3 ? 0 : y.Max();
            double min = y.Count < 3 ? 0 : y.Min();
            if (max - min <= 0.01 * Math.Abs(max))
            {
                throw new InvalidOperationException("No modulation found in the signal.");
            }
            bool fromEdge = m is BModulation;
            double cut = (max + min) / 2;
            double v1 = Median(y.Where(v => v >= cut));
            double v2 = fromEdge ? Median(y.Where(v => v < cut)) : min;
            double mid = (v1 + v2) / 2;
            int fall = y.FindIndex(y.FindIndex(v => v >= mid), v => v < mid);
            if (fall < 0)
            {
                fall = 0;
            }
            int rise = y.FindIndex(fall, v => v >= mid);
            rise = rise < 0 ? y.Count - 1 : rise;
            int bottom = fall;
            for (int i = fall; i <= rise; i++)
            {
                bottom = y[i] < y[bottom] ? i : bottom;
            }
            int next = y.FindIndex(rise, v => v < mid);
            double peak = y.Skip(rise).Take((next < 0 ? y.Count : next) - rise).DefaultIfEmpty(v1).Max();

            double span = v1 - v2;
            double high = v2 + 0.9 * span;
            double middle = v2 + (fromEdge ? 0.5 : 0.6) * span;
            double low = v2 + (fromEdge ? 0.1 : 0.05) * span;
            m.V1 = v1;
            m.V2 = v2;
            m.ModulationIndex = 100 * (v1 - v2) / (fromEdge ? v1 + v2 : v1);
            m.Overshoot = Math.Max(0, 100 * (peak - v1) / span);
            m.Undershoot = Math.Max(0, 100 * (v2 - y[bottom]) / span);
            m.FallHigh = Crossing(points, y, bottom, -1, high);
            m.FallMiddle = Crossing(points, y, bottom, -1, middle);
            m.FallLow = Crossing(points, y, bottom, -1, low);
            m.RiseLow = Crossing(points, y, bottom, 1, low);
            m.RiseMiddle = Crossing(points, y, bottom, 1, middle);
            m.RiseHigh = Crossing(points, y, bottom, 1, high);
        }

        /// <summary>
        /// Time, walking from the bottom in direction dir (-1 back, +1 forward), where the values first reach the level;
        /// the bottom's time when it is at or above the level, the end's when they never reach it.
        /// </summary>
        private static double Crossing(List<Point> points, List<double> y, int bottom, int dir, double level)
        {
            int j = bottom;
            if (y[j] >= level)
            {
                return points[j].X;
            }
            while (j + dir >= 0 && j + dir < y.Count && y[j + dir] < level)
            {
                j += dir;
            }
            int k = j + dir;
            if (k < 0 || k >= y.Count)
            {
                return points[j].X;
            }
            return points[j].X + (level - y[j]) / (y[k] - y[j]) * (points[k].X - points[j].X);
        }

        private static double Median(IEnumerable<double> values)
        {
            List<double> sorted = values.OrderBy(v => v).ToList();
            return sorted[sorted.Count / 2];
        }
    }
}
