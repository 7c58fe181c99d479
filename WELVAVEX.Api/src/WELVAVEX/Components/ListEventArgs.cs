/*
 * Event data carrying a list index and the item at it.
 */
using System;

namespace WELVAVEX.Components
{
    public class ListEventArgs<TItem> : EventArgs
    {
        int index;
        TItem item;

        public int Index { get { return index; } }
        public TItem Item { get { return item; } }
        
        public ListEventArgs(int index, TItem item)
        {
            this.index = index;
            this.item = item;
        }
    }
}
