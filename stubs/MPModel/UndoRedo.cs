// Stand-in for the host program's library MPModel (MPModel.Tools.UndoRedo.Memento): undo and redo by mementos.
using System.Collections.Generic;

namespace MPModel.Tools.UndoRedo.Memento
{
    /// <summary>
    /// An undoable change to a T.
    /// </summary>
    public interface IMemento<T>
    {
        /// <summary>Undoes the change on target and returns the memento that redoes it.</summary>
        IMemento<T> Restore(T target);
    }

    /// <summary>
    /// Undo and redo stacks over one target, the undo stack keeping at most capacity steps (the oldest are dropped).
    /// </summary>
    public class UndoRedoHistory<T>
    {
        private readonly T _target;
        private readonly int _capacity;
        private readonly LinkedList<IMemento<T>> _undo = new LinkedList<IMemento<T>>();
        private readonly Stack<IMemento<T>> _redo = new Stack<IMemento<T>>();

        public UndoRedoHistory(T target, int capacity)
        {
            _target = target;
            _capacity = capacity;
        }

        public bool CanUndo { get { return _undo.Count > 0; } }
        public bool CanRedo { get { return _redo.Count > 0; } }

        /// <summary>Records a change just made (memento: what undoes it); the redo steps are dropped.</summary>
        public void Do(IMemento<T> memento)
        {
            _redo.Clear();
            PushUndo(memento);
        }

        /// <summary>Undoes the last change; its inverse goes onto the redo stack.</summary>
        public void Undo()
        {
            IMemento<T> memento = _undo.Last.Value;
            _undo.RemoveLast();
            _redo.Push(memento.Restore(_target));
        }

        /// <summary>Redoes the last undone change; its inverse goes back onto the undo stack.</summary>
        public void Redo()
        {
            PushUndo(_redo.Pop().Restore(_target));
        }

        private void PushUndo(IMemento<T> memento)
        {
            _undo.AddLast(memento);
            while (_undo.Count > _capacity)
            {
                _undo.RemoveFirst();
            }
        }
    }
}
