using MPModel.Tools.UndoRedo.Memento;
using MPReplay.Business;
using System.Collections.ObjectModel;

namespace MPSimulator.Business.UndoRedo
{
    /// <summary>
    /// Represents the state of the scenario among the time.
    /// </summary>
    /// <remarks>This class is abstract</remarks>
    public abstract class ScenarioMemento : IMemento<ObservableCollection<IReaderRequest>>
    {
        /// <summary>
        /// Restores a scenario from a memento.
        /// </summary>
        /// <param name="target">The scenario on which the memento will be applied.</param>
        /// <returns>A memento representing the inverse operation.</returns>
        public abstract IMemento<ObservableCollection<IReaderRequest>> Restore(ObservableCollection<IReaderRequest> target);
    }
}
