/*
 * The compression thread and the UI thread share the cancelled flag. The caller sets the progress
 * bar's maximum before giving it values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JaltaTia.MailPackITMO.GUI
{
	/// <summary>
	/// Shows the progress of the attachments of one send while the compression thread works. That
	/// thread updates it through Invoke; Cancel asks it to stop.
	/// </summary>
	public class CompressForm : Form
	{
		private GroupBox grpProgress;
		private ProgressBar progressBar;
		private Button btnCancel;
		/// <summary>
		/// Volatile because it is written on the UI thread and read from the compression thread.
		/// </summary>
		private volatile bool cancelled = false;

		public event EventHandler Cancel;

		public CompressForm()
		{
			InitializeComponent();
		}

		public bool Cancelled
		{
			get { return cancelled; }
		}

		public string GroupString
		{
			get { return grpProgress.Text; }
			set { grpProgress.Text = value; }
		}

		public void SetProgressBarMaximum(int maximum)
		{
			progressBar.Maximum = maximum;
		}

		public void SetProgressBarValue(int value)
		{
			// ProgressBar throws when the value is outside Minimum to Maximum.
			progressBar.Value = value;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Set before Cancel is raised, so handlers already see Cancelled true. Disabling the
			// button keeps this to one click.
			cancelled = true;
			btnCancel.Enabled = false;

			if (Cancel != null)
				Cancel(this, EventArgs.Empty);
		}

		private void InitializeComponent()
		{
			this.grpProgress = new GroupBox();
			this.progressBar = new ProgressBar();
			this.btnCancel = new Button();
			this.grpProgress.SuspendLayout();
			this.SuspendLayout();

			this.progressBar.Location = new Point(12, 24);
			this.progressBar.Size = new Size(336, 20);

			this.grpProgress.Controls.Add(this.progressBar);
			this.grpProgress.Location = new Point(12, 8);
			this.grpProgress.Size = new Size(360, 58);

			this.btnCancel.Location = new Point(297, 74);
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

			this.ClientSize = new Size(384, 106);
			this.Controls.Add(this.grpProgress);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Icon = Properties.Resources.mailpackit_icon;
			this.Text = JaltaTia.CommonLibrary.CommonUtil.GetApplicationName();
			this.grpProgress.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
