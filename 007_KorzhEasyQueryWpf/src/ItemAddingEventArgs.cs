/*
 * Arguments for ItemAdding: they carry the candidate node and an Accept flag that starts true and
 * that handlers clear to exclude the node.
 */
using System;

namespace Korzh.EasyQuery.Wpf
{
    public class ItemAddingEventArgs: EventArgs
    {
        public ItemAddingEventArgs(EntityTreeNode item)
        {
            Item = item;
            Accept = true;
        }

        public EntityTreeNode Item
        {
            get;
            private set;
        }

        public bool Accept
        {
            get;
            set;
        }

    }
}
