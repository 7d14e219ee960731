/*
 * Drives two list controls on a real, shown form. Search fills the folder with files of known
 * sizes, including one sparse file past 4 GB. It searches for image products and pumps messages
 * until the status label reads "Search Complete" or 30 seconds pass. The tests then read labels
 * and tree items. Each test instance has its own form, disposed in Dispose along with the folder.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.GUI.Components;
using JaltaTia.CommonLibrary.GUI.Util;
using Xunit;

namespace JaltaTia.Tests
{
	public class ControlsTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "ctl-" + Guid.NewGuid().ToString("N"));
		private readonly Form form = new Form();

		public void Dispose()
		{
			form.Dispose();
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		private void MakeFile(string name, int mb)
		{
			string path = Path.Combine(dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// mb megabytes of zeros; 0 gives an empty file.
			File.WriteAllBytes(path, new byte[mb * 1024 * 1024]);
		}

		private static string Text(Control c, string name)
		{
			// The first match, searched through nested controls. Indexing throws if none is found.
			return c.Controls.Find(name, true)[0].Text;
		}

		/// <summary>Searches dir for images on a shown form, as a program does.</summary>
		private FileSelectionTreeListView Search()
		{
			MakeFile("a.jpg", 1);
			MakeFile("sub/b.png", 2);
			MakeFile("sub/c.jpeg", 1);
			MakeFile("sub/notes.txt", 1);
			// Past 4 GB, as mail stores grow; sparse, so it takes no room.
			MakeFile("big/huge.jpg", 0);
			using (FileStream fs = File.OpenWrite(Path.Combine(dir, "big/huge.jpg")))
				fs.SetLength((4096L + 1) * 1024 * 1024);
			FileSelectionTreeListView fsv = new FileSelectionTreeListView();
			form.Controls.Add(fsv);
			form.Show();
			fsv.SetSearchType(ProductType.ImagePackIT, new SearchTypes());
			// The search completes asynchronously; the loop below pumps messages until the label
			// changes.
			fsv.DoSearch(new StringCollection { dir });
			DateTime end = DateTime.Now.AddSeconds(30);
			while (Text(fsv, "lblSearchInfo") != "Search Complete" && DateTime.Now < end)
				Application.DoEvents();
			Assert.Equal("Search Complete", Text(fsv, "lblSearchInfo"));
			return fsv;
		}

		private static TreeListViewItem Folder(FileSelectionTreeListView fsv, string name)
		{
			// Matches on the item text's end after trimming a trailing separator. Returns null if
			// no folder matches.
			foreach (TreeListViewItem item in fsv.GetItems())
				if (item.Text.TrimEnd(Path.DirectorySeparatorChar).EndsWith(name))
					return item;
			return null;
		}

		// One search in the run: a second control searching in the same process has been seen to
		// miss its "Search Complete" under Mono now and then.
		[Fact]
		public void SearchFindsAndCountsTheProductsTypesAndCheckingAFolderChecksItsFiles()
		{
			FileSelectionTreeListView fsv = Search();
			// Four images: a.jpg 1 MB + b.png 2 MB + c.jpeg 1 MB + huge.jpg 4097 MB = 4101 MB.
			// notes.txt is not counted.
			Assert.Equal("Images Found : 4 (4101 MB)", Text(fsv, "lblPresFound"));
			Assert.Equal("4097 MB", Folder(fsv, "big").SubItems[1].Text);
			TreeListViewItem sub = Folder(fsv, "sub");
			string[] names = { sub.Items[0].Text, sub.Items[1].Text };
			Array.Sort(names);
			Assert.Equal(new[] { "b.png", "c.jpeg" }, names);
			// The folder total is b.png 2 MB + c.jpeg 1 MB = 3 MB, again without notes.txt.
			Assert.Equal("3 MB", sub.SubItems[1].Text);

			// Checking the folder while it is collapsed still checks both files, and it updates
			// the count and the selection label.
			sub.Checked = true;
			Assert.True(sub.Items[0].Checked && sub.Items[1].Checked);
			Assert.Equal(2, fsv.SelectedFileCount);
			Assert.Equal("Images Selected : 2 (3 MB)", Text(fsv, "lblPresentationSelected"));
			// Shown, the files follow the folder through their own check events.
			sub.Expand();
			sub.Checked = false;
			Assert.False(sub.Items[0].Checked || sub.Items[1].Checked);
			Assert.Equal(0, fsv.SelectedFileCount);
		}

		[Fact]
		public void FileReviewListViewSortsBySize()
		{
			FileReviewListView review = new FileReviewListView();
			System.Collections.ArrayList items = new System.Collections.ArrayList();
			foreach (string[] row in new[] { new[] { "a.jpg", "9 MB" }, new[] { "b.jpg", "10 MB" }, new[] { "c.jpg", "2 MB" } })
				items.Add(new ListViewItem(row));
			form.Controls.Add(review);
			form.Show();
			review.LoadViewItems(items, ProductType.ImagePackIT);
			ListView lv = (ListView)review.Controls[0];
			// OnColumnClick is protected, so it is invoked by reflection to click column 1. The
			// expected order 2, 9, 10 MB is numeric; a text sort would put "10 MB" first.
			typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(lv, new object[] { new ColumnClickEventArgs(1) });
			Assert.Equal(new[] { "c.jpg", "a.jpg", "b.jpg" }, new[] { lv.Items[0].Text, lv.Items[1].Text, lv.Items[2].Text });
		}
	}
}
