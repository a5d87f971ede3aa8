/*
 * Undoes an insertion at the stored index by removing that item. It returns a RemoveRequestMemento
 * holding the item, so redo reinserts it at the same place. It and RemoveRequestMemento each
 * restore into the other.
 */
using MPModel.Tools.UndoRedo.Memento;
using MPReplay.Business;
using System.Collections.ObjectModel;


namespace MPSimulator.Business.UndoRedo
{
    public class InsertRequestMemento : ScenarioMemento
    {
        private readonly int _index;

        public InsertRequestMemento(int index)
        {
            _index = index;
        }

        public override IMemento<ObservableCollection<IReaderRequest>> Restore(ObservableCollection<IReaderRequest> target)
        {
            // The item is captured before RemoveAt so the returned memento can still hold it.
            var removed = target[_index];
            var oldvalue = new RemoveRequestMemento(removed, _index);
            target.RemoveAt(_index);
            return oldvalue;
        }
    }
}
