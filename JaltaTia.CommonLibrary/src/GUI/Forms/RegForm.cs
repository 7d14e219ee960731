/*
 * A registration form that collects company, name and email, checks them as the user types, and
 * sends them as an activation request. Each key-up re-runs ValidateForm to enable Activate, while
 * the Validating handlers show ErrorProvider messages and hold focus on a bad field. Activate
 * builds a RegData, adds reseller details and sends it with OnRegDataSent as the callback, which
 * stores the result. Finish then closes the form, and the Closing handler reports DialogResult.Yes
 * once activation has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaltaTia.CommonLibrary.GUI;
using JaltaTia.CommonLibrary.GUI.Controls.LogoPanel;
using JaltaTia.CommonLibrary.GUI.Controls.XPButton;
using JaltaTia.CommonLibrary.GUI.Util;

namespace JaltaTia.CommonLibrary.GUI.Forms
{
	public class RegForm : Form
	{
		private ProductType enProductType;
		protected Panel pnlOuter;
		private Panel pnlInner;
		private GroupBox grpBoxDetails;
		private Label lblSendProgress;
		protected MyXPButton btnActivate;
		private Label lblEmail;
		private TextBox txtEmail;
		private Label lblName;
		private Label lblCompany;
		private TextBox txtCompany;
		private Label lblInput;
		protected LogoPanel lpProduct;
		protected MyXPButton btnNext;
		private ErrorProvider myErrorProvider;
		private TextBox txtName;
		private Label lblNote;
		private bool blIsTrialVersion;
		private ToolTip FormToolTip;
		protected MyXPButton btnHelp;
		private IContainer components;
		private string helpFile;

		private string helpFileLocation;

		public RegForm(Icon icon, System.Reflection.Assembly logoResourceAssembly, string logoResourceName, Point logoLocation) : this(icon, logoResourceAssembly, logoResourceName, logoLocation, string.Empty, string.Empty)
		{
		}

		/// <summary>
		/// Chains to the parameterless constructor first, so InitializeComponent has created
		/// lpProduct before it is hidden or drawn here; a null assembly hides the logo panel.
		/// </summary>
		public RegForm(Icon icon, System.Reflection.Assembly logoResourceAssembly, string logoResourceName, Point logoLocation, string helpFile, string helpFileLocation) : this()
		{
			base.Icon = icon;
			this.helpFile = helpFile;
			this.helpFileLocation = helpFileLocation;
			base.Text = $"{CommonUtil.GetApplicationName()} Registration";
			if (!base.DesignMode)
			{
				if (logoResourceAssembly == null)
				{
					lpProduct.Visible = false;
				}
				else
				{
					lpProduct.DrawLogo(logoResourceAssembly, logoResourceName, logoLocation);
				}
			}
		}

		/// <summary>
		/// Both buttons start disabled: Activate is enabled by key-up validation, and Finish only
		/// after Activate has run.
		/// </summary>
		public RegForm()
		{
			this.InitializeComponent();
			this.btnActivate.Enabled = false;
			this.btnNext.Enabled = false;
			this.blIsTrialVersion = AppBase.IsTrialVersion;
			this.enProductType = AppBase.AppProductType;
			this.lblInput.Text = "Welcome to " + CommonUtil.GetApplicationName() + ".  Please fill in your details below to activate the software.";
		}

		private void btnActivate_Click(object sender, EventArgs e)
		{
			lblSendProgress.Text = "Sending Activation Details....";
			btnActivate.Enabled = false;
			// Lets the status label repaint before the request and the wait below.
			Application.DoEvents();
			RegData regData = new RegData();
			regData.strCompany = txtCompany.Text;
			regData.strEmail = txtEmail.Text;
			regData.strName = txtName.Text;
			Dictionary<string, string> dictionary = regData.GetDictionary();
			// Dictionary.Add throws if GetDictionary already holds one of these keys.
			dictionary.Add("ResellerRegistrationEmail", AppBase.ResellerRegistrationEmail);
			if (AppBase.LicenseFile != null)
			{
				dictionary.Add("ResellerID", AppBase.LicenseFile.ResellerID.ToString());
				dictionary.Add("ResellerName", AppBase.LicenseFile.ResellerName);
			}
			CommonUtil.SendHTTPRequestToBeast(dictionary, new myBoolObjectDel(OnRegDataSent), regData);
			System.Threading.Thread.Sleep(2000);
			lblSendProgress.Text = "Activation Successful.";
			btnNext.Enabled = true;
		}

		/// <summary>
		/// state is the RegData passed at the send call, so its blSent flag records the send result
		/// before it is stored.
		/// </summary>
		private void OnRegDataSent(bool done, object state)
		{
			RegData regData = (RegData)state;
			regData.blSent = done;
			CommonUtil.SetRegistrationData(regData);
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			try
			{
				// Help shows only when both strings are non-empty; the shorter constructor passes
				// empty strings, so Help does nothing there. Any exception from ShowHelp is
				// swallowed.
				if (this.helpFile != string.Empty && this.helpFileLocation != string.Empty)
				{
					Help.ShowHelp(this, this.helpFile, this.helpFileLocation);
				}
			}
			catch
			{
			}
		}

		private void RegForm_Closing(object sender, CancelEventArgs e)
		{
			// Finish becomes enabled only in btnActivate_Click, so even closing from the title bar
			// after activation still reports Yes.
			if (btnNext.Enabled)
			{
				base.DialogResult = DialogResult.Yes;
			}
		}

		/// <summary>
		/// Each text box's Tag holds its own message; for example, an empty company box shows
		/// "Please enter a Company name". Cancelling keeps focus in the box, but Activate and Help
		/// set CausesValidation false and stay clickable.
		/// </summary>
		private void txtStandardField_Validating(object sender, CancelEventArgs e)
		{
			TextBox textBox = (TextBox)sender;
			if (!this.ValidateTextField(textBox))
			{
				myErrorProvider.SetError(textBox, (string)textBox.Tag);
				e.Cancel = true;
			}
			else
			{
				myErrorProvider.SetError(textBox, "");
			}
		}

		private void txtEmail_Validating(object sender, CancelEventArgs e)
		{
			TextBox textBox = (TextBox)sender;
			string text = "";
			// An empty box reports the missing-address message before the format check runs.
			if (!this.ValidateTextField(textBox))
			{
				text = "Please enter a Email Address";
			}
			else if (!this.ValidateEmail(textBox))
			{
				text = "The Email Address is not of the correct format";
			}
			if (text != "")
			{
				myErrorProvider.SetError(textBox, text);
				e.Cancel = true;
			}
			else
			{
				myErrorProvider.SetError(textBox, "");
			}
		}

		private void txtStandardField_KeyUp(object sender, KeyEventArgs e)
		{
			this.btnActivate.Enabled = this.ValidateForm();
		}

		/// <summary>
		/// True only when every field is non-empty and the email passes ValidateEmail.
		/// </summary>
		private bool ValidateForm()
		{
			if (this.ValidateTextField(txtCompany) && this.ValidateTextField(txtName) && this.ValidateTextField(txtName) && this.ValidateTextField(txtEmail) && this.ValidateEmail(txtEmail))
			{
				return true;
			}
			return false;
		}

		private bool ValidateTextField(TextBox myTextBox)
		{
			if (!(myTextBox.Text != ""))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Requires at least one '@' and no space: "a@b" passes, "a b@c" fails, and a lone "@"
		/// passes.
		/// </summary>
		private bool ValidateEmail(TextBox myTextBox)
		{
			string text = myTextBox.Text;
			char[] anyOf = new char[1]
			{
				'@'
			};
			if (text.IndexOfAny(anyOf) != -1)
			{
				string text2 = myTextBox.Text;
				char[] anyOf2 = new char[1]
				{
					' '
				};
				if (text2.IndexOfAny(anyOf2) == -1)
				{
					return true;
				}
			}
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// components owns the ErrorProvider and ToolTip, so disposing it releases both.
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JaltaTia.CommonLibrary.GUI.Forms.RegForm));
			this.pnlOuter = new System.Windows.Forms.Panel();
			this.pnlInner = new System.Windows.Forms.Panel();
			this.grpBoxDetails = new System.Windows.Forms.GroupBox();
			this.lblNote = new System.Windows.Forms.Label();
			this.lblSendProgress = new System.Windows.Forms.Label();
			this.btnActivate = new JaltaTia.CommonLibrary.GUI.Controls.XPButton.MyXPButton();
			this.lblEmail = new System.Windows.Forms.Label();
			this.txtEmail = new System.Windows.Forms.TextBox();
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblCompany = new System.Windows.Forms.Label();
			this.txtCompany = new System.Windows.Forms.TextBox();
			this.lblInput = new System.Windows.Forms.Label();
			this.btnNext = new JaltaTia.CommonLibrary.GUI.Controls.XPButton.MyXPButton();
			this.lpProduct = new JaltaTia.CommonLibrary.GUI.Controls.LogoPanel.LogoPanel();
			this.myErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.FormToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.btnHelp = new JaltaTia.CommonLibrary.GUI.Controls.XPButton.MyXPButton();
			this.pnlOuter.SuspendLayout();
			this.pnlInner.SuspendLayout();
			this.grpBoxDetails.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.myErrorProvider)).BeginInit();
			base.SuspendLayout();
			this.pnlOuter.BackColor = System.Drawing.SystemColors.ControlDark;
			this.pnlOuter.Controls.Add(this.pnlInner);
			this.pnlOuter.Location = new System.Drawing.Point(80, 11);
			this.pnlOuter.Name = "pnlOuter";
			this.pnlOuter.Padding = new System.Windows.Forms.Padding(1);
			this.pnlOuter.Size = new System.Drawing.Size(275, 320);
			this.pnlOuter.TabIndex = 1;
			this.pnlInner.BackColor = System.Drawing.SystemColors.Window;
			this.pnlInner.Controls.Add(this.grpBoxDetails);
			this.pnlInner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlInner.Location = new System.Drawing.Point(1, 1);
			this.pnlInner.Name = "pnlInner";
			this.pnlInner.Size = new System.Drawing.Size(273, 318);
			this.pnlInner.TabIndex = 0;
			this.grpBoxDetails.Controls.Add(this.lblNote);
			this.grpBoxDetails.Controls.Add(this.lblSendProgress);
			this.grpBoxDetails.Controls.Add(this.btnActivate);
			this.grpBoxDetails.Controls.Add(this.lblEmail);
			this.grpBoxDetails.Controls.Add(this.txtEmail);
			this.grpBoxDetails.Controls.Add(this.lblName);
			this.grpBoxDetails.Controls.Add(this.txtName);
			this.grpBoxDetails.Controls.Add(this.lblCompany);
			this.grpBoxDetails.Controls.Add(this.txtCompany);
			this.grpBoxDetails.Controls.Add(this.lblInput);
			this.grpBoxDetails.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.grpBoxDetails.Location = new System.Drawing.Point(8, 8);
			this.grpBoxDetails.Name = "grpBoxDetails";
			this.grpBoxDetails.Size = new System.Drawing.Size(258, 304);
			this.grpBoxDetails.TabIndex = 0;
			this.grpBoxDetails.TabStop = false;
			this.grpBoxDetails.Text = "User Details";
			this.lblNote.Location = new System.Drawing.Point(24, 184);
			this.lblNote.Name = "lblNote";
			this.lblNote.Size = new System.Drawing.Size(224, 40);
			this.lblNote.TabIndex = 9;
			this.lblNote.Text = "Note – This information will be kept strictly confidential and not passed on to any third parties.";
			this.lblNote.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblSendProgress.ForeColor = System.Drawing.Color.IndianRed;
			this.lblSendProgress.Location = new System.Drawing.Point(17, 265);
			this.lblSendProgress.Name = "lblSendProgress";
			this.lblSendProgress.Size = new System.Drawing.Size(224, 32);
			this.lblSendProgress.TabIndex = 8;
			this.lblSendProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnActivate.AdjustImageLocation = new System.Drawing.Point(0, 0);
			this.btnActivate.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnActivate.BtnShape = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
			this.btnActivate.BtnStyle = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
			this.btnActivate.CausesValidation = false;
			this.btnActivate.Image = (System.Drawing.Image)resources.GetObject("btnActivate.Image");
			this.btnActivate.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnActivate.Location = new System.Drawing.Point(138, 233);
			this.btnActivate.Name = "btnActivate";
			this.btnActivate.Size = new System.Drawing.Size(75, 24);
			this.btnActivate.TabIndex = 7;
			this.btnActivate.Text = "  Activate";
			this.FormToolTip.SetToolTip(this.btnActivate, "Activate the software");
			this.btnActivate.Click += new System.EventHandler(btnActivate_Click);
			this.lblEmail.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.lblEmail.Location = new System.Drawing.Point(24, 152);
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new System.Drawing.Size(64, 15);
			this.lblEmail.TabIndex = 5;
			this.lblEmail.Text = "Email";
			this.lblEmail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.txtEmail.Location = new System.Drawing.Point(88, 152);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new System.Drawing.Size(140, 20);
			this.txtEmail.TabIndex = 6;
			this.txtEmail.Tag = "Please enter a valid Email Address";
			this.txtEmail.KeyUp += new System.Windows.Forms.KeyEventHandler(txtStandardField_KeyUp);
			this.txtEmail.Validating += new System.ComponentModel.CancelEventHandler(txtEmail_Validating);
			this.lblName.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.lblName.Location = new System.Drawing.Point(24, 112);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(64, 15);
			this.lblName.TabIndex = 3;
			this.lblName.Text = "Name";
			this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.txtName.Location = new System.Drawing.Point(88, 112);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(140, 20);
			this.txtName.TabIndex = 4;
			this.txtName.Tag = "Please enter a First Name";
			this.txtName.KeyUp += new System.Windows.Forms.KeyEventHandler(txtStandardField_KeyUp);
			this.txtName.Validating += new System.ComponentModel.CancelEventHandler(txtStandardField_Validating);
			this.lblCompany.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.lblCompany.Location = new System.Drawing.Point(24, 72);
			this.lblCompany.Name = "lblCompany";
			this.lblCompany.Size = new System.Drawing.Size(64, 15);
			this.lblCompany.TabIndex = 1;
			this.lblCompany.Text = "Company";
			this.lblCompany.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.txtCompany.Location = new System.Drawing.Point(88, 72);
			this.txtCompany.Name = "txtCompany";
			this.txtCompany.Size = new System.Drawing.Size(140, 20);
			this.txtCompany.TabIndex = 2;
			this.txtCompany.Tag = "Please enter a Company name";
			this.txtCompany.KeyUp += new System.Windows.Forms.KeyEventHandler(txtStandardField_KeyUp);
			this.txtCompany.Validating += new System.ComponentModel.CancelEventHandler(txtStandardField_Validating);
			this.lblInput.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblInput.Location = new System.Drawing.Point(8, 24);
			this.lblInput.Name = "lblInput";
			this.lblInput.Size = new System.Drawing.Size(240, 40);
			this.lblInput.TabIndex = 0;
			this.lblInput.Text = "<Auto Populated>";
			this.btnNext.AdjustImageLocation = new System.Drawing.Point(-2, 0);
			this.btnNext.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnNext.BtnShape = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
			this.btnNext.BtnStyle = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
			this.btnNext.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btnNext.Image = (System.Drawing.Image)resources.GetObject("btnNext.Image");
			this.btnNext.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnNext.Location = new System.Drawing.Point(280, 338);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 2;
			this.btnNext.Text = "  Finish";
			this.FormToolTip.SetToolTip(this.btnNext, "Close");
			this.btnNext.Click += new System.EventHandler(btnNext_Click);
			this.lpProduct.Dock = System.Windows.Forms.DockStyle.Left;
			this.lpProduct.Location = new System.Drawing.Point(0, 0);
			this.lpProduct.Name = "lpProduct";
			this.lpProduct.Size = new System.Drawing.Size(80, 368);
			this.lpProduct.TabIndex = 0;
			this.myErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.myErrorProvider.ContainerControl = this;
			this.btnHelp.AdjustImageLocation = new System.Drawing.Point(-2, 1);
			this.btnHelp.BtnShape = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
			this.btnHelp.BtnStyle = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
			this.btnHelp.CausesValidation = false;
			this.btnHelp.Image = (System.Drawing.Image)resources.GetObject("btnHelp.Image");
			this.btnHelp.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnHelp.Location = new System.Drawing.Point(79, 338);
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = new System.Drawing.Size(75, 24);
			this.btnHelp.TabIndex = 3;
			this.btnHelp.Text = "    Help";
			this.btnHelp.Click += new System.EventHandler(btnHelp_Click);
			base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			base.ClientSize = new System.Drawing.Size(362, 368);
			base.Controls.Add(this.btnHelp);
			base.Controls.Add(this.lpProduct);
			base.Controls.Add(this.btnNext);
			base.Controls.Add(this.pnlOuter);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "RegForm";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "<Text here>";
			base.Closing += new System.ComponentModel.CancelEventHandler(RegForm_Closing);
			this.pnlOuter.ResumeLayout(false);
			this.pnlInner.ResumeLayout(false);
			this.grpBoxDetails.ResumeLayout(false);
			this.grpBoxDetails.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.myErrorProvider)).EndInit();
			base.ResumeLayout(false);
		}
	}
}
