// STAND-IN for Outlook's PropertyPages and PropertyPage (Microsoft.Office.Interop.Outlook): the
// pages an add-in adds to the options dialog, and what the dialog calls on them.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
	public interface PropertyPage
	{
		bool Dirty { get; }
		void Apply();
	}

	public class PropertyPages
	{
		internal class Entry
		{
			public object Page;
			public string Title;
		}

		internal readonly List<Entry> Entries = new List<Entry>();

		public void Add(object Page, string Title)
		{
			Entry entry = new Entry();
			entry.Page = Page;
			entry.Title = Title;
			Entries.Add(entry);
		}
	}
}
