/*
 * A small tool window titled for PST compaction. While it is open, its timer calls
 * Application.DoEvents every 300 ms so that queued window messages keep being processed. Closing
 * the window stops the timer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace JaltaTia.CML
{
	public class PSTProgressBar : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Timer timer;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// PSTProgressBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(141, 0);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "PSTProgressBar";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Compacting PST...";
			this.ResumeLayout(false);

		}
		#endregion

		public PSTProgressBar()
		{
			InitializeComponent();

			// This is a Windows Forms timer, so Tick runs on the thread that created the form.
			timer = new Timer();
			timer.Interval = 300;
			timer.Tick+=new EventHandler(timer_Tick);
			timer.Start();
		}

		/// <summary>
		/// Stops the timer before the form closes so that no further ticks pump messages for it.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			timer.Stop();
			base.OnClosing(e);
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			Application.DoEvents();
		}
	}
}
