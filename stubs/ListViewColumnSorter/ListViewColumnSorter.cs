// Stand-in for HenIT.Controls.ListViewColumnSorter: only the members the project calls.
// It orders a list view's rows by one column, read as text or as a size such as "1.25 MB";
// clicking a column header sorts by that column, and clicking it again reverses the order.
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace HenIT.Controls
{
	public enum SortColumnTypes { StringType, ByteSize }

	public class ListViewColumnSorter : IComparer
	{
		private ListView listView;
		private SortColumnTypes[] columnTypes;
		private int sortColumn;

		public SortOrder Order { get; set; }

		public ListViewColumnSorter(ref ListView listView, bool sortOnColumnClick, SortColumnTypes[] columnTypes)
		{
			this.listView = listView;
			this.columnTypes = columnTypes;
			Order = SortOrder.Ascending;
			if (sortOnColumnClick)
				listView.ColumnClick += new ColumnClickEventHandler(OnColumnClick);
		}

		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (e.Column == sortColumn)
				Order = Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
			else
			{
				sortColumn = e.Column;
				Order = SortOrder.Ascending;
			}
			listView.Sort();
		}

		public int Compare(object x, object y)
		{
			string a = Text((ListViewItem)x), b = Text((ListViewItem)y);
			int result = sortColumn < columnTypes.Length && columnTypes[sortColumn] == SortColumnTypes.ByteSize
				? Bytes(a).CompareTo(Bytes(b))
				: string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
			return Order == SortOrder.Descending ? -result : result;
		}

		private string Text(ListViewItem item)
		{
			return sortColumn < item.SubItems.Count ? item.SubItems[sortColumn].Text : "";
		}

		private static double Bytes(string size)
		{
			string[] parts = size.Trim().Split(' ');
			double value;
			if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.CurrentCulture, out value))
				return 0;
			string unit = parts.Length > 1 ? parts[1].ToUpperInvariant() : "B";
			int power = unit == "KB" ? 1 : unit == "MB" ? 2 : unit == "GB" ? 3 : 0;
			return value * Math.Pow(1024, power);
		}
	}
}
