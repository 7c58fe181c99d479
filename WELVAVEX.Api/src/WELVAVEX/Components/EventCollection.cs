/*
 * A Collection<T> that raises per-item events for inserts, removals and replacements, a clear
 * event, and a general change event after each mutation. The change event can be held back with
 * nested DisableCollectionChanged/EnableCollectionChanged calls. While the counter is positive,
 * changes only set a pending flag, and the Enable call that brings the counter back to zero fires
 * one catch-up event. Move reorders items without ItemAdded or ItemRemoved and raises only the
 * change event.
 */
using System;

namespace WELVAVEX.Components
{
    public class EventCollection<TClass>
        : System.Collections.ObjectModel.Collection<TClass>
        where TClass : class
    {
        #region Events

        public event EventHandler<ListEventArgs<TClass>> ItemAdded;
        public event EventHandler<ListEventArgs<TClass>> ItemRemoved;
        public event EventHandler CollectionCleared;
        public event EventHandler CollectionChanged;

        #endregion Events

        #region Fields

        /// <summary>
        /// Nesting depth of disable calls. Each disable needs a matching enable, since the counter
        /// is neither clamped nor reset.
        /// </summary>
        private int disableCollectionChanged;
        /// <summary>
        /// Set when a change happens while disabled, so that enabling can fire a single catch-up
        /// event.
        /// </summary>
        private bool collectionChangedEventsSuppressed;

        #endregion Fiedls

        #region Properties

        /// <summary>
        /// Returns null for an empty list, since TClass is a reference type.
        /// </summary>
        public TClass Last
        {
            get
            {
                if (Count > 0)
                {
                    return Items[Count - 1];
                }
                else
                {
                    return default(TClass);
                }
            }
        }

        #endregion Properties

        #region Methods

        protected override void ClearItems()
        {
            base.ClearItems();
            EventHandler handler = CollectionCleared;
            if (handler != null) handler(this, EventArgs.Empty);
            OnCollectionChanged();
        }

        protected override void InsertItem(int index, TClass item)
        {
            base.InsertItem(index, item);
            EventHandler<ListEventArgs<TClass>> handler = ItemAdded;
            if (handler != null) handler(this, new ListEventArgs<TClass>(index, item));
            OnCollectionChanged();
        }

        protected override void RemoveItem(int index)
        {
            // Read before removal so that ItemRemoved can report the item that left.
            TClass item = Items[index];
            base.RemoveItem(index);
            EventHandler<ListEventArgs<TClass>> handler = ItemRemoved;
            if (handler != null) handler(this, new ListEventArgs<TClass>(index, item));
            OnCollectionChanged();
        }

        protected override void SetItem(int index, TClass item)
        {
            TClass itemOld = Items[index];
            // Compares references, so assigning the same instance raises nothing. A replacement
            // reports removal of the old item and then addition of the new one at the same index.
            if (itemOld != item)
            {
                base.SetItem(index, item);
                EventHandler<ListEventArgs<TClass>> handlerRemoved = ItemRemoved;
                if (handlerRemoved != null) handlerRemoved(this, new ListEventArgs<TClass>(index, itemOld));
                EventHandler<ListEventArgs<TClass>> handlerAdded = ItemAdded;
                if (handlerAdded != null) handlerAdded(this, new ListEventArgs<TClass>(index, item));
                OnCollectionChanged();
            }
        }

        protected virtual void MoveItem(int index1, int index2)
        {
            if (index1 != index2)
            {
                TClass item = Items[index1];
                // Calls the base methods directly, bypassing this class's overrides, so no
                // ItemAdded or ItemRemoved fires. index2 is a position after removal: [a, b, c]
                // with Move(0, 2) gives [b, c, a].
                base.RemoveItem(index1);
                base.InsertItem(index2, item);
                OnCollectionChanged();
            }
        }

        public void Move(int index1, int index2)
        {
            MoveItem(index1, index2);
        }

        private void OnCollectionChanged()
        {
            if (disableCollectionChanged > 0)
            {
                collectionChangedEventsSuppressed = true;
            }
            else
            {
                collectionChangedEventsSuppressed = false;
                if (CollectionChanged != null) CollectionChanged(this, EventArgs.Empty);
            }
        }

        public void DisableCollectionChanged()
        {
            disableCollectionChanged++;
        }

        public void EnableCollectionChanged()
        {
            // Fires only once the counter is back at zero; at a deeper level OnCollectionChanged
            // just sets the flag again.
            disableCollectionChanged--;
            if (collectionChangedEventsSuppressed)
            {
                OnCollectionChanged();
            }
        }

        #endregion Methods
    }
}
