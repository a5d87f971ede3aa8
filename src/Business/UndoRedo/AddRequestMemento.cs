/*
 * Undoes an append by removing the last request, and returns a RemoveRequestMemento so that redo
 * puts it back.
 */
using MPModel.Tools.UndoRedo.Memento;
using MPReplay.Business;
using System.Collections.ObjectModel;

namespace MPSimulator.Business.UndoRedo
{
    public class AddRequestMemento : ScenarioMemento
    {
        public override IMemento<ObservableCollection<IReaderRequest>> Restore(ObservableCollection<IReaderRequest> target)
        {
            // With three requests, idx is 2, so the returned memento reinserts the item at 2.
            int idx = target.Count > 0 ? target.Count - 1 : target.Count;
            var oldvalue = new RemoveRequestMemento(target[idx], idx);
            target.RemoveAt(idx);
            return oldvalue;
        }
    }
}
