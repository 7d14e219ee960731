using System.Collections;
using JaltaTia.CommonLibrary.GUI.Controls.ListViewXP;

namespace System.Windows.Forms
{
	public enum CheckBoxesTypes { None, Simple, Recursive }

	public delegate void TreeItemCheckEventHandler(object sender, TreeItemCheckEventArgs e);

	public class TreeItemCheckEventArgs : EventArgs
	{
		public readonly TreeListViewItem CheckedItem;
		public readonly CheckState CurrentValue;
		public readonly CheckState NewValue;

		public TreeItemCheckEventArgs(TreeListViewItem item, CheckState currentValue, CheckState newValue)
		{
			CheckedItem = item;
			CurrentValue = currentValue;
			NewValue = newValue;
		}
	}

	/// <summary>
	/// A list view whose items can hold child items. Only the top level rows are shown.
	/// </summary>
	public class TreeListView : ListViewXP
	{
		private TreeListViewItemCollection items;
		private ArrayList aryDisabledItems = new ArrayList();
		private CheckBoxesTypes checkBoxes = CheckBoxesTypes.None;

		public event TreeItemCheckEventHandler TreeItemCheck;
		public event TreeItemCheckEventHandler AfterTreeItemCheck;

		public bool UseXPHighlightStyle;

		public TreeListView()
		{
			items = new TreeListViewItemCollection(this);
		}

		public new TreeListViewItemCollection Items
		{
			get { return items; }
		}

		internal ListViewItemCollection BaseItems
		{
			get { return base.Items; }
		}

		public new CheckBoxesTypes CheckBoxes
		{
			get { return checkBoxes; }
			set
			{
				checkBoxes = value;
				base.CheckBoxes = (value != CheckBoxesTypes.None);
			}
		}

		public IComparer Comparer
		{
			get { return ListViewItemSorter; }
			set { ListViewItemSorter = value; }
		}

		/// <summary>
		/// The checked rows of the list.
		/// </summary>
		public ArrayList GetCheckedItems()
		{
			return new ArrayList(base.CheckedItems);
		}

		/// <summary>
		/// The checked items at every level of the tree.
		/// </summary>
		public TreeListViewItem[] GetAllCheckedItems()
		{
			ArrayList aryChecked = new ArrayList();
			AddChecked(items, aryChecked);
			return (TreeListViewItem[])aryChecked.ToArray(typeof(TreeListViewItem));
		}

		private void AddChecked(TreeListViewItemCollection col, ArrayList aryChecked)
		{
			foreach (TreeListViewItem item in col)
			{
				if (item.Checked)
					aryChecked.Add(item);
				AddChecked(item.Items, aryChecked);
			}
		}

		/// <summary>
		/// State 0 locks the item's check box; any other state frees it.
		/// </summary>
		public void SendDisableCheckMsg(TreeListViewItem item, int state)
		{
			if (state == 0)
				aryDisabledItems.Add(item);
			else
				aryDisabledItems.Remove(item);
		}

		protected override void OnItemCheck(ItemCheckEventArgs ice)
		{
			TreeListViewItem item = (TreeListViewItem)base.Items[ice.Index];
			if (aryDisabledItems.Contains(item))
				ice.NewValue = ice.CurrentValue;
			else if (TreeItemCheck != null)
				TreeItemCheck(this, new TreeItemCheckEventArgs(item, ice.CurrentValue, ice.NewValue));
			base.OnItemCheck(ice);
		}

		protected override void OnItemChecked(ItemCheckedEventArgs e)
		{
			base.OnItemChecked(e);
			if (AfterTreeItemCheck != null)
			{
				CheckState state = e.Item.Checked ? CheckState.Checked : CheckState.Unchecked;
				AfterTreeItemCheck(this, new TreeItemCheckEventArgs((TreeListViewItem)e.Item, state, state));
			}
		}
	}

	public class TreeListViewItem : ListViewItem
	{
		private TreeListViewItemCollection items;
		private TreeListViewItem parent;
		private bool blExpanded;

		public TreeListViewItem(string text) : base(text)
		{
			items = new TreeListViewItemCollection(this);
		}

		public TreeListViewItemCollection Items
		{
			get { return items; }
		}

		public TreeListViewItem Parent
		{
			get { return parent; }
			internal set { parent = value; }
		}

		public bool IsExpanded
		{
			get { return blExpanded; }
		}

		public void Expand()
		{
			blExpanded = true;
		}

		public void Collapse()
		{
			blExpanded = false;
		}

		public CheckState CheckStatus
		{
			get { return Checked ? CheckState.Checked : CheckState.Unchecked; }
		}

		public void Redraw()
		{
			if (ListView != null)
				ListView.RedrawItems(Index, Index, false);
		}
	}

	public class TreeListViewItemCollection : CollectionBase
	{
		private TreeListView owner;
		private TreeListViewItem parent;

		public TreeListViewItemCollection() { }

		internal TreeListViewItemCollection(TreeListView owner)
		{
			this.owner = owner;
		}

		internal TreeListViewItemCollection(TreeListViewItem parent)
		{
			this.parent = parent;
		}

		public TreeListViewItem this[int index]
		{
			get { return (TreeListViewItem)List[index]; }
		}

		public int Add(TreeListViewItem item)
		{
			if (parent != null)
				item.Parent = parent;
			if (owner != null)
				owner.BaseItems.Add(item);
			return List.Add(item);
		}

		public void AddRange(TreeListViewItemCollection col)
		{
			foreach (TreeListViewItem item in col)
				Add(item);
		}

		public bool Contains(TreeListViewItem item)
		{
			return List.Contains(item);
		}

		protected override void OnClear()
		{
			if (owner != null)
				owner.BaseItems.Clear();
		}
	}

	/// <summary>
	/// Orders items by the text of one column.
	/// </summary>
	public class TreeListViewItemCollectionStringComparer : IComparer
	{
		public int Column;
		public SortOrder SortOrder = SortOrder.Ascending;

		public int Compare(object x, object y)
		{
			ListViewItem a = (ListViewItem)x;
			ListViewItem b = (ListViewItem)y;
			string strA = Column < a.SubItems.Count ? a.SubItems[Column].Text : "";
			string strB = Column < b.SubItems.Count ? b.SubItems[Column].Text : "";
			int result = string.Compare(strA, strB);
			return SortOrder == SortOrder.Descending ? -result : result;
		}
	}
}
