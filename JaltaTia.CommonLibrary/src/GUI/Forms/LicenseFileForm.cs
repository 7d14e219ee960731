/*
 * Builds a fixed licence dialog in code, where the user types a path or browses for the file. OK
 * stays disabled while the path box is empty. Pressing it validates the file against the given
 * assembly, copies it to the application path under LicenseFile.LicenseFilename and closes with
 * OK. Any failure is logged and shown, and the dialog stays open for another try. Cancel closes
 * with DialogResult.Cancel, and Help opens the given help file at the given location.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using JaltaTia.CommonLibrary.Security;

namespace JaltaTia.CommonLibrary.GUI.Forms
{
	/// <summary>
	/// Asks for the licence file. It closes with OK only once a chosen file has passed
	/// LicenseFile.ValidateLicenseFile and been copied beside the application as license.lic.
	/// </summary>
	public class LicenseFileForm : Form
	{
		private Assembly assembly;
		private string helpFile;
		private string helpFileLocation;
		private Label lblInfo;
		private TextBox txtFile;
		private Button btnBrowse;
		private Button btnOk;
		private Button btnCancel;
		private Button btnHelp;

		public LicenseFileForm(Assembly assembly, string helpFile, string helpFileLocation)
		{
			this.assembly = assembly;
			this.helpFile = helpFile;
			this.helpFileLocation = helpFileLocation;

			lblInfo = new Label();
			txtFile = new TextBox();
			btnBrowse = new Button();
			btnOk = new Button();
			btnCancel = new Button();
			btnHelp = new Button();

			lblInfo.Location = new Point(12, 12);
			lblInfo.Size = new Size(400, 40);
			lblInfo.Text = "No valid licence file was found for " + CommonUtil.GetApplicationName() + ". Please select your licence file.";
			txtFile.Location = new Point(12, 58);
			txtFile.Size = new Size(316, 20);
			// Runs on every edit, including the path that Browse fills in, so OK is enabled only
			// while some path is present.
			txtFile.TextChanged += delegate { btnOk.Enabled = txtFile.Text != ""; };
			btnBrowse.Location = new Point(337, 56);
			btnBrowse.Size = new Size(75, 24);
			btnBrowse.Text = "Browse...";
			btnBrowse.Click += new EventHandler(btnBrowse_Click);
			btnHelp.Location = new Point(12, 96);
			btnHelp.Size = new Size(75, 24);
			btnHelp.Text = "Help";
			btnHelp.Click += new EventHandler(btnHelp_Click);
			btnOk.Location = new Point(256, 96);
			btnOk.Size = new Size(75, 24);
			btnOk.Text = "OK";
			btnOk.Enabled = false;
			btnOk.Click += new EventHandler(btnOk_Click);
			btnCancel.Location = new Point(337, 96);
			btnCancel.Size = new Size(75, 24);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;

			Controls.AddRange(new Control[] { lblInfo, txtFile, btnBrowse, btnHelp, btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			ClientSize = new Size(424, 132);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = CommonUtil.GetApplicationName() + " Licence";
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Licence files (*.lic)|*.lic|All files (*.*)|*.*";
			// A cancelled file dialog leaves the typed path as it was.
			if (dlg.ShowDialog(this) == DialogResult.OK)
				txtFile.Text = dlg.FileName;
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			try
			{
				// Any exception from here on, in validation, clearing the flag or copying, goes to
				// the catch, and DialogResult is left unset.
				LicenseFile.ValidateLicenseFile(txtFile.Text, assembly);

				string strTarget = CommonUtil.GetApplicationPath() + LicenseFile.LicenseFilename;
				// The copy is skipped when the chosen file already is the target, since File.Copy
				// cannot copy a file onto itself. Otherwise the target is made writable first, so
				// an existing licence can be overwritten.
				if (Path.GetFullPath(txtFile.Text) != Path.GetFullPath(strTarget))
				{
					CommonUtil.MakeNotReadOnly(strTarget);
					File.Copy(txtFile.Text, strTarget, true);
				}
				// Setting DialogResult closes the modal form; this is reached only after
				// validation and the copy have both succeeded.
				DialogResult = DialogResult.OK;
			}
			catch (Exception exc)
			{
				CommonUtil.LogError(exc, "License file could not be validated");
				MessageBox.Show(this, "The licence file is not valid: " + exc.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			try
			{
				// Help is shown only when both help settings are non-empty, and any exception from
				// ShowHelp is swallowed so that the dialog stays usable.
				if (helpFile != string.Empty && helpFileLocation != string.Empty)
					Help.ShowHelp(this, helpFile, helpFileLocation);
			}
			catch
			{
			}
		}
	}
}
