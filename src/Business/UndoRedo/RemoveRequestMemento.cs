/*
 * Undoes a removal by reinserting the kept request at its old index. It returns an
 * InsertRequestMemento for that index, so redo removes it again.
 */
using MPReplay.Business;
using System.Collections.ObjectModel;
using MPModel.Tools.UndoRedo.Memento;

namespace MPSimulator.Business.UndoRedo
{
    public class RemoveRequestMemento : ScenarioMemento
    {
        private readonly IReaderRequest _removed;
        private readonly int _index;

        public RemoveRequestMemento(IReaderRequest removed, int index)
        {
            _removed = removed;
            _index = index;
        }

        public override IMemento<ObservableCollection<IReaderRequest>> Restore(ObservableCollection<IReaderRequest> target)
        {
            var oldvalue = new InsertRequestMemento(_index);
            // The index must lie between 0 and Count; ObservableCollection.Insert throws outside
            // that range.
            target.Insert(_index, _removed);
            return oldvalue;
        }
    }
}
