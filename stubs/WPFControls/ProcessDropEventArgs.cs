// Stand-in for the maker's WPFControls library (WPFControls.Behaviors): what a drag and drop in a list reports.
using System;

namespace WPFControls.Behaviors
{
    /// <summary>
    /// An item of type T dropped in a list: moved from OldIndex to NewIndex.
    /// </summary>
    public class ProcessDropEventArgs<T> : EventArgs
    {
        private readonly int _oldIndex;
        private readonly int _newIndex;

        public ProcessDropEventArgs(int oldIndex, int newIndex)
        {
            _oldIndex = oldIndex;
            _newIndex = newIndex;
        }

        public int OldIndex
        {
            get
            {
                return _oldIndex;
            }
        }

        public int NewIndex
        {
            get
            {
                return _newIndex;
            }
        }
    }
}
