// The TreeListView family beside SelectedTreeListViewItemCollection.cs: only the members that the
// library's controls call, written from those callers.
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
	/// A list view whose items can hold child items. The top level rows are always shown; the
	/// children of an expanded row are shown, indented, below it. Clicking a row's icon expands or
	/// collapses it. With Recursive check boxes, checking a row checks its children.
	/// </summary>
	public class TreeListView : ListViewXP
	{
		private TreeListViewItemCollection items;
		private ArrayList aryDisabledItems = new ArrayList();
		private CheckBoxesTypes checkBoxes = CheckBoxesTypes.None;
		private IComparer comparer;
		// Set while rows are shown or hidden, or a locked row is set back, so that no check event
		// is raised for them.
		private bool blQuiet;

		public event TreeItemCheckEventHandler TreeItemCheck;
		public event TreeItemCheckEventHandler AfterTreeItemCheck;

		public bool UseXPHighlightStyle;

		public TreeListView()
		{
			items = new TreeListViewItemCollection(this);
			View = View.Details;
			FullRowSelect = true;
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

		/// <summary>
		/// Orders the rows of each level of the tree; the rows stay under their parents.
		/// </summary>
		public IComparer Comparer
		{
			get { return comparer; }
			set { comparer = value; }
		}

		/// <summary>
		/// The checked items at every level of the tree, shown or not.
		/// </summary>
		public ArrayList GetCheckedItems()
		{
			return new ArrayList(GetAllCheckedItems());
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
			if (aryDisabledItems.Contains(base.Items[ice.Index]))
				ice.NewValue = ice.CurrentValue;
			base.OnItemCheck(ice);
		}

		/// <summary>
		/// TreeItemCheck is raised once the row holds its new state; then its children follow it,
		/// each shown child raising its own events, and AfterTreeItemCheck closes the change.
		/// </summary>
		protected override void OnItemChecked(ItemCheckedEventArgs e)
		{
			base.OnItemChecked(e);
			if (blQuiet)
				return;
			TreeListViewItem item = (TreeListViewItem)e.Item;
			if (aryDisabledItems.Contains(item))
			{
				// Mono changes the state whatever OnItemCheck left in NewValue, so it is set back.
				blQuiet = true;
				item.Checked = !item.Checked;
				blQuiet = false;
				return;
			}
			CheckState newValue = item.Checked ? CheckState.Checked : CheckState.Unchecked;
			CheckState oldValue = item.Checked ? CheckState.Unchecked : CheckState.Checked;
			if (TreeItemCheck != null)
				TreeItemCheck(this, new TreeItemCheckEventArgs(item, oldValue, newValue));
			if (checkBoxes == CheckBoxesTypes.Recursive)
				CheckChildren(item);
			if (AfterTreeItemCheck != null)
				AfterTreeItemCheck(this, new TreeItemCheckEventArgs(item, oldValue, newValue));
		}

		private void CheckChildren(TreeListViewItem item)
		{
			foreach (TreeListViewItem child in item.Items)
			{
				if (child.Checked == item.Checked || aryDisabledItems.Contains(child))
					continue;
				child.Checked = item.Checked;
				// A hidden row raises no event, so its own children are set here.
				if (child.ListView == null)
					CheckChildren(child);
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			TreeListViewItem item = GetItemAt(e.X, e.Y) as TreeListViewItem;
			if (item == null || item.Items.Count == 0 || !item.GetBounds(ItemBoundsPortion.Icon).Contains(e.Location))
				return;
			if (item.IsExpanded)
				item.Collapse();
			else
				item.Expand();
		}

		/// <summary>
		/// Puts a row into the list at index, with its children below it when it is expanded.
		/// Returns the index after the last row put in.
		/// </summary>
		internal int ShowRow(TreeListViewItem item, int index, int indent)
		{
			blQuiet = true;
			try
			{
				item.IndentCount = indent;
				base.Items.Insert(index++, item);
			}
			finally
			{
				blQuiet = false;
			}
			if (item.IsExpanded)
				index = ShowChildren(item, index);
			return index;
		}

		internal int ShowChildren(TreeListViewItem item, int index)
		{
			item.Items.Sort(comparer);
			foreach (TreeListViewItem child in item.Items)
				index = ShowRow(child, index, item.IndentCount + 1);
			return index;
		}

		internal void HideChildren(TreeListViewItem item)
		{
			foreach (TreeListViewItem child in item.Items)
			{
				if (child.ListView != this)
					continue;
				HideChildren(child);
				base.Items.Remove(child);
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

		/// <summary>
		/// Shows the children below the row, when the row itself is shown.
		/// </summary>
		public void Expand()
		{
			if (blExpanded)
				return;
			blExpanded = true;
			TreeListView tlv = ListView as TreeListView;
			if (tlv != null)
				tlv.ShowChildren(this, Index + 1);
		}

		public void Collapse()
		{
			if (!blExpanded)
				return;
			TreeListView tlv = ListView as TreeListView;
			if (tlv != null)
				tlv.HideChildren(this);
			blExpanded = false;
		}

		public CheckState CheckStatus
		{
			get { return Checked ? CheckState.Checked : CheckState.Unchecked; }
		}

		public void Redraw()
		{
			if (ListView != null)
				ListView.Invalidate(Bounds);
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

		/// <summary>
		/// Adds the item in the order of the list's Comparer. A top level item is shown at once; a
		/// child is shown when its parent is shown and expanded.
		/// </summary>
		public int Add(TreeListViewItem item)
		{
			if (parent != null)
				item.Parent = parent;
			int index = Count;
			if (owner != null && owner.Comparer != null)
				while (index > 0 && owner.Comparer.Compare(item, List[index - 1]) < 0)
					index--;
			List.Insert(index, item);
			if (owner != null)
				owner.ShowRow(item, index + 1 < Count ? this[index + 1].Index : owner.BaseItems.Count, 0);
			else if (parent != null && parent.IsExpanded && parent.ListView != null)
			{
				parent.Collapse();
				parent.Expand();
			}
			return index;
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

		internal void Sort(IComparer comparer)
		{
			if (comparer != null)
				InnerList.Sort(comparer);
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
