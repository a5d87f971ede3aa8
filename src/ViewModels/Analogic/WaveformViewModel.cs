/*
 * Shows a signal on a waveform graph next to a list of item view models. The signal-and-modulation
 * path asks ModulationStrategyFactory for a strategy and uses the items it returns. The list path
 * replaces Items and then loads the signal into GraphContent. Show is called only once the load
 * has finished without fault. ClearGraph empties both the graph and the list.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MPModel.Exceptions;
using MPScript.Utils.ModulationStrategy;
using SignalComponentModules.ModulationFinder.ManualModulationFinderControl.ViewModel;
using SignalProcessing.ObjectModel;
using WPFControls.Waveform.Graph;
using System.Collections.Generic;

namespace MPSimulator.ViewModels.Analogic
{
    public class WaveformViewModel

    {
        public WaveformGraph GraphContent { get; private set; }

        public ObservableCollection<ItemViewModel> Items { get; private set; }

        public string HeaderValue { get; set; }

        /// <summary>
        /// GraphContent and Items are created here and never reassigned outside the class, so
        /// bindings made once to them stay valid across reloads.
        /// </summary>
        public WaveformViewModel()
        {
            GraphContent = new WaveformGraph();
            Items = new ObservableCollection<ItemViewModel>();
            HeaderValue = "Setting";
        }

        /// <summary>
        /// Chains to the default constructor first, so GraphContent and Items exist before the draw
        /// needs them.
        /// </summary>
        public WaveformViewModel(Signal signal, IModulation modulation)
            : this()
        {
            CreateAndDrawWaveform(signal, modulation);
        }

        public void CreateAndDrawWaveform(Signal signal, IModulation modulation)
        {
            AModulationStrategy strategy = ModulationStrategyFactory.GetModulationStrategy(modulation);
            // No strategy for this modulation: the method returns before touching Items or the
            // graph, so whatever was drawn before stays on screen.
            if (strategy == null)
            {
                return;
            }
            CreateAndDrawWaveform(signal, strategy.GetSignalListItem());
            
        }

        public void CreateAndDrawWaveform(Signal signal, List<ItemViewModel> items)
        {
            // Items is cleared and refilled in place rather than replaced, so views bound to the
            // collection see the change; a null items list makes the foreach throw after the
            // clear.
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            // Loading runs as a task; Show is posted back to the captured synchronization context
            // so the graph is touched on the UI thread. This method must therefore be called from
            // the UI thread. A failed load is traced and not shown.
            GraphContent.LoadSignal(signal, true, false).ContinueWith(
                t =>
                {
                    if (t.IsFaulted)
                    {
                        CErrorTools.TraceError("Waveform: LoadSignal", t.Exception);
                        return;
                    }
                    GraphContent.Show();
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }


        /// <summary>
        /// Clears the graph and the item list together; HeaderValue is left as it is.
        /// </summary>
        public void ClearGraph()
        {
            GraphContent.ClearGraph();
            Items.Clear();
        }
    }
}
