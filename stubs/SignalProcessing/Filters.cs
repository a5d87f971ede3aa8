// Stand-in for the maker's SignalProcessing library (SignalProcessing.FilterFunctions): FIR and IIR filters applied to
// the samples of a signal, and decimation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SignalProcessing.Tools.ObjectModel;

namespace SignalProcessing.FilterFunctions
{
    /// <summary>
    /// A filter over equally spaced samples; the samples before the first one count as zero.
    /// </summary>
    public abstract class AbstractFilter
    {
        /// <summary>
        /// Returns the filtered samples, as many as given.
        /// </summary>
        public abstract List<double> Apply(IList<double> values);

        /// <summary>
        /// Moves the samples <paramref name="delay"/> places earlier (to make up for a filter's lag), repeating the last one.
        /// </summary>
        internal static List<double> Advance(List<double> values, int delay)
        {
            if (delay <= 0 || values.Count == 0)
            {
                return values;
            }
            var result = new List<double>(values.Count);
            for (int i = 0; i < values.Count; i++)
            {
                result.Add(values[Math.Min(i + delay, values.Count - 1)]);
            }
            return result;
        }
    }

    /// <summary>
    /// Finite impulse response filter: y[n] = sum of CoefficientList[k] * x[n - k].
    /// </summary>
    public class FIRFilter : AbstractFilter
    {
        private List<double> _coefficientList = new List<double>();
        private bool _gainAdjustment;
        private int _delay;

        public List<double> CoefficientList
        {
            get
            {
                return _coefficientList;
            }
            set
            {
                _coefficientList = value;
            }
        }

        /// <summary>
        /// Divides the coefficients by their sum so the gain at zero frequency is 1 (by the sum of their absolute values
        /// when they add up to zero).
        /// </summary>
        public bool GainAdjustment
        {
            get
            {
                return _gainAdjustment;
            }
            set
            {
                _gainAdjustment = value;
            }
        }

        /// <summary>
        /// Samples the output is moved earlier by.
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

        public override List<double> Apply(IList<double> values)
        {
            double scale = 1;
            if (_gainAdjustment)
            {
                double sum = _coefficientList.Sum();
                double absoluteSum = _coefficientList.Sum(c => Math.Abs(c));
                scale = sum != 0 ? 1 / sum : (absoluteSum != 0 ? 1 / absoluteSum : 1);
            }
            var result = new List<double>(values.Count);
            for (int n = 0; n < values.Count; n++)
            {
                double y = 0;
                for (int k = 0; k < _coefficientList.Count && k <= n; k++)
                {
                    y += _coefficientList[k] * values[n - k];
                }
                result.Add(y * scale);
            }
            return Advance(result, _delay);
        }
    }

    /// <summary>
    /// Infinite impulse response filter: OutputCoefficientList[0] * y[n] = sum of InputCoefficientList[k] * x[n - k]
    /// - sum over k >= 1 of OutputCoefficientList[k] * y[n - k], up to k = Order. When the output coefficients do not make
    /// a stable filter (a pole on or outside the unit circle, by the Schur-Cohn test), the feedback would grow without
    /// bound, so the filter runs as an FIR over the input coefficients scaled to an absolute sum of 1: its output then
    /// never exceeds the input's peak.
    /// </summary>
    public class IIRFilterBase : AbstractFilter
    {
        private int _order;
        private List<double> _inputCoefficientList = new List<double>();
        private List<double> _outputCoefficientList = new List<double>();

        /// <summary>
        /// Highest delay used; coefficients beyond it are ignored.
        /// </summary>
        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
            }
        }

        /// <summary>
        /// Feed-forward coefficients, applied to the input samples.
        /// </summary>
        public List<double> InputCoefficientList
        {
            get
            {
                return _inputCoefficientList;
            }
            set
            {
                _inputCoefficientList = value;
            }
        }

        /// <summary>
        /// Feedback coefficients, applied to the output samples; the first one scales the current output.
        /// </summary>
        public List<double> OutputCoefficientList
        {
            get
            {
                return _outputCoefficientList;
            }
            set
            {
                _outputCoefficientList = value;
            }
        }

        public override List<double> Apply(IList<double> values)
        {
            List<double> b = _inputCoefficientList.Take(_order + 1).ToList();
            List<double> a = _outputCoefficientList.Take(_order + 1).ToList();
            if (!IsStable(a))
            {
                double absoluteSum = b.Sum(c => Math.Abs(c));
                return new FIRFilter { CoefficientList = b.Select(c => absoluteSum != 0 ? c / absoluteSum : 0).ToList() }.Apply(values);
            }
            var result = new List<double>(values.Count);
            for (int n = 0; n < values.Count; n++)
            {
                double y = 0;
                for (int k = 0; k < b.Count && k <= n; k++)
                {
                    y += b[k] * values[n - k];
                }
                for (int k = 1; k < a.Count && k <= n; k++)
                {
                    y -= a[k] * result[n - k];
                }
                result.Add(y / a[0]);
            }
            return result;
        }

        /// <summary>
        /// Schur-Cohn step-down: the polynomial a has all its roots inside the unit circle when every reflection
        /// coefficient is below 1 in magnitude.
        /// </summary>
        private static bool IsStable(List<double> a)
        {
            if (a.Count == 0 || a[0] == 0)
            {
                return false;
            }
            double[] p = a.Select(c => c / a[0]).ToArray();
            for (int m = p.Length - 1; m >= 1; m--)
            {
                double k = p[m];
                if (Math.Abs(k) >= 1)
                {
                    return false;
                }
                var q = new double[m];
                for (int i = 0; i < m; i++)
                {
                    q[i] = (p[i] - k * p[m - i]) / (1 - k * k);
                }
                p = q;
            }
            return true;
        }
    }

    /// <summary>
    /// Decimation of a signal.
    /// </summary>
    public static class Decimation
    {
        /// <summary>
        /// Runs the transformation's pre-decimation filters over the values, then keeps one point in DecimationLevel.
        /// </summary>
        public static List<Point> DecimateSignal(List<Point> points, SignalAnalyzerTransformation transformation)
        {
            List<double> values = points.Select(p => p.Y).ToList();
            foreach (AbstractFilter filter in transformation.PreDecimationFilters)
            {
                values = filter.Apply(values);
            }
            int level = Math.Max(1, transformation.DecimationLevel);
            var result = new List<Point>();
            for (int i = 0; i < points.Count; i += level)
            {
                result.Add(new Point(points[i].X, values[i]));
            }
            return result;
        }
    }
}
