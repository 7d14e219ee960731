/*
 * Runs the Outlook add-in's send-time attachment handling on real mail items built from generated
 * files. Send calls the Compression steps in the same order as App.ItemSend: check for the mark,
 * save attachments, optimise on a worker thread, then delete, upload and mark. The asserts read
 * back the sorted attachment names and the saved contents. App.Config, App.compressionTypes and
 * App.CompressForm are static and shared between tests. The constructor resets the config into a
 * per-test folder, and Send's finally clears the form.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using JaltaTia.MailPackITMO;
using JaltaTia.MailPackITMO.GUI;
using Xunit;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace JaltaTia.Tests
{
	// The add-in past App.Initialise and its trial check (there is no licence here): each test
	// drives Compression through the steps that App.ItemSend joins.
	public class AddInTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own folder, which
		/// Dispose deletes recursively.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "addin-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Mails are created through this Application object, and no test here sends them.
		/// </summary>
		readonly Outlook.Application outlook = new Outlook.Application();

		public AddInTests()
		{
			Directory.CreateDirectory(dir);
			// Set before Clear so that OptionPage.Apply and App.Config.Load in the options test
			// write and read a file inside this test's folder.
			App.configFileLocation = Path.Combine(dir, "mptconfig.xml");
			// App.Config is static, so values a previous test left, such as CompressionMode, are
			// dropped here.
			App.Config.Clear();
			App.Config.AddElement("DontShowQuestion", "1");
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Builds a real file from the extension: .jpg is a 1600x1200 photo at quality 98, .docx
		/// comes from WordTests, and .gif is a 400x300 picture. Only other extensions use size, as
		/// that many 'x' characters.
		/// </summary>
		string MakeFile(string name, int size)
		{
			string path = Path.Combine(dir, name);
			if (name.EndsWith(".jpg"))
				using (var photo = ICLTests.MakePhoto(1600, 1200))
					ICLTests.SaveJpeg(photo, path, 98);
			else if (name.EndsWith(".docx"))
				WordTests.MakeDocument(path);
			else if (name.EndsWith(".gif"))
				using (var picture = ICLTests.MakePhoto(400, 300))
					picture.Save(path, System.Drawing.Imaging.ImageFormat.Gif);
			else
				File.WriteAllText(path, new string('x', size));
			return path;
		}

		/// <summary>
		/// Each file is added by value at position 1 under its own file name. Position does not
		/// matter to the asserts, because Names sorts the names.
		/// </summary>
		Outlook.MailItem Mail(params string[] files)
		{
			Outlook.MailItem mail = (Outlook.MailItem)outlook.CreateItem(Outlook.OlItemType.olMailItem);
			foreach (string file in files)
				mail.Attachments.Add(file, Outlook.OlAttachmentType.olByValue, 1, Path.GetFileName(file));
			return mail;
		}

		// App.ItemSend from its trial check on; cancel presses the progress form's Cancel.
		static void Send(Outlook.MailItem mail, CompressionMode mode, string temp, bool cancel = false, Action beforeRun = null)
		{
			// Stored as the enum's integer value. Each call overwrites it, so a later Send on the
			// same mail can run a different mode.
			App.Config.AddElement("CompressionMode", ((int)mode).ToString());
			Compression compression = new Compression(temp);
			// Returns with the mail untouched when it already carries the mark or the attachments
			// can't be saved. MarkedMailIsLeftAloneAndARunMarksIt relies on the first branch.
			if (compression.IsAlreadyCompressed(mail) || !compression.SaveAttachmentsToDisk(mail))
				return;
			App.compressionTypes = compression.GetCMLCompressionTypes();
			App.CompressForm = new CompressForm();
			// 100 progress units per attachment; for example, 3 attachments give a maximum of 300.
			App.CompressForm.SetProgressBarMaximum(mail.Attachments.Count * 100);
			// Hooked before Show so that the Cancel click below reaches compression.Cancel.
			App.CompressForm.Cancel += delegate { compression.Cancel(); };
			App.CompressForm.Show();
			try
			{
				if (cancel)
					((Button)App.CompressForm.Controls[1]).PerformClick();
				// Runs after the attachments are on disk but before optimising, so a test can
				// change the temp folder in between. ZipFailureKeepsTheOriginals uses this.
				if (beforeRun != null)
					beforeRun();
				// On its own thread while this one pumps messages, as App.StartCompression.
				Thread worker = new Thread(compression.OptimiseFiles);
				// Must be set before Start, because a thread's apartment state can't be changed
				// once it runs.
				worker.SetApartmentState(ApartmentState.STA);
				worker.Start();
				// Polls every 50 ms and pumps this thread's messages in between, so the progress
				// form keeps working while the worker runs.
				while (!worker.Join(50))
					Application.DoEvents();
				// A cancelled run skips delete, upload and mark, so the mail keeps its attachments
				// and has no mark, as CancelLeavesTheMailAsItWas checks.
				if (compression.Cancelled)
					return;
				// The old attachments are removed first, then the results are uploaded, then the
				// mail is marked. The mark is what IsAlreadyCompressed finds on a later Send.
				compression.DeleteMarkedAttachments(mail);
				compression.UploadAttachments(mail);
				compression.MarkAsCompressed(mail);
			}
			finally
			{
				// Runs on every exit, including the cancelled return and exceptions, so no open
				// form stays in App.CompressForm for the next test.
				compression.Dispose();
				App.CompressForm.Close();
				App.CompressForm = null;
			}
		}

		/// <summary>
		/// Outlook attachments are numbered from 1. The path is returned even when no attachment
		/// matches, so a later FileInfo or ZipFile on it fails rather than reading stale data.
		/// </summary>
		string Sent(Outlook.MailItem mail, string name)
		{
			string path = Path.Combine(dir, "sent-" + name);
			for (int i = 1; i <= mail.Attachments.Count; i++)
				if (mail.Attachments[i].FileName == name)
					mail.Attachments[i].SaveAsFile(path);
			return path;
		}

		/// <summary>
		/// Sorted ordinally and joined with ';', so the asserts don't depend on Outlook's
		/// attachment order; for example, "attachments.zip;notes.txt.txt".
		/// </summary>
		static string Names(Outlook.MailItem mail)
		{
			var names = new System.Collections.Generic.List<string>();
			for (int i = 1; i <= mail.Attachments.Count; i++)
				names.Add(mail.Attachments[i].FileName);
			names.Sort(StringComparer.Ordinal);
			return string.Join(";", names);
		}

		[Fact]
		public void ZipOnlyZipsAllButArchivesAndLeavesANote()
		{
			// photo and notes go into attachments.zip, and each is replaced by a note named after
			// it plus .txt. old.zip is neither zipped nor noted, so the archive holds 2 entries.
			Outlook.MailItem mail = Mail(MakeFile("photo.jpg", 0), MakeFile("notes.txt", 5000), MakeFile("old.zip", 100));
			Send(mail, CompressionMode.ZipOnly, Path.Combine(dir, "Temp"));

			Assert.Equal("attachments.zip;notes.txt.txt;old.zip;photo.jpg.txt", Names(mail));
			using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(Sent(mail, "attachments.zip")))
				Assert.Equal(2, z.Count);
		}

		[Fact]
		public void ZipFailureKeepsTheOriginals()
		{
			string temp = Path.Combine(dir, "Temp");
			Outlook.MailItem mail = Mail(MakeFile("notes.txt", 5000), MakeFile("data.txt", 5000));
			// A directory at the path where attachments.zip would be written makes writing the
			// archive fail. The mail then keeps both originals and gets no notes.
			Send(mail, CompressionMode.ZipOnly, temp, beforeRun: () => Directory.CreateDirectory(Path.Combine(temp, "output", "attachments.zip")));

			Assert.Equal("data.txt;notes.txt", Names(mail));
		}

		// The summary's sizes cover the attachment left as it was (the gif) on both sides.
		[Fact]
		public void OptimiseOnlyReplacesFilesWithSmallerOnesAndASummary()
		{
			string photo = MakeFile("photo.jpg", 0), report = MakeFile("report.docx", 0), logo = MakeFile("logo.gif", 0);
			// Adds docx to the types to optimise, so report.docx is replaced. gif is not added.
			OptionPage.AddFileTypeToCompressList("docx");
			Outlook.MailItem mail = Mail(photo, report, logo);
			Send(mail, CompressionMode.OptimiseOnly, Path.Combine(dir, "Temp"));

			Assert.Equal("Optimised By MailPackIT MO.txt;logo.gif;photo.jpg;report.docx", Names(mail));
			long newPhoto = new FileInfo(Sent(mail, "photo.jpg")).Length, newReport = new FileInfo(Sent(mail, "report.docx")).Length;
			Assert.True(newPhoto < new FileInfo(photo).Length);
			Assert.True(newReport < new FileInfo(report).Length);
			// Expected new size = optimised photo + optimised report + untouched logo, formatted
			// by ConvertBytesToString and placed after the label and two tabs.
			Assert.Contains("New size of attachments\t\t" + JaltaTia.CommonLibrary.CommonUtil.ConvertBytesToString(newPhoto + newReport + new FileInfo(logo).Length),
				File.ReadAllText(Sent(mail, "Optimised By MailPackIT MO.txt")));
		}

		[Fact]
		public void OptimiseAndZipZipsTheOptimisedFiles()
		{
			string photo = MakeFile("photo.jpg", 0);
			Outlook.MailItem mail = Mail(photo, MakeFile("notes.txt", 5000));
			Send(mail, CompressionMode.OptimiseAndZip, Path.Combine(dir, "Temp"));

			Assert.Equal("attachments.zip;notes.txt.txt;photo.jpg.txt", Names(mail));
			using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(Sent(mail, "attachments.zip")))
			{
				// Two attachments give three entries. The photo entry is smaller than the original
				// file, which shows that optimising happened before zipping.
				Assert.Equal(3, z.Count);
				Assert.True(z.GetEntry("photo.jpg").Size < new FileInfo(photo).Length);
			}
		}

		[Fact]
		public void MarkedMailIsLeftAloneAndARunMarksIt()
		{
			Outlook.MailItem mail = Mail(MakeFile("notes.txt", 5000));
			Send(mail, CompressionMode.ZipOnly, Path.Combine(dir, "Temp"));
			Assert.Equal("attachments.zip;notes.txt.txt", Names(mail));

			// The mail is now marked, so this Send returns at IsAlreadyCompressed and the names
			// stay the same.
			Send(mail, CompressionMode.ZipOnly, Path.Combine(dir, "Temp"));
			Assert.Equal("attachments.zip;notes.txt.txt", Names(mail));
		}

		[Fact]
		public void InlineHtmlImageIsSkipped()
		{
			Outlook.MailItem mail = (Outlook.MailItem)outlook.CreateItem(Outlook.OlItemType.olMailItem);
			// The body refers to logo.txt by cid. That attachment therefore stays outside the zip
			// with no note, while notes.txt is zipped.
			mail.HTMLBody = "<img src=\"cid:logo.txt\">";
			mail.Attachments.Add(MakeFile("logo.txt", 500), Outlook.OlAttachmentType.olByValue, 1, "logo.txt");
			mail.Attachments.Add(MakeFile("notes.txt", 5000), Outlook.OlAttachmentType.olByValue, 1, "notes.txt");
			Send(mail, CompressionMode.ZipOnly, Path.Combine(dir, "Temp"));

			Assert.Equal("attachments.zip;logo.txt;notes.txt.txt", Names(mail));
		}

		[Fact]
		public void CancelLeavesTheMailAsItWas()
		{
			Outlook.MailItem mail = Mail(MakeFile("notes.txt", 5000), MakeFile("data.txt", 5000));
			Send(mail, CompressionMode.ZipOnly, Path.Combine(dir, "Temp"), cancel: true);

			Assert.Equal("data.txt;notes.txt", Names(mail));
			// A fresh Compression with its own temp folder finds no mark on the mail.
			Assert.False(new Compression(Path.Combine(dir, "Temp2")).IsAlreadyCompressed(mail));
		}

		[Fact]
		public void OptionPageSavesSettingsThatReadBack()
		{
			// The asserts below show that this radio button selects OptimiseAndZip and that the
			// checkbox stores AddSummary. Changing either sets Dirty, and Apply writes the config
			// file.
			using (OptionPage page = new OptionPage())
			{
				((RadioButton)page.Controls[1].Controls[2]).Checked = true;
				((CheckBox)page.Controls[3]).Checked = false;
				Assert.True(page.Dirty);
				page.Apply();
			}

			// Cleared first, so the asserts see only what Load read from disk.
			App.Config.Clear();
			Assert.True(App.Config.Load(App.configFileLocation));
			Assert.Equal(CompressionMode.OptimiseAndZip, App.CompressionMode);
			Assert.Equal(0, App.Config.GetElementInt("AddSummary", 1));
			// Accepts an upper-case extension with its leading dot. gif counts as compressible but
			// is not in the options list.
			Assert.True(OptionPage.IsFormatToCompress(".JPG"));
			Assert.True(OptionPage.CanCompressButNotInOptions("gif"));
		}
	}
}
