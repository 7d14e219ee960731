/*
 * Builds a fixed-size error dialog in code. It holds a label with the exception's message, a
 * read-only, scrollable box with the full exception text (and the registration details when they
 * are given), and an OK button that closes it with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JaltaTia.CommonLibrary.GUI.Forms
{
	/// <summary>
	/// Tells the user about an error: its message, and the details for support.
	/// </summary>
	public class ErrorForm : Form
	{
		private Label lblMessage;
		private TextBox txtDetails;
		private Button btnOk;

		public ErrorForm(Exception exp, RegData regData)
		{
			lblMessage = new Label();
			txtDetails = new TextBox();
			btnOk = new Button();

			lblMessage.Location = new Point(12, 12);
			lblMessage.Size = new Size(420, 48);
			lblMessage.Text = "An error has occurred in " + CommonUtil.GetApplicationName() + ": " + exp.Message;

			txtDetails.Location = new Point(12, 64);
			txtDetails.Size = new Size(420, 160);
			txtDetails.Multiline = true;
			txtDetails.ReadOnly = true;
			txtDetails.ScrollBars = ScrollBars.Vertical;
			// Each "\n" in the exception text becomes Environment.NewLine, so the multiline box
			// breaks lines there; a null regData leaves only the exception text.
			txtDetails.Text = exp.ToString().Replace("\n", Environment.NewLine);
			if (regData != null)
				txtDetails.Text += Environment.NewLine + Environment.NewLine + regData.strName + " " + regData.strCompany + " " + regData.strEmail;

			btnOk.Location = new Point(357, 232);
			btnOk.Size = new Size(75, 24);
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;

			Controls.Add(lblMessage);
			Controls.Add(txtDetails);
			Controls.Add(btnOk);
			// AcceptButton makes Enter close the dialog as OK.
			AcceptButton = btnOk;
			ClientSize = new Size(444, 266);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = CommonUtil.GetApplicationName() + " Error";
		}
	}
}
