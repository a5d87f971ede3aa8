using System;
using System.Linq;
using MPScript.Utils.ModulationStrategy;
using SignalProcessing.ObjectModel;

namespace MPSimulator.ViewModels.Analogic
{
    public partial class SpyAndPlayViewModel
    {
        /// <summary>
        /// Cuts the generated signal to its modulation before it is drawn and stored in the setup:
        /// the points from one modulation length before the first measured place to one modulation
        /// length after the last are kept, so the pause shows with the carrier level around it.
        /// A modulation without measured places leaves the signal whole.
        /// </summary>
        private void CutGeneratorSignal(Signal signal, IModulation modulation)
        {
            var cursors = ModulationStrategyFactory.GetModulationStrategy(modulation).GetSignalCursorsPairs();
            if (cursors == null || cursors.Count == 0)
            {
                return;
            }

            double start = cursors.Min(c => Math.Min(c.Start, c.End));
            double end = cursors.Max(c => Math.Max(c.Start, c.End));
            double margin = end - start;
            signal.Points = signal.Points.Where(p => p.X >= start - margin && p.X <= end + margin).ToList();
        }
    }
}
