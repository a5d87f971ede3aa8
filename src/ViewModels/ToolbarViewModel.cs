/*
 * Backs the scenario editor toolbar, acting on the request list of the master player view model's
 * current scenario. Copy, cut, paste, delete and the move commands edit CurrentScenario.Requests.
 * Each edit is recorded as a memento in _history and then followed by SetCommandLines on the
 * master. The clipboard holds cloned requests in Index order. Undo and redo replay the history. A
 * ScenarioChangedMessage rebuilds the history so it follows whichever Requests collection is
 * current. Index values are treated as 1-based positions, so Index - 1 is the list position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MPModel.Tools.UndoRedo.Memento;
using MPReplay.Business;
using MPSimulator.Business.UndoRedo;
using MPSimulator.Message;
using WPFControls.Behaviors;

namespace MPSimulator.ViewModels
{
    /// <summary>
    /// Toolbar view model.
    /// </summary>
    public class ToolbarViewModel : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Rebuilt by the MasterModel setter, so it only ever holds steps made on one scenario's
        /// Requests.
        /// </summary>
        private UndoRedoHistory<ObservableCollection<IReaderRequest>> _history;
        /// <summary>
        /// Never replaced after construction; Copy clears and refills it in place.
        /// </summary>
        private readonly List<IReaderRequest> _clipboard;

        private SimulatorPlayerViewModel _masterModel;

        private SimulatorPlayerViewModel MasterModel
        {
            get
            {
                return _masterModel;
            }
            set
            {
                _masterModel = value;
                // The history is bound to this Requests collection instance; it is rebuilt when
                // another scenario becomes current.
                _history = value != null ? new UndoRedoHistory<ObservableCollection<IReaderRequest>>(value.CurrentScenario.Requests, 100) : null;
            }
        }

        private IReaderRequest _selectedRequest;
        #endregion

        #region Properties

        public bool StopOnError { get; set; }

        public string StopOnErrorToolTip
        {
            get
            {
                return (StopOnError ? "Skip command when an error occurs" : "Stop on command when an error occurs") + " (F12)";
            }
        }
        #endregion

        #region Constructor
        public ToolbarViewModel(SimulatorPlayerViewModel masterModel)
        {
            // Assigning through the property builds the history for the master's current scenario.
            MasterModel = masterModel;

            StopOnError = true;
            CopyCommand      = new RelayCommand(Copy);
            CutCommand       = new RelayCommand(Cut);
            PasteCommand     = new RelayCommand(Paste);
            DeleteCommand    = new RelayCommand(Delete);
            MoveUpCommand    = new RelayCommand(MoveUp);
            MoveDownCommand  = new RelayCommand(MoveDown);
            StopOnErrorCommand = new RelayCommand(StopOnErrorAction);
            MoveCommand = new RelayCommand<ProcessDropEventArgs<IReaderRequest>>(Move);
            UndoCommand = new RelayCommand(Undo, CanUndo);
            RedoCommand = new RelayCommand(Redo, CanRedo);


            _clipboard = new List<IReaderRequest>();
            // masterModel must not be null here, since both delegates are taken from it at
            // construction.
            ExecuteCommand = new RelayCommand(MasterModel.StartSimulation, MasterModel.CanStartSimulation);
            // Re-assigning the same master re-runs the setter, which creates a new history for the
            // new CurrentScenario.Requests; undo steps from the previous scenario are dropped.
            Messenger.Default.Register<ScenarioChangedMessage>(this, m => MasterModel = _masterModel);


        }
        #endregion

        #region Commands

        public ICommand CopyCommand
        {
            get;
            private set;
        }

        public ICommand CutCommand
        {
            get;
            private set;
        }

        public ICommand PasteCommand
        {
            get;
            private set;
        }

        public ICommand DeleteCommand
        {
            get;
            private set;
        }

        public ICommand MoveUpCommand
        {
            get;
            private set;
        }

        public ICommand MoveDownCommand
        {
            get;
            private set;
        }

        public ICommand UndoCommand
        {
            get;
            private set;
        }

        public ICommand RedoCommand
        {
            get;
            private set;
        }

        public ICommand ExecuteCommand
        {
            get;
            private set;
        }

        public ICommand MoveCommand
        {
            get;
            private set;
        }

        public ICommand StopOnErrorCommand
        {
            get;
            private set;
        }

        private void Copy()
        {
            // An empty or null selection returns early and leaves the previous clipboard content
            // intact.
            if (MasterModel.SelectedRequests == null || MasterModel.SelectedRequests.Count == 0)
            {
                return;
            }

            // Clones are collected before the clipboard is cleared, so the clipboard only changes
            // after every selected request has been cloned.
            List<IReaderRequest> clones = new List<IReaderRequest>();
            foreach (IReaderRequest request in MasterModel.SelectedRequests.OrderBy(t => t.Index))
            {
                IReaderRequest clone = request.Clone() as IReaderRequest;
                clones.Add(clone);
            }

            _clipboard.Clear();
            foreach (IReaderRequest request in clones)
            {
                _clipboard.Add(request);
            }
        }

        /// <summary>
        /// If nothing is selected, Copy keeps the old clipboard and Delete has nothing to remove,
        /// but it still calls SetCommandLines.
        /// </summary>
        private void Cut()
        {
            Copy();
            Delete();
        }

        /// <summary>
        /// Inserts clones of the clipboard before the first selected request, or before the first
        /// request when nothing is selected. The target is the 1-based Index less one; for an empty
        /// list it is the count, so every item is appended. Example: target 3 with two items
        /// inserts at 3 and 4.
        /// </summary>
        private void Paste()
        {
            List<IReaderRequest> clipboard = _clipboard;
            if (clipboard == null)
            {
                return;
            }

            // Orders the selection by Index, so the paste point is the topmost selected request
            // whatever the selection order.
            IReaderRequest firstRequest = MasterModel.SelectedRequests.OrderBy(r => r.Index).FirstOrDefault();

            if (firstRequest == null && MasterModel.CurrentScenario.Requests.Count > 0)
            {
                firstRequest = MasterModel.CurrentScenario.Requests.OrderBy(r => r.Index).First();
            }

            int target = firstRequest == null ? MasterModel.CurrentScenario.Requests.Count : firstRequest.Index - 1;

            for (int i = 0; i < clipboard.Count; i++)
            {
                int index = target + i;
                // A target inside the list inserts and records an InsertRequestMemento with the
                // position. A position at or past the end appends and records an
                // AddRequestMemento. Each entry inserted is the result of Clone on the clipboard
                // entry, so pasting twice inserts separate objects.
                if (index < MasterModel.CurrentScenario.Requests.Count)
                {
                    MasterModel.CurrentScenario.Requests.Insert(index, clipboard[i].Clone() as IReaderRequest);
                    _history.Do(new InsertRequestMemento(index));
                }
                else
                {
                    MasterModel.CurrentScenario.Requests.Add(clipboard[i].Clone() as IReaderRequest);
                    _history.Do(new AddRequestMemento());
                }
            }

            MasterModel.SetCommandLines();
        }

        private void Delete()
        {
            // The selection is copied to a list before SelectedRequests is cleared, so the loop
            // does not enumerate a collection that was just emptied.
            List<IReaderRequest> selection = MasterModel.SelectedRequests.ToList();
            MasterModel.SelectedRequests.Clear();

            foreach (IReaderRequest request in selection.OrderBy(r => r.Index))
            {
                // The position is looked up again for each request because every removal shifts
                // the later ones. Example: with items at positions 1 and 3 selected, the first is
                // removed at 1 and the second is then found at 2. Each memento stores the position
                // at the moment of removal.
                int index = MasterModel.CurrentScenario.Requests.IndexOf(request);
                MasterModel.CurrentScenario.Requests.RemoveAt(index);
                _history.Do(new RemoveRequestMemento(request, index));
            }

            MasterModel.SetCommandLines();
        }

        /// <summary>
        /// Converts both 1-based Index values to list positions. Example: moved Index 3 and
        /// destination Index 5 give Move(2, 4), which places the moved request where the
        /// destination was. The memento is recorded after the move.
        /// </summary>
        public void MoveCommandNextTo(IReaderRequest movedCommand, IReaderRequest destination)
        {
            int oldIndex = movedCommand.Index - 1;
            int newIndex = destination.Index - 1;

            MasterModel.CurrentScenario.Requests.Move(oldIndex, newIndex);
            _history.Do(new MoveRequestMemento(oldIndex, newIndex));

            MasterModel.SetCommandLines();
        }

        private void StopOnErrorAction()
        {
            // StopOnError is an auto-property with no notification, so both it and the tooltip
            // that depends on it are raised here by hand.
            StopOnError = !StopOnError;
            RaisePropertyChanged("StopOnError");
            RaisePropertyChanged("StopOnErrorToolTip");
        }

        private void MoveDown()
        {
            // At the last request, GetNextCommand wraps to the first, so moving down from the
            // bottom moves the request to the top.
            IReaderRequest nextCommand = GetNextCommand();
            if (nextCommand == null)
            {
                return;
            }
            MoveCommandNextTo(MasterModel.CurrentRequest, nextCommand);
        }

        private IReaderRequest GetNextCommand()
        {
            int count = MasterModel.CurrentScenario.Requests.Count;
            // With an empty list the current request is cleared and null is returned, so the
            // callers do nothing.
            if (count == 0)
            {
                // No command
                MasterModel.CurrentRequest = null;
                return null;
            }

            // CurrentRequest must be set when the list is not empty. Because Index is 1-based,
            // Requests[index] is the next item: with 5 requests and Index 2, Requests[2] is the
            // third. Index 5 equals the count and wraps to First().
            int index = MasterModel.CurrentRequest.Index;
            if (index < count)
            {
                return MasterModel.CurrentScenario.Requests[index];
            }
            return MasterModel.CurrentScenario.Requests.First();
        }

        private IReaderRequest GetPreviousCommand()
        {
            int count = MasterModel.CurrentScenario.Requests.Count;
            if (count == 0)
            {
                // No command
                MasterModel.CurrentRequest = null;
                return null;
            }

            // Requests[index - 2] is the item before a 1-based Index: Index 3 gives Requests[1],
            // the second. Index 1, or an Index above the count, wraps to Last().
            int index = MasterModel.CurrentRequest.Index;
            if (index <= count && 1 < index)
            {
                return MasterModel.CurrentScenario.Requests[index - 2];
            }
            return MasterModel.CurrentScenario.Requests.Last();
        }

        private void MoveUp()
        {
            // From the first request, GetPreviousCommand wraps to the last, so moving up from the
            // top moves the request to the bottom.
            IReaderRequest previousCommand = GetPreviousCommand();
            if (previousCommand == null)
            {
                return;
            }
            MoveCommandNextTo(MasterModel.CurrentRequest, previousCommand);
        }

        /// <summary>
        /// With no current request, the first request becomes current, if there is one, and nothing
        /// else happens.
        /// </summary>
        private void SelectNextCommand()
        {
            if (MasterModel.CurrentRequest == null)
            {
                if (MasterModel.CurrentScenario.Requests.Count > 0)
                {
                    MasterModel.CurrentRequest = MasterModel.CurrentScenario.Requests[0];
                }
                return;
            }
            int index = MasterModel.CurrentScenario.Requests.IndexOf(MasterModel.CurrentRequest);
            SelectCommandAfter(index);
        }

        /// <summary>
        /// Same fallback to the first request as SelectNextCommand when nothing is current.
        /// </summary>
        private void SelectPreviousCommand()
        {
            if (MasterModel.CurrentRequest == null)
            {
                if (MasterModel.CurrentScenario.Requests.Count > 0)
                {
                    MasterModel.CurrentRequest = MasterModel.CurrentScenario.Requests[0];
                }
                return;
            }
            int index = MasterModel.CurrentScenario.Requests.IndexOf(MasterModel.CurrentRequest);
            SelectCommandBefore(index);
        }

        private void SelectCommandAfter(int index)
        {
        }

        private void SelectCommandBefore(int index)
        {
        }

        private void Move(ProcessDropEventArgs<IReaderRequest> e)
        {
            // The drop arguments are passed straight through as list positions; no 1-based
            // conversion is applied, unlike MoveCommandNextTo.
            MoveItem(e.OldIndex, e.NewIndex);
        }

        /// <summary>
        /// In this path the history is recorded before the move is applied, the reverse order of
        /// MoveCommandNextTo; the command lines are refreshed after it, as there.
        /// </summary>
        private void MoveItem(int oldIndex, int newIndex)
        {
            _history.Do(new MoveRequestMemento(oldIndex, newIndex));
            MasterModel.CurrentScenario.Requests.Move(oldIndex, newIndex);
            MasterModel.SetCommandLines();
        }

        private void Undo()
        {
            // SetCommandLines runs even when there is nothing to undo.
            if (_history.CanUndo)
            {
                _history.Undo();
            }
            MasterModel.SetCommandLines();
        }

        /// <summary>
        /// Also returns false while no history exists, which is the case when the master was null.
        /// </summary>
        private bool CanUndo()
        {
            return _history != null && _history.CanUndo;
        }

        private void Redo()
        {
            // SetCommandLines runs even when there is nothing to redo.
            if (_history.CanRedo)
            {
                _history.Redo();
            }
            MasterModel.SetCommandLines();
        }

        private bool CanRedo()
        {
            return _history != null && _history.CanRedo;
        }

        public void SaveSelectedRequest(IReaderRequest request)
        {
            _selectedRequest = request.Clone() as IReaderRequest;
        }
        #endregion
    }
}
