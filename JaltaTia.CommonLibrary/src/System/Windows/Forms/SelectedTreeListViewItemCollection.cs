/*
 * Gives a ListView's selected-items collection a TreeListViewItem indexer and typed Contains and
 * IndexOf, all passing through to the base collection.
 */
using System;

namespace System.Windows.Forms
{
    public class SelectedTreeListViewItemCollection : ListView.SelectedListViewItemCollection
    {
        new public TreeListViewItem this[int index]
        {
            get
            {
                // The cast throws InvalidCastException if the selected item is not a
                // TreeListViewItem.
                return (TreeListViewItem)base[index];
            }
        }
        public SelectedTreeListViewItemCollection(TreeListView TreeListView) : base(TreeListView)
        {

        }
        new public bool Contains(TreeListViewItem item)
        {
            return base.Contains(item);
        }
        new public int IndexOf(TreeListViewItem item)
        {
            return base.IndexOf(item);
        }
    }
}
