/*
 * A Windows Forms demo. When the form loads, the file tree searches the given folder for
 * ImagePackIT types, and Review is enabled only while the tree reports a valid selection. Review
 * copies the checked leaf items into the review list. The bar is then given the total size from
 * the items' tags and the total size after deflating each file in memory.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.GUI.Components;
using JaltaTia.CommonLibrary.GUI.Controls.ProcessList;
using JaltaTia.CommonLibrary.GUI.Forms;
using JaltaTia.CommonLibrary.GUI.Util;

namespace JaltaTia.Examples
{
	/// <summary>
	/// The common library's controls: searches the folder named on the command line for images,
	/// and shows the checked ones with their size before and after deflating them.
	/// Usage: ControlsExample.exe [folder]
	/// </summary>
	public class ControlsExample : Form
	{
		private FileSelectionTreeListView fsv = new FileSelectionTreeListView();
		private FileReviewListView review = new FileReviewListView();
		private VisualCompRep comp;
		private Button btnReview = new Button();

		public ControlsExample(string folder)
		{
			Text = "Controls example - " + folder;
			ClientSize = new Size(568, 720);
			fsv.Dock = DockStyle.Top;
			review.SetBounds(0, 470, 568, 150);
			btnReview.Text = "Review";
			btnReview.Enabled = false;
			btnReview.Click += delegate { Review(); };
			// Review starts disabled and follows every ValidStateChanged report, so it can be
			// pressed only while the tree's selection is valid.
			fsv.ValidStateChanged += delegate(bool blValid) { btnReview.Enabled = blValid; };
			Button btnAbout = new Button();
			btnAbout.Text = "About";
			btnAbout.Click += delegate { new AboutForm(Icon, null, null, Point.Empty).ShowDialog(this); };
			Button btnApps = new Button();
			btnApps.Text = "Open apps";
			btnApps.Click += delegate { new ProcessList(new CompressionTypeEnum[] { CompressionTypeEnum.Word, CompressionTypeEnum.PowerPoint }).ShowDialog(this); };
			// The buttons are 75 wide and 80 apart from x=320: Review at 320, About at 400 and
			// Open apps at 480. This leaves 13 px to the 568 px client edge.
			int x = 320;
			foreach (Button btn in new Button[] { btnReview, btnAbout, btnApps })
			{
				btn.SetBounds(x, 640, 75, 24);
				x += 80;
			}
			Controls.AddRange(new Control[] { fsv, review, btnReview, btnAbout, btnApps });
			Load += delegate
			{
				fsv.SetSearchType(ProductType.ImagePackIT, new SearchTypes());
				fsv.DoSearch(new StringCollection { folder });
			};
		}

		/// <summary>
		/// Lists the checked files and compares their total size with the deflated one.
		/// </summary>
		private void Review()
		{
			ArrayList aryFiles = new ArrayList();
			float fltOriginal = 0;
			long lDeflated = 0;
			foreach (TreeListViewItem item in fsv.GetSelectedItems())
			{
				// Items with children are skipped, so only leaf items are listed and summed.
				if (item.Items.Count > 0)
					continue;
				TreeListViewItemTag tag = (TreeListViewItemTag)item.Tag;
				// The row copies the item's text and its second column, and it carries the same
				// tag as the tree item.
				ListViewItem lvi = new ListViewItem(new string[] { item.Text, item.SubItems[1].Text });
				lvi.Tag = tag;
				aryFiles.Add(lvi);
				// The original total stays in the unit that tag.Size uses. The deflated total is
				// counted in bytes and goes through ConvertBytesToMB before it reaches the bar.
				fltOriginal += tag.Size;
				lDeflated += DeflatedSize(tag.strItemLocation);
			}
			review.ClearItems();
			review.LoadViewItems(aryFiles, ProductType.ImagePackIT);
			// Each review gets a bar of its own.
			Controls.Remove(comp);
			comp = new VisualCompRep();
			comp.Location = new Point(8, 630);
			Controls.Add(comp);
			// The initial size must be set before DoVisualCompression is given the size after
			// compression.
			comp.SetInitialSize(fltOriginal);
			comp.DoVisualCompression(CommonUtil.ConvertBytesToMB(lDeflated));
		}

		private static long DeflatedSize(string strPath)
		{
			// The true argument keeps ms open after the DeflateStream is disposed. Disposing the
			// stream flushes its last block, so ms.Length is read only after the using ends.
			MemoryStream ms = new MemoryStream();
			using (FileStream fs = File.OpenRead(strPath))
			using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true))
				fs.CopyTo(ds);
			return ms.Length;
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			// Without an argument the current folder is searched. The path is made absolute before
			// it reaches the title and the search.
			Application.Run(new ControlsExample(Path.GetFullPath(args.Length > 0 ? args[0] : ".")));
		}
	}
}
