// STAND-IN for Outlook's Application object (Microsoft.Office.Interop.Outlook), which can't run
// here. It has the events the add-in hooks, makes mail items, and gives a host what Outlook's own
// user interface would do: sending an item raises ItemSend, and ShowOptionsDialog raises
// OptionsPagesAdd and shows the pages added.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
	public delegate void ApplicationEvents_10_ItemSendEventHandler(object Item, ref bool Cancel);
	public delegate void ApplicationEvents_10_OptionsPagesAddEventHandler(PropertyPages Pages);

	public enum OlItemType
	{
		olMailItem = 0
	}

	public class Application
	{
		public event ApplicationEvents_10_ItemSendEventHandler ItemSend;
		public event ApplicationEvents_10_OptionsPagesAddEventHandler OptionsPagesAdd;

		public object CreateItem(OlItemType ItemType)
		{
			return new MailItem(this);
		}

		// Raised by MailItem.Send; a handler that sets cancel stops the send.
		internal bool RaiseItemSend(object item)
		{
			bool cancel = false;
			if (ItemSend != null)
				ItemSend(item, ref cancel);
			return !cancel;
		}

		/// <summary>
		/// Outlook's Tools/Options dialog: a tab for each page that the OptionsPagesAdd handlers add.
		/// OK applies the pages that say they have changes.
		/// </summary>
		public DialogResult ShowOptionsDialog()
		{
			PropertyPages pages = new PropertyPages();
			if (OptionsPagesAdd != null)
				OptionsPagesAdd(pages);

			using (Form form = new Form())
			{
				TabControl tabs = new TabControl();
				tabs.Dock = DockStyle.Fill;
				foreach (PropertyPages.Entry entry in pages.Entries)
				{
					TabPage tab = new TabPage(entry.Title);
					Control control = entry.Page as Control;
					if (control != null)
					{
						control.Dock = DockStyle.Fill;
						tab.Controls.Add(control);
					}
					tabs.TabPages.Add(tab);
				}

				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				FlowLayoutPanel buttons = new FlowLayoutPanel();
				buttons.FlowDirection = FlowDirection.RightToLeft;
				buttons.Dock = DockStyle.Bottom;
				buttons.Height = 34;
				buttons.Controls.Add(cancel);
				buttons.Controls.Add(ok);

				form.Text = "Options";
				form.ClientSize = new Size(460, 420);
				form.Controls.Add(tabs);
				form.Controls.Add(buttons);
				form.AcceptButton = ok;
				form.CancelButton = cancel;

				DialogResult result = form.ShowDialog();
				if (result == DialogResult.OK)
				{
					foreach (PropertyPages.Entry entry in pages.Entries)
					{
						PropertyPage page = entry.Page as PropertyPage;
						if (page != null && page.Dirty)
							page.Apply();
					}
				}
				// The pages belong to the add-ins that made them.
				tabs.TabPages.Clear();
				foreach (PropertyPages.Entry entry in pages.Entries)
					if (entry.Page is Control)
						((Control)entry.Page).Parent = null;
				return result;
			}
		}
	}
}
