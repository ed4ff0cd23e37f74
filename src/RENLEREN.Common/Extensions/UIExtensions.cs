/*
 * Extends BindingList so that each item removal first raises ItemRemoving with the item being
 * removed. A handler can set Cancel to keep the item in the list. With no handler attached,
 * removal goes straight to the base list. The event args reject a null item, so removing a null
 * entry while a handler is attached throws ArgumentNullException.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace System.ComponentModel
{
    public class ListRemovingEventArgs : CancelEventArgs
    {
        public object Item { get; private set; }

        public ListRemovingEventArgs(object item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            this.Item = item;
        }
    }

    public delegate void ListRemovingEventHandler(object sender, ListRemovingEventArgs e);

    public class BindingListPlus<T> : BindingList<T>
    {
        public BindingListPlus()
            : base()
        {

        }

        public BindingListPlus(IList<T> list)
            : base(list)
        {

        }

        public event ListRemovingEventHandler ItemRemoving;

        protected override void RemoveItem(int itemIndex)
        {
            if (ItemRemoving != null)
            {
                // The item is read before base removal so handlers see the item while it is still
                // in the list.
                var e = new ListRemovingEventArgs(this.Items[itemIndex]);
                ItemRemoving(this, e);
                if (e.Cancel)
                {
                    return;
                }
            }

            base.RemoveItem(itemIndex);
        }
    }

}
