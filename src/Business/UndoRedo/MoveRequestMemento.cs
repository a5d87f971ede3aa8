/*
 * Reverses a move by shifting the item from the new index back to the old one. It returns a
 * memento with the indices swapped, so redo repeats the original move.
 */
using MPModel.Tools.UndoRedo.Memento;
using MPReplay.Business;
using System.Collections.ObjectModel;


namespace MPSimulator.Business.UndoRedo
{
    public class MoveRequestMemento : ScenarioMemento
    {
        private readonly int _oldIndex;
        private readonly int _newIndex;

        public MoveRequestMemento(int oldIndex, int newIndex)
        {
            _oldIndex = oldIndex;
            _newIndex = newIndex;
        }

        public override IMemento<ObservableCollection<IReaderRequest>> Restore(ObservableCollection<IReaderRequest> target)
        {
            // Example: a move from 1 to 4 is undone by moving 4 to 1, which returns (4, 1);
            // restoring that memento moves 1 to 4 again.
            var oldvalue = new MoveRequestMemento(_newIndex, _oldIndex);
            target.Move(_newIndex, _oldIndex);
            return oldvalue;
        }
    }
}
