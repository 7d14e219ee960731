/*
 * Builds a fixed-size, screen-centred window whose bottom panel holds Help, About and Exit buttons
 * under an etched line, plus a hidden red trial notice. InitializeComponent creates every control,
 * and the bool constructor chains to the parameterless one. Only Exit has a click handler; the
 * buttons are protected, so derived forms can reach them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Resources;

using JaltaTia.CommonLibrary.GUI.Controls.XPButton;
using JaltaTia.CommonLibrary.GUI.Controls.EtchedLine;

namespace JaltaTia.CommonLibrary.GUI.Forms
{
	public class StartUpForm : System.Windows.Forms.Form
	{
        protected MyXPButton btnHelp;
        private EtchedLine brdLineBottom;
        protected MyXPButton btnExit;
        protected System.Windows.Forms.ToolTip FormToolTip;
		protected MyXPButton btnAbout;
		private System.Windows.Forms.Label lblEval;
		protected System.Windows.Forms.Panel pnlBottom;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;


		public StartUpForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Chaining through this() runs InitializeComponent first, so lblEval already exists here;
		/// passing false leaves it hidden as the designer set it.
		/// </summary>
		public StartUpForm(bool isTrialVersion)
			: this()
		{
			if(isTrialVersion)
				lblEval.Visible = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components such as the tooltip are only disposed on an explicit Dispose, not from
			// the finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			this.components = new System.ComponentModel.Container();
            ResourceManager resources = new System.Resources.ResourceManager(typeof(StartUpForm));
			this.pnlBottom = new System.Windows.Forms.Panel();
			this.btnAbout = new JaltaTia.CommonLibrary.GUI.Controls.XPButton.MyXPButton();
			this.btnExit = new JaltaTia.CommonLibrary.GUI.Controls.XPButton.MyXPButton();
			this.btnHelp = new JaltaTia.CommonLibrary.GUI.Controls.XPButton.MyXPButton();
			this.brdLineBottom = new JaltaTia.CommonLibrary.GUI.Controls.EtchedLine.EtchedLine();
			this.FormToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.lblEval = new System.Windows.Forms.Label();
			this.pnlBottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlBottom
			// 
			this.pnlBottom.BackColor = System.Drawing.SystemColors.Control;
			this.pnlBottom.Controls.Add(this.btnAbout);
			this.pnlBottom.Controls.Add(this.btnExit);
			this.pnlBottom.Controls.Add(this.btnHelp);
			this.pnlBottom.Controls.Add(this.brdLineBottom);
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBottom.Location = new System.Drawing.Point(0, 478);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(664, 40);
			this.pnlBottom.TabIndex = 0;
			// 
			// btnAbout
			// 
			this.btnAbout.AdjustImageLocation = new System.Drawing.Point(-2, 0);
			this.btnAbout.BtnShape = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
			this.btnAbout.BtnStyle = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
			this.btnAbout.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnAbout.Location = new System.Drawing.Point(104, 9);
			this.btnAbout.Name = "btnAbout";
			this.btnAbout.Size = new System.Drawing.Size(75, 24);
			this.btnAbout.TabIndex = 1;
			this.btnAbout.Text = "    About";
			// 
			// btnExit
			// 
			this.btnExit.AdjustImageLocation = new System.Drawing.Point(8, 0);
			this.btnExit.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.btnExit.BtnShape = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
			this.btnExit.BtnStyle = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
            this.btnExit.Image = ((System.Drawing.Image)(resources.GetObject("btnExit.Image")));
			this.btnExit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnExit.Location = new System.Drawing.Point(580, 9);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(75, 24);
			this.btnExit.TabIndex = 2;
			this.btnExit.Text = "Exit";
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// btnHelp
			// 
			this.btnHelp.AdjustImageLocation = new System.Drawing.Point(-2, 1);
			this.btnHelp.BtnShape = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
			this.btnHelp.BtnStyle = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
            this.btnHelp.Image = ((System.Drawing.Image)(resources.GetObject("btnHelp.Image")));
			this.btnHelp.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnHelp.Location = new System.Drawing.Point(10, 9);
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = new System.Drawing.Size(75, 24);
			this.btnHelp.TabIndex = 0;
			this.btnHelp.Text = "    Help";
			// 
			// brdLineBottom
			// 
			this.brdLineBottom.Dock = System.Windows.Forms.DockStyle.Top;
			this.brdLineBottom.Location = new System.Drawing.Point(0, 0);
			this.brdLineBottom.Name = "brdLineBottom";
			this.brdLineBottom.Size = new System.Drawing.Size(664, 2);
			this.brdLineBottom.TabIndex = 0;
			this.brdLineBottom.Text = "etchedLine1";
			// 
			// lblEval
			// 
			this.lblEval.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblEval.ForeColor = System.Drawing.Color.Firebrick;
			this.lblEval.Location = new System.Drawing.Point(467, 448);
			this.lblEval.Name = "lblEval";
			this.lblEval.Size = new System.Drawing.Size(204, 25);
			this.lblEval.TabIndex = 1;
			this.lblEval.Text = "Trial version, not for resale";
			this.lblEval.Visible = false;
			// 
			// StartUpForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(664, 518);
			this.Controls.Add(this.lblEval);
			this.Controls.Add(this.pnlBottom);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "StartUpForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "<Text Here>";
			this.pnlBottom.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
