/*
 * A fixed-size modal Yes/No dialog that lists the names passed to AddFile. Enter answers Yes and
 * Esc answers No. After ShowDialog returns, DontShowAgain gives the state of the checkbox.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JaltaTia.MailPackITMO.GUI
{
	/// <summary>
	/// Asks whether attachments of types that can be optimised, but are not chosen in the options,
	/// should be optimised from now on. Yes adds their types; the user may stop the question.
	/// </summary>
	public class QuestionForm : Form
	{
		private Label lblQuestion;
		private ListBox lstFiles;
		private CheckBox chkDontShowAgain;
		private Button btnYes;
		private Button btnNo;

		public QuestionForm()
		{
			InitializeComponent();
		}

		public bool DontShowAgain
		{
			get { return chkDontShowAgain.Checked; }
		}

		public void AddFile(string filename)
		{
			lstFiles.Items.Add(filename);
		}

		private void InitializeComponent()
		{
			this.lblQuestion = new Label();
			this.lstFiles = new ListBox();
			this.chkDontShowAgain = new CheckBox();
			this.btnYes = new Button();
			this.btnNo = new Button();
			this.SuspendLayout();

			this.lblQuestion.Location = new Point(12, 9);
			this.lblQuestion.Size = new Size(360, 44);
			this.lblQuestion.Text = "These attachments can be optimised, but their file types are not chosen for optimisation in the options. Do you want to optimise files of these types?";

			this.lstFiles.Location = new Point(12, 56);
			this.lstFiles.Size = new Size(360, 95);

			this.chkDontShowAgain.Location = new Point(12, 158);
			this.chkDontShowAgain.Size = new Size(360, 20);
			this.chkDontShowAgain.Text = "Don't ask me again";

			this.btnYes.Location = new Point(216, 186);
			this.btnYes.Size = new Size(75, 23);
			this.btnYes.Text = "Yes";
			this.btnYes.DialogResult = DialogResult.Yes;

			this.btnNo.Location = new Point(297, 186);
			this.btnNo.Size = new Size(75, 23);
			this.btnNo.Text = "No";
			this.btnNo.DialogResult = DialogResult.No;

			this.ClientSize = new Size(384, 218);
			this.Controls.Add(this.lblQuestion);
			this.Controls.Add(this.lstFiles);
			this.Controls.Add(this.chkDontShowAgain);
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.btnNo);
			this.AcceptButton = this.btnYes;
			this.CancelButton = this.btnNo;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Icon = Properties.Resources.mailpackit_icon;
			this.Text = JaltaTia.CommonLibrary.CommonUtil.GetApplicationName();
			this.ResumeLayout(false);
		}
	}
}
