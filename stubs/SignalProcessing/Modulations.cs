// Stand-in for the maker's SignalProcessing library (SignalProcessing.ObjectModel): the measures of a modulation pulse,
// as the estimator takes them from the envelope of a signal.

namespace SignalProcessing.ObjectModel
{
    /// <summary>
    /// A measured modulation.
    /// </summary>
    public interface IModulation
    {
        /// <summary>
        /// Unmodulated level of the envelope.
        /// </summary>
        double V1 { get; }
    }

    /// <summary>
    /// Measures common to every modulation: the levels and the times where the edges of the first pause cross their
    /// levels. The kinds differ in the durations they derive from them.
    /// </summary>
    public abstract class Modulation : IModulation
    {
        private EModulationType _modulationType;
        private double _v1;
        private double _v2;
        private double _modulationIndex;
        private double _overshoot;
        private double _undershoot;
        private double _fallHigh;
        private double _fallMiddle;
        private double _fallLow;
        private double _riseLow;
        private double _riseMiddle;
        private double _riseHigh;

        /// <summary>
        /// Kind of modulation measured.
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

        /// <summary>
        /// Unmodulated level of the envelope.
        /// </summary>
        public double V1
        {
            get
            {
                return _v1;
            }
            set
            {
                _v1 = value;
            }
        }

        /// <summary>
        /// Bottom level of the pause (its lowest point for A and VICINITY, its median level for B and F).
        /// </summary>
        public double V2
        {
            get
            {
                return _v2;
            }
            set
            {
                _v2 = value;
            }
        }

        /// <summary>
        /// Per cent: the depth (V1 - V2) / V1 for A and VICINITY, the index (V1 - V2) / (V1 + V2) for B and F.
        /// </summary>
        public double ModulationIndex
        {
            get
            {
                return _modulationIndex;
            }
            set
            {
                _modulationIndex = value;
            }
        }

        /// <summary>
        /// Per cent of the edge height that the envelope rises above V1 after the pause.
        /// </summary>
        public double Overshoot
        {
            get
            {
                return _overshoot;
            }
            set
            {
                _overshoot = value;
            }
        }

        /// <summary>
        /// Per cent of the edge height that the envelope falls below V2 in the pause.
        /// </summary>
        public double Undershoot
        {
            get
            {
                return _undershoot;
            }
            set
            {
                _undershoot = value;
            }
        }

        /// <summary>
        /// Time (s) the falling edge crosses its high level (90 % of the edge V1 - V2, from V2).
        /// </summary>
        public double FallHigh
        {
            get
            {
                return _fallHigh;
            }
            set
            {
                _fallHigh = value;
            }
        }

        /// <summary>
        /// Time (s) the falling edge crosses its middle level (60 % of the edge for A and VICINITY, 50 % for B and F).
        /// </summary>
        public double FallMiddle
        {
            get
            {
                return _fallMiddle;
            }
            set
            {
                _fallMiddle = value;
            }
        }

        /// <summary>
        /// Time (s) the falling edge crosses its low level (5 % of the edge for A and VICINITY, 10 % for B and F).
        /// </summary>
        public double FallLow
        {
            get
            {
                return _fallLow;
            }
            set
            {
                _fallLow = value;
            }
        }

        /// <summary>
        /// Time (s) the rising edge crosses its low level.
        /// </summary>
        public double RiseLow
        {
            get
            {
                return _riseLow;
            }
            set
            {
                _riseLow = value;
            }
        }

        /// <summary>
        /// Time (s) the rising edge crosses its middle level.
        /// </summary>
        public double RiseMiddle
        {
            get
            {
                return _riseMiddle;
            }
            set
            {
                _riseMiddle = value;
            }
        }

        /// <summary>
        /// Time (s) the rising edge crosses its high level.
        /// </summary>
        public double RiseHigh
        {
            get
            {
                return _riseHigh;
            }
            set
            {
                _riseHigh = value;
            }
        }

        /// <summary>
        /// Length (s) of the pause the waveshape's pause time acts on: t1 for A and VICINITY, the 50 % pause for B and F.
        /// </summary>
        public abstract double PauseDuration { get; }
    }

    /// <summary>
    /// Type A (100 % ASK): t1 from the fall through 90 % to the rise through 5 %, t2 below 5 %, t3 the rise from 5 % to
    /// 90 %, t4 the rise from 5 % to 60 % (so t1 - t2 is the fall time).
    /// </summary>
    public class AModulation : Modulation
    {
        public double T1
        {
            get
            {
                return RiseLow - FallHigh;
            }
        }

        public double T2
        {
            get
            {
                return RiseLow - FallLow;
            }
        }

        public double T3
        {
            get
            {
                return RiseHigh - RiseLow;
            }
        }

        public double T4
        {
            get
            {
                return RiseMiddle - RiseLow;
            }
        }

        public override double PauseDuration
        {
            get
            {
                return T1;
            }
        }
    }

    /// <summary>
    /// Type B and F (10 % ASK): fall and rise times between 90 % and 10 % of the edge, pause between the 50 % crossings.
    /// </summary>
    public class BModulation : Modulation
    {
        public double Tf
        {
            get
            {
                return FallLow - FallHigh;
            }
        }

        public double Tr
        {
            get
            {
                return RiseHigh - RiseLow;
            }
        }

        public double PauseTime
        {
            get
            {
                return RiseMiddle - FallMiddle;
            }
        }

        public override double PauseDuration
        {
            get
            {
                return PauseTime;
            }
        }
    }

    /// <summary>
    /// Vicinity cards: t1 from the fall through 90 % to the rise through 5 %, t2 below 5 %, t3 the rise from 5 % to 90 %.
    /// </summary>
    public class VicinityModulation : Modulation
    {
        public double T1
        {
            get
            {
                return RiseLow - FallHigh;
            }
        }

        public double T2
        {
            get
            {
                return RiseLow - FallLow;
            }
        }

        public double T3
        {
            get
            {
                return RiseHigh - RiseLow;
            }
        }

        public override double PauseDuration
        {
            get
            {
                return T1;
            }
        }
    }
}
