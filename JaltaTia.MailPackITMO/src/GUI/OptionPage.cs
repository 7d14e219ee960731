/*
 * Shows the settings and writes them back. The constructor fills the controls from App.Config.
 * Control changes and the arrow buttons set dirty, and Apply writes every setting and saves the
 * config file. Its static helpers read and write the two type lists straight in App.Config, apart
 * from the page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace JaltaTia.MailPackITMO.GUI
{
	/// <summary>
	/// The add-in's page in Outlook's options dialog. It shows and saves the settings kept in
	/// mptconfig.xml: Enabled, CompressionMode, the file types to optimise and not to, AddSummary,
	/// ReplaceZippedAttachments and DontShowQuestion. The type lists are kept as "jpg;ppt;doc;".
	/// </summary>
	public class OptionPage : UserControl, Outlook.PropertyPage
	{
		/// <summary>
		/// Config keys of the two type lists, shared by the static helpers and the page.
		/// </summary>
		private const string TypesToCompressKey = "TypesToCompress";
		private const string TypesToNotCompressKey = "TypesToNotCompress";

		private CheckBox chkEnabled;
		private GroupBox grpMode;
		private RadioButton rbZipOnly;
		private RadioButton rbOptimiseOnly;
		private RadioButton rbOptimiseAndZip;
		private GroupBox grpTypes;
		private Label lblCompress;
		private Label lblNotCompress;
		private ListBox lstCompress;
		private ListBox lstNotCompress;
		private Button btnToNotCompress;
		private Button btnToCompress;
		private CheckBox chkAddSummary;
		private CheckBox chkReplaceZipped;
		private CheckBox chkDontShowQuestion;
		private bool dirty = false;

		public OptionPage()
		{
			InitializeComponent();
			LoadSettings();
		}

		#region Static helpers
		//--------------------------------------------------
		// Extensions are compared without their dot and without regard to case.
		private static string Normalise(string extension)
		{
			// For example, ".JPG" becomes "jpg".
			return extension.TrimStart('.').ToLower();
		}

		private static List<string> GetTypes(string key, string defaultTypes)
		{
			// Passes the defaults to GetElement, lowercases the whole value and splits it on ';'
			// without empty entries. For example, "Jpg;PPT;" gives [jpg, ppt].
			return new List<string>(App.Config.GetElement(key, defaultTypes).ToLower().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// Writes a ';' after each type, so [jpg, ppt] gives "jpg;ppt;" and an empty list gives an
		/// empty string. This only changes App.Config in memory.
		/// </summary>
		private static void SetTypes(string key, IEnumerable<string> types)
		{
			string value = string.Empty;
			foreach (string type in types)
				value += type + ";";
			App.Config.AddElement(key, value);
		}

		/// <summary>Moves the type into the list to optimise. The caller saves the config.</summary>
		public static void AddFileTypeToCompressList(string extension)
		{
			string type = Normalise(extension);
			List<string> compress = GetTypes(TypesToCompressKey, App.defaultTypesToCompress);
			List<string> notCompress = GetTypes(TypesToNotCompressKey, App.defaultTypesToNotCompress);

			// Keeps the type listed once, and takes it out of the other list so that it is in only
			// one of them.
			if (!compress.Contains(type))
				compress.Add(type);
			notCompress.Remove(type);

			SetTypes(TypesToCompressKey, compress);
			SetTypes(TypesToNotCompressKey, notCompress);
		}

		public static bool IsFormatToCompress(string extension)
		{
			// Reads the config at each call, so a change made by Apply or
			// AddFileTypeToCompressList counts at once.
			return GetTypes(TypesToCompressKey, App.defaultTypesToCompress).Contains(Normalise(extension));
		}

		/// <summary>A type that could be optimised, but is listed not to be.</summary>
		public static bool CanCompressButNotInOptions(string extension)
		{
			return GetTypes(TypesToNotCompressKey, App.defaultTypesToNotCompress).Contains(Normalise(extension));
		}
		#endregion Static helpers

		#region PropertyPage
		public bool Dirty
		{
			get { return dirty; }
		}

		public void Apply()
		{
			App.Config.AddElement("Enabled", chkEnabled.Checked ? "1" : "0");

			// ZipOnly is used when neither of the other buttons is checked. The mode is stored as
			// its number, so OptimiseAndZip is stored as "2".
			CompressionMode mode = CompressionMode.ZipOnly;
			if (rbOptimiseOnly.Checked)
				mode = CompressionMode.OptimiseOnly;
			else if (rbOptimiseAndZip.Checked)
				mode = CompressionMode.OptimiseAndZip;
			App.Config.AddElement("CompressionMode", ((int)mode).ToString());

			// The lists are taken from the list boxes, so moves made with the arrow buttons only
			// reach the config here.
			List<string> compress = new List<string>();
			foreach (string type in lstCompress.Items)
				compress.Add(type);
			List<string> notCompress = new List<string>();
			foreach (string type in lstNotCompress.Items)
				notCompress.Add(type);
			SetTypes(TypesToCompressKey, compress);
			SetTypes(TypesToNotCompressKey, notCompress);

			App.Config.AddElement("AddSummary", chkAddSummary.Checked ? "1" : "0");
			App.Config.AddElement("ReplaceZippedAttachments", chkReplaceZipped.Checked ? "1" : "0");
			App.Config.AddElement("DontShowQuestion", chkDontShowQuestion.Checked ? "1" : "0");
			// The settings above are written to the file only by this call.
			App.Config.Save(App.configFileLocation);

			// A failed licence or trial check keeps the add-in off whatever is chosen here.
			App.AddinEnabled = chkEnabled.Checked && !App.AddinCompletelyDisabled;
			dirty = false;
		}
		#endregion PropertyPage

		//--------------------------------------------------
		private void LoadSettings()
		{
			// Enabled defaults to 1 when absent. A failed licence or trial check leaves the box
			// unchangeable.
			chkEnabled.Checked = App.Config.GetElementInt("Enabled", 1) > 0;
			chkEnabled.Enabled = !App.AddinCompletelyDisabled;

			// Any value other than the two optimise modes selects ZipOnly.
			switch (App.CompressionMode)
			{
				case CompressionMode.OptimiseOnly: rbOptimiseOnly.Checked = true; break;
				case CompressionMode.OptimiseAndZip: rbOptimiseAndZip.Checked = true; break;
				default: rbZipOnly.Checked = true; break;
			}

			foreach (string type in GetTypes(TypesToCompressKey, App.defaultTypesToCompress))
				lstCompress.Items.Add(type);
			foreach (string type in GetTypes(TypesToNotCompressKey, App.defaultTypesToNotCompress))
				lstNotCompress.Items.Add(type);

			chkAddSummary.Checked = App.Config.GetElementInt("AddSummary", 1) > 0;
			chkReplaceZipped.Checked = App.Config.GetElementInt("ReplaceZippedAttachments", 1) > 0;
			chkDontShowQuestion.Checked = App.Config.GetElementInt("DontShowQuestion", 0) > 0;
			// The handlers are already hooked by InitializeComponent, so setting Checked above has
			// set dirty. It is reset here so that a freshly loaded page is not dirty.
			dirty = false;
		}

		private void setting_Changed(object sender, EventArgs e)
		{
			dirty = true;
		}

		private static void MoveSelected(ListBox from, ListBox to)
		{
			// Does nothing when nothing is selected. Only one item moves at a time.
			if (from.SelectedItem == null)
				return;

			// Adds before removing, because removing first would change SelectedItem.
			to.Items.Add(from.SelectedItem);
			from.Items.Remove(from.SelectedItem);
		}

		private void btnToNotCompress_Click(object sender, EventArgs e)
		{
			MoveSelected(lstCompress, lstNotCompress);
			// Dirty is set even when nothing was selected.
			dirty = true;
		}

		private void btnToCompress_Click(object sender, EventArgs e)
		{
			MoveSelected(lstNotCompress, lstCompress);
			dirty = true;
		}

		private void InitializeComponent()
		{
			this.chkEnabled = new CheckBox();
			this.grpMode = new GroupBox();
			this.rbZipOnly = new RadioButton();
			this.rbOptimiseOnly = new RadioButton();
			this.rbOptimiseAndZip = new RadioButton();
			this.grpTypes = new GroupBox();
			this.lblCompress = new Label();
			this.lblNotCompress = new Label();
			this.lstCompress = new ListBox();
			this.lstNotCompress = new ListBox();
			this.btnToNotCompress = new Button();
			this.btnToCompress = new Button();
			this.chkAddSummary = new CheckBox();
			this.chkReplaceZipped = new CheckBox();
			this.chkDontShowQuestion = new CheckBox();
			this.SuspendLayout();

			this.chkEnabled.Location = new Point(12, 8);
			this.chkEnabled.Size = new Size(400, 20);
			this.chkEnabled.Text = "Compress attachments when sending";
			this.chkEnabled.CheckedChanged += new EventHandler(this.setting_Changed);

			this.rbZipOnly.Location = new Point(12, 18);
			this.rbZipOnly.Size = new Size(380, 20);
			this.rbZipOnly.Text = "Zip attachments";
			this.rbZipOnly.CheckedChanged += new EventHandler(this.setting_Changed);
			this.rbOptimiseOnly.Location = new Point(12, 40);
			this.rbOptimiseOnly.Size = new Size(380, 20);
			this.rbOptimiseOnly.Text = "Optimise attachments";
			this.rbOptimiseOnly.CheckedChanged += new EventHandler(this.setting_Changed);
			this.rbOptimiseAndZip.Location = new Point(12, 62);
			this.rbOptimiseAndZip.Size = new Size(380, 20);
			this.rbOptimiseAndZip.Text = "Optimise attachments, then zip them";
			this.rbOptimiseAndZip.CheckedChanged += new EventHandler(this.setting_Changed);
			this.grpMode.Controls.Add(this.rbZipOnly);
			this.grpMode.Controls.Add(this.rbOptimiseOnly);
			this.grpMode.Controls.Add(this.rbOptimiseAndZip);
			this.grpMode.Location = new Point(12, 34);
			this.grpMode.Size = new Size(400, 90);
			this.grpMode.Text = "Compression";

			this.lblCompress.Location = new Point(12, 18);
			this.lblCompress.Size = new Size(160, 18);
			this.lblCompress.Text = "Optimise these types";
			this.lstCompress.Location = new Point(12, 38);
			this.lstCompress.Size = new Size(160, 82);
			this.btnToNotCompress.Location = new Point(184, 50);
			this.btnToNotCompress.Size = new Size(32, 23);
			this.btnToNotCompress.Text = ">";
			this.btnToNotCompress.Click += new EventHandler(this.btnToNotCompress_Click);
			this.btnToCompress.Location = new Point(184, 82);
			this.btnToCompress.Size = new Size(32, 23);
			this.btnToCompress.Text = "<";
			this.btnToCompress.Click += new EventHandler(this.btnToCompress_Click);
			this.lblNotCompress.Location = new Point(228, 18);
			this.lblNotCompress.Size = new Size(160, 18);
			this.lblNotCompress.Text = "Don't optimise these types";
			this.lstNotCompress.Location = new Point(228, 38);
			this.lstNotCompress.Size = new Size(160, 82);
			this.grpTypes.Controls.Add(this.lblCompress);
			this.grpTypes.Controls.Add(this.lstCompress);
			this.grpTypes.Controls.Add(this.btnToNotCompress);
			this.grpTypes.Controls.Add(this.btnToCompress);
			this.grpTypes.Controls.Add(this.lblNotCompress);
			this.grpTypes.Controls.Add(this.lstNotCompress);
			this.grpTypes.Location = new Point(12, 130);
			this.grpTypes.Size = new Size(400, 130);
			this.grpTypes.Text = "File types";

			this.chkAddSummary.Location = new Point(12, 268);
			this.chkAddSummary.Size = new Size(400, 20);
			this.chkAddSummary.Text = "Attach a summary of the optimisation";
			this.chkAddSummary.CheckedChanged += new EventHandler(this.setting_Changed);
			this.chkReplaceZipped.Location = new Point(12, 290);
			this.chkReplaceZipped.Size = new Size(400, 20);
			this.chkReplaceZipped.Text = "Leave a note in place of each zipped attachment";
			this.chkReplaceZipped.CheckedChanged += new EventHandler(this.setting_Changed);
			this.chkDontShowQuestion.Location = new Point(12, 312);
			this.chkDontShowQuestion.Size = new Size(400, 20);
			this.chkDontShowQuestion.Text = "Don't ask about file types that could be optimised";
			this.chkDontShowQuestion.CheckedChanged += new EventHandler(this.setting_Changed);

			this.Controls.Add(this.chkEnabled);
			this.Controls.Add(this.grpMode);
			this.Controls.Add(this.grpTypes);
			this.Controls.Add(this.chkAddSummary);
			this.Controls.Add(this.chkReplaceZipped);
			this.Controls.Add(this.chkDontShowQuestion);
			this.Size = new Size(424, 340);
			this.ResumeLayout(false);
		}
	}
}
