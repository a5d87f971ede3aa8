/*
 * Replays a fixed series of edits on a scenario's request list and checks that the undo and redo
 * history walks back and forth through every intermediate order of frames.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MPModel.Tools.UndoRedo.Memento;
using MPReplay.Business;
using MPSimulator.Business.UndoRedo;
using Xunit;

namespace MPSimulator.Tests
{
    public class EditingTests
    {
        /// <summary>
        /// Joins the frames with commas so each list state is one string to compare.
        /// </summary>
        private static string Frames(ObservableCollection<IReaderRequest> requests)
        {
            return string.Join(",", requests.Select(r => r.Frame));
        }

        [Fact]
        public void UndoAndRedoRestoreTheOrderOfMoveInsertAddAndRemove()
        {
            var scenario = new Scenario("Edit");
            ObservableCollection<IReaderRequest> requests = scenario.Requests;
            foreach (string frame in new[] { "0A", "0B", "0C", "0D" })
            {
                requests.Add(new ReaderRequest(frame, "90 00", string.Empty));
            }
            var history = new UndoRedoHistory<ObservableCollection<IReaderRequest>>(requests, 100);
            // states[i] is the list after i edits, starting with 0A,0B,0C,0D.
            var states = new List<string> { Frames(requests) };

            // The toolbar's sequences: the change is applied, then recorded.
            requests.Move(0, 2);
            history.Do(new MoveRequestMemento(0, 2));
            states.Add(Frames(requests));
            requests.Insert(1, new ReaderRequest("0E", string.Empty, string.Empty));
            history.Do(new InsertRequestMemento(1));
            states.Add(Frames(requests));
            requests.Add(new ReaderRequest("0F", string.Empty, string.Empty));
            history.Do(new AddRequestMemento());
            states.Add(Frames(requests));
            // The removed object is kept so the final undo can be checked to restore that same
            // instance.
            IReaderRequest removed = requests[2];
            requests.RemoveAt(2);
            history.Do(new RemoveRequestMemento(removed, 2));
            states.Add(Frames(requests));
            // Move 0 to 2 gives 0B,0C,0A,0D; inserting 0E at 1 gives 0B,0E,0C,0A,0D; adding 0F and
            // removing index 2 (0C) gives this.
            Assert.Equal("0B,0E,0A,0D,0F", states[4]);

            // Four undos step back through states 3 to 0, after which nothing is left to undo.
            for (int i = 3; i >= 0; i--)
            {
                history.Undo();
                Assert.Equal(states[i], Frames(requests));
            }
            Assert.False(history.CanUndo);
            for (int i = 1; i <= 4; i++)
            {
                history.Redo();
                Assert.Equal(states[i], Frames(requests));
            }
            // Undoing the removal again must put the kept object back at index 2.
            history.Undo();
            Assert.Same(removed, requests[2]);
        }
    }
}
