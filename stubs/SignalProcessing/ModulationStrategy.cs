// Stand-in for the maker's MPScript library (MPScript.Utils.ModulationStrategy): per kind of modulation, its rows of
// measures, its cursors and the check of a measure against a target.
using System;
using System.Collections.Generic;
using System.Globalization;
using SignalComponentModules.ModulationFinder.ManualModulationFinderControl.ViewModel;
using SignalProcessing.ObjectModel;

namespace MPScript.Utils.ModulationStrategy
{
    /// <summary>
    /// Gives the strategy of a modulation.
    /// </summary>
    public static class ModulationStrategyFactory
    {
        /// <summary>
        /// The strategy for an AModulation, a BModulation or a VicinityModulation; null for anything else.
        /// </summary>
        public static AModulationStrategy GetModulationStrategy(IModulation modulation)
        {
            if (modulation is AModulation)
            {
                return new TypeAModulationStrategy((AModulation)modulation);
            }
            if (modulation is BModulation)
            {
                return new TypeBModulationStrategy((BModulation)modulation);
            }
            if (modulation is VicinityModulation)
            {
                return new VicinityModulationStrategy((VicinityModulation)modulation);
            }
            return null;
        }
    }

    /// <summary>
    /// What is done with one measured modulation.
    /// </summary>
    public abstract class AModulationStrategy
    {
        private readonly Modulation _modulation;

        protected AModulationStrategy(Modulation modulation)
        {
            _modulation = modulation;
        }

        public EModulationType GetModulationType()
        {
            return _modulation.ModulationType;
        }

        /// <summary>
        /// True when the measured pause length (t1 for A and VICINITY, the 50 % pause for B and F) is within
        /// errorMaximum per cent of the target's, and the modulation index within errorMaximum points of it: the two
        /// things the automatic finder adjusts.
        /// </summary>
        public bool CheckModulation(IModulation measured, IModulation consigne, double errorMaximum)
        {
            var got = measured as Modulation;
            var wanted = consigne as Modulation;
            if (got == null || wanted == null || wanted.PauseDuration <= 0)
            {
                return false;
            }
            return Math.Abs(got.PauseDuration - wanted.PauseDuration) / wanted.PauseDuration * 100 <= errorMaximum
                && Math.Abs(got.ModulationIndex - wanted.ModulationIndex) <= errorMaximum;
        }

        /// <summary>
        /// The rows of the measures, times in nanoseconds.
        /// </summary>
        public abstract List<ItemViewModel> GetSignalListItem();

        /// <summary>
        /// A labelled cursor pair on each measured duration, at the signal's times.
        /// </summary>
        public abstract List<CursorsPair> GetSignalCursorsPairs();

        /// <summary>
        /// The rows of V1, V2 and the modulation index (named indexName).
        /// </summary>
        protected List<ItemViewModel> LevelRows(string indexName)
        {
            return new List<ItemViewModel>
            {
                Row("V1", _modulation.V1, "0.000", string.Empty),
                Row("V2", _modulation.V2, "0.000", string.Empty),
                Row(indexName, _modulation.ModulationIndex, "0.0", " %")
            };
        }

        protected static ItemViewModel Row(string name, double value, string format, string unit)
        {
            return new ItemViewModel { Name = name, Value = value.ToString(format, CultureInfo.InvariantCulture) + unit };
        }

        protected static ItemViewModel TimeRow(string name, double seconds)
        {
            return Row(name, seconds * 1E+9, "0", " ns");
        }

        protected static CursorsPair Pair(string label, double start, double end)
        {
            return new CursorsPair { Label = label, Start = start, End = end };
        }
    }

    /// <summary>
    /// Type A: depth, t1 to t4, overshoot.
    /// </summary>
    public class TypeAModulationStrategy : AModulationStrategy
    {
        private readonly AModulation _modulation;

        public TypeAModulationStrategy(AModulation modulation) : base(modulation)
        {
            _modulation = modulation;
        }

        public override List<ItemViewModel> GetSignalListItem()
        {
            List<ItemViewModel> rows = LevelRows("Modulation depth");
            rows.Add(TimeRow("t1", _modulation.T1));
            rows.Add(TimeRow("t2", _modulation.T2));
            rows.Add(TimeRow("t3", _modulation.T3));
            rows.Add(TimeRow("t4", _modulation.T4));
            rows.Add(Row("Overshoot", _modulation.Overshoot, "0.0", " %"));
            return rows;
        }

        public override List<CursorsPair> GetSignalCursorsPairs()
        {
            return new List<CursorsPair>
            {
                Pair("t1", _modulation.FallHigh, _modulation.RiseLow),
                Pair("t2", _modulation.FallLow, _modulation.RiseLow),
                Pair("t3", _modulation.RiseLow, _modulation.RiseHigh),
                Pair("t4", _modulation.RiseLow, _modulation.RiseMiddle)
            };
        }
    }

    /// <summary>
    /// Type B and F: modulation index, tf, tr, pause, overshoot, undershoot.
    /// </summary>
    public class TypeBModulationStrategy : AModulationStrategy
    {
        private readonly BModulation _modulation;

        public TypeBModulationStrategy(BModulation modulation) : base(modulation)
        {
            _modulation = modulation;
        }

        public override List<ItemViewModel> GetSignalListItem()
        {
            List<ItemViewModel> rows = LevelRows("Modulation index");
            rows.Add(TimeRow("tf", _modulation.Tf));
            rows.Add(TimeRow("tr", _modulation.Tr));
            rows.Add(TimeRow("Pause", _modulation.PauseTime));
            rows.Add(Row("Overshoot", _modulation.Overshoot, "0.0", " %"));
            rows.Add(Row("Undershoot", _modulation.Undershoot, "0.0", " %"));
            return rows;
        }

        public override List<CursorsPair> GetSignalCursorsPairs()
        {
            return new List<CursorsPair>
            {
                Pair("tf", _modulation.FallHigh, _modulation.FallLow),
                Pair("tr", _modulation.RiseLow, _modulation.RiseHigh)
            };
        }
    }

    /// <summary>
    /// Vicinity: depth, t1 to t3, overshoot.
    /// </summary>
    public class VicinityModulationStrategy : AModulationStrategy
    {
        private readonly VicinityModulation _modulation;

        public VicinityModulationStrategy(VicinityModulation modulation) : base(modulation)
        {
            _modulation = modulation;
        }

        public override List<ItemViewModel> GetSignalListItem()
        {
            List<ItemViewModel> rows = LevelRows("Modulation depth");
            rows.Add(TimeRow("t1", _modulation.T1));
            rows.Add(TimeRow("t2", _modulation.T2));
            rows.Add(TimeRow("t3", _modulation.T3));
            rows.Add(Row("Overshoot", _modulation.Overshoot, "0.0", " %"));
            return rows;
        }

        public override List<CursorsPair> GetSignalCursorsPairs()
        {
            return new List<CursorsPair>
            {
                Pair("t1", _modulation.FallHigh, _modulation.RiseLow),
                Pair("t2", _modulation.FallLow, _modulation.RiseLow),
                Pair("t3", _modulation.RiseLow, _modulation.RiseHigh)
            };
        }
    }
}
