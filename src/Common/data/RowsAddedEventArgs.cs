/*
 * Immutable event data naming the index of the first added row and how many consecutive rows were
 * added.
 */
using System;

namespace Common.data
{
    public class RowsAddedEventArgs : EventArgs
    {
        public int StartIndex
        {
            get;
            private set;
        }

        public int Count
        {
            get;
            private set;
        }

        public RowsAddedEventArgs(int startIndex, int count)
        {
            this.StartIndex = startIndex;
            this.Count = count;
        }
    }
}
