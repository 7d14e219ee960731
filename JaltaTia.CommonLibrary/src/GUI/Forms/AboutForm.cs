/*
 * Shows the product's About dialog and lets the user install a replacement license file. The
 * parameterless constructor builds the controls through InitializeComponent, then fills the labels
 * and link targets from AppBase. It uses AppBase's LicenseFile when one is loaded and fixed vendor
 * defaults when it is not, and in trial mode it takes the company name from registration data. The
 * four-argument constructor runs the parameterless one first, then sets the icon and title and
 * either draws or hides the logo panel. Link labels open whatever is stored in their LinkData, and
 * one shared KeyPress handler reacts to a few special keys.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using JaltaTia.CommonLibrary.GUI.Controls.XPButton;
using JaltaTia.CommonLibrary.GUI.Controls.LogoPanel;
using JaltaTia.CommonLibrary.GUI.Util;
using JaltaTia.CommonLibrary.Security;

namespace JaltaTia.CommonLibrary.GUI.Forms
{
    public class AboutForm : Form
    {
        #region Construction Destruction

        /// <summary>
        /// Runs the parameterless constructor first, so every label is already filled before the
        /// icon, title and logo are applied here.
        /// </summary>
        public AboutForm(Icon icon, Assembly logoResourceAssembly, string logoResourceName, Point logoLocation)
            : this()
        {
            Icon = icon;
            Text = "About " + CommonUtil.GetApplicationName();

            // Do not touch the log panel if we are designing this!
            if (!DesignMode)
            {
                // If we are an assembly without any icon then it is built without any icon and we should not give the opportunity to
                // replace the logo.
                if (logoResourceAssembly == null)
                {
                    // With no resource assembly there is nothing to draw from, so the left-docked
                    // logo strip is hidden instead of left empty.
                    lpProduct.Visible = false;
                }
                else
                {
                    lpProduct.DrawLogo(logoResourceAssembly, logoResourceName, logoLocation);
                }                
            }
        }  

        public AboutForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            if (!DesignMode)
            {

                // Without a loaded license file the reseller and support links fall back to fixed
                // vendor targets; the link labels' own text stays as the designer set it.
                if (AppBase.LicenseFile == null)
                {
                    linklblReseller.Links[0].LinkData = "http://www.vendor.example";
                    linllblSupportEmail .Links[0].LinkData = "mailto:support@vendor.example"; 
                    linllblSupportEmail.Text = "support@vendor.example";
                }
                else
                {
                    // Get information about the reseller from the license file.
                    string supportEmail = AppBase.LicenseFile.ResellerEmail;
                    // The mailto: prefix makes the shell open a mail client when the link handler
                    // starts this value.
                    linllblSupportEmail.Links[0].LinkData = "mailto:" + supportEmail;
                    linllblSupportEmail.Text = supportEmail;                    

                    string resellerLink = AppBase.LicenseFile.ResellerWebsite.ToLower();
                    if (!resellerLink.StartsWith("http://") && !resellerLink.StartsWith("https://"))
                    {
                        resellerLink = "http://" + resellerLink;
                    }

                    linklblReseller.Links[0].LinkData = resellerLink;
                    linklblReseller.Text = AppBase.LicenseFile.ResellerName;                   
                }

                // Set default links                
                linklblWebsite.Links[0].LinkData = linklblWebsite.Text;

                // Set copyright info
                lblCopyright.Text = "Copyright © 2007 Example Software Ltd.  All rights reserved.";

                // Set product info
                string productMode = (AppBase.IsTrialVersion ? "Trial" : "Full");                
                // Produces "application-name product-type - Trial" or "... - Full", taking the
                // mode word from AppBase.IsTrialVersion.
                lblProductDetails.Text = string.Format("{0} {1} - {2}", CommonUtil.GetApplicationName(), AppBase.AppProductVersionType.ToString(), productMode);
                lblVersionBuild.Text = string.Format("Version: {0}  {1}", AppBase.ApplicationVersion.ToString(), AppBase.BuildDate);

                // Set registration info
                if (AppBase.IsTrialVersion)
                {
                    // Trial builds show the company from registration data, and licensed builds
                    // show the customer named in the license file.
                    RegData data = CommonUtil.GetRegistrationData();
                    lblCompanyVal.Text = data.strCompany;
                }
                else
                {
                    lblCompanyVal.Text = AppBase.LicenseFile.CustomerName;
                }
            }
        }        

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components, including the tooltip held in the container, are freed only on
            // an explicit Dispose and not from the finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Form Layout, Events, etc.

        /// <summary>
        /// Container that owns the tooltip, so Dispose can release it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private PictureBox pbUs;
        private Label lblReg;
        private Label lblCompanyVal;
        private Panel pnlOuter;
        private Panel pnlInner; 
        private Label lblCopyright;
        private Label label1;
        private ToolTip tltipAbout;
        private MyXPButton btnBrowseLicense;
        private LinkLabel linklblWebsite;
        private Label label2;
        private Label lblWarning;
        private LinkLabel linklblReseller;
        private Label lblLicensedBy;
        private LinkLabel linllblSupportEmail;
        private Label lblVersionBuild;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources=new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.pnlOuter=new System.Windows.Forms.Panel();
            this.pnlInner=new System.Windows.Forms.Panel();
            this.linllblSupportEmail=new System.Windows.Forms.LinkLabel();
            this.linklblReseller=new System.Windows.Forms.LinkLabel();
            this.lblLicensedBy=new System.Windows.Forms.Label();
            this.pbUs=new System.Windows.Forms.PictureBox();
            this.lblCompanyVal=new System.Windows.Forms.Label();
            this.lblReg=new System.Windows.Forms.Label();
            this.linklblWebsite=new System.Windows.Forms.LinkLabel();
            this.lblProductDetails=new System.Windows.Forms.Label();
            this.label2=new System.Windows.Forms.Label();
            this.lblCopyright=new System.Windows.Forms.Label();
            this.label1=new System.Windows.Forms.Label();
            this.lblWarning=new System.Windows.Forms.Label();
            this.tltipAbout=new System.Windows.Forms.ToolTip(this.components);
            this.lblVersionBuild=new System.Windows.Forms.Label();
            this.btnBrowseLicense=new MyXPButton();
            this.btnOk=new MyXPButton();
            this.lpProduct=new LogoPanel();
            this.pnlOuter.SuspendLayout();
            this.pnlInner.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbUs)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlOuter
            // 
            this.pnlOuter.BackColor=System.Drawing.SystemColors.ControlDark;
            this.pnlOuter.Controls.Add(this.pnlInner);
            this.pnlOuter.Location=new System.Drawing.Point(80, 11);
            this.pnlOuter.Name="pnlOuter";
            this.pnlOuter.Padding=new System.Windows.Forms.Padding(1);
            this.pnlOuter.Size=new System.Drawing.Size(275, 327);
            this.pnlOuter.TabIndex=9;
            this.pnlOuter.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // pnlInner
            // 
            this.pnlInner.BackColor=System.Drawing.SystemColors.Window;
            this.pnlInner.Controls.Add(this.lblVersionBuild);
            this.pnlInner.Controls.Add(this.linllblSupportEmail);
            this.pnlInner.Controls.Add(this.linklblReseller);
            this.pnlInner.Controls.Add(this.lblLicensedBy);
            this.pnlInner.Controls.Add(this.pbUs);
            this.pnlInner.Controls.Add(this.lblCompanyVal);
            this.pnlInner.Controls.Add(this.lblReg);
            this.pnlInner.Controls.Add(this.linklblWebsite);
            this.pnlInner.Controls.Add(this.lblProductDetails);
            this.pnlInner.Controls.Add(this.label2);
            this.pnlInner.Controls.Add(this.lblCopyright);
            this.pnlInner.Controls.Add(this.label1);
            this.pnlInner.Controls.Add(this.lblWarning);
            this.pnlInner.Dock=System.Windows.Forms.DockStyle.Fill;
            this.pnlInner.Location=new System.Drawing.Point(1, 1);
            this.pnlInner.Name="pnlInner";
            this.pnlInner.Size=new System.Drawing.Size(273, 325);
            this.pnlInner.TabIndex=0;
            this.pnlInner.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // linllblSupportEmail
            // 
            this.linllblSupportEmail.Location=new System.Drawing.Point(111, 109);
            this.linllblSupportEmail.Name="linllblSupportEmail";
            this.linllblSupportEmail.Size=new System.Drawing.Size(141, 16);
            this.linllblSupportEmail.TabIndex=13;
            this.linllblSupportEmail.TabStop=true;
            this.linllblSupportEmail.Text="<SupportEmail>";
            this.linllblSupportEmail.LinkClicked+=new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linklbl_LinkClicked);
            // 
            // linklblReseller
            // 
            this.linklblReseller.Location=new System.Drawing.Point(111, 89);
            this.linklblReseller.Name="linklblReseller";
            this.linklblReseller.Size=new System.Drawing.Size(141, 16);
            this.linklblReseller.TabIndex=12;
            this.linklblReseller.TabStop=true;
            this.linklblReseller.Text="<ResellerWebsite>";
            this.linklblReseller.LinkClicked+=new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linklbl_LinkClicked);
            // 
            // lblLicensedBy
            // 
            this.lblLicensedBy.AutoSize=true;
            this.lblLicensedBy.Font=new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLicensedBy.Location=new System.Drawing.Point(16, 89);
            this.lblLicensedBy.Name="lblLicensedBy";
            this.lblLicensedBy.Size=new System.Drawing.Size(79, 13);
            this.lblLicensedBy.TabIndex=11;
            this.lblLicensedBy.Text="Licensed by:";
            // 
            // pbUs
            // 
            this.pbUs.Image=((System.Drawing.Image)(resources.GetObject("pbUs.Image")));
            this.pbUs.Location=new System.Drawing.Point(246, 296);
            this.pbUs.Name="pbUs";
            this.pbUs.Size=new System.Drawing.Size(20, 20);
            this.pbUs.SizeMode=System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbUs.TabIndex=0;
            this.pbUs.TabStop=false;
            this.pbUs.Visible=false;
            this.pbUs.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // lblCompanyVal
            // 
            this.lblCompanyVal.Location=new System.Drawing.Point(111, 57);
            this.lblCompanyVal.Name="lblCompanyVal";
            this.lblCompanyVal.Size=new System.Drawing.Size(170, 16);
            this.lblCompanyVal.TabIndex=10;
            this.lblCompanyVal.Text="<text here>";
            this.lblCompanyVal.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // lblReg
            // 
            this.lblReg.Font=new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReg.Location=new System.Drawing.Point(16, 57);
            this.lblReg.Name="lblReg";
            this.lblReg.Size=new System.Drawing.Size(176, 16);
            this.lblReg.TabIndex=9;
            this.lblReg.Text="Registered to:";
            this.lblReg.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // linklblWebsite
            // 
            this.linklblWebsite.Location=new System.Drawing.Point(111, 302);
            this.linklblWebsite.Name="linklblWebsite";
            this.linklblWebsite.Size=new System.Drawing.Size(141, 16);
            this.linklblWebsite.TabIndex=3;
            this.linklblWebsite.TabStop=true;
            this.linklblWebsite.Text="www.vendor.example";
            this.linklblWebsite.LinkClicked+=new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linklbl_LinkClicked);
            this.linklblWebsite.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // lblProductDetails
            // 
            this.lblProductDetails.Font=new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProductDetails.Location=new System.Drawing.Point(16, 16);
            this.lblProductDetails.Name="lblProductDetails";
            this.lblProductDetails.Size=new System.Drawing.Size(255, 23);
            this.lblProductDetails.TabIndex=0;
            this.lblProductDetails.Text="<Text Here>";
            this.lblProductDetails.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // label2
            // 
            this.label2.Location=new System.Drawing.Point(16, 142);
            this.label2.Name="label2";
            this.label2.Size=new System.Drawing.Size(245, 30);
            this.label2.TabIndex=4;
            this.label2.Text="Portions of this software are based in part on the work of the Independant JPEG Group." +
                "";
            this.label2.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // lblCopyright
            // 
            this.lblCopyright.Location=new System.Drawing.Point(16, 263);
            this.lblCopyright.Name="lblCopyright";
            this.lblCopyright.Size=new System.Drawing.Size(245, 39);
            this.lblCopyright.TabIndex=1;
            this.lblCopyright.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // label1
            // 
            this.label1.Location=new System.Drawing.Point(16, 302);
            this.label1.Name="label1";
            this.label1.Size=new System.Drawing.Size(89, 16);
            this.label1.TabIndex=2;
            this.label1.Text="Visit us at : ";
            this.label1.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // lblWarning
            // 
            this.lblWarning.Location=new System.Drawing.Point(16, 176);
            this.lblWarning.Name="lblWarning";
            this.lblWarning.Size=new System.Drawing.Size(245, 88);
            this.lblWarning.TabIndex=5;
            this.lblWarning.Text=resources.GetString("lblWarning.Text");
            this.lblWarning.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // lblVersionBuild
            // 
            this.lblVersionBuild.Location=new System.Drawing.Point(16, 35);
            this.lblVersionBuild.Name="lblVersionBuild";
            this.lblVersionBuild.Size=new System.Drawing.Size(257, 16);
            this.lblVersionBuild.TabIndex=14;
            this.lblVersionBuild.Text="<Version> - <BuildDate>";
            // 
            // btnBrowseLicense
            // 
            this.btnBrowseLicense.AdjustImageLocation=new System.Drawing.Point(3, 0);
            this.btnBrowseLicense.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top|System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseLicense.BtnShape=JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
            this.btnBrowseLicense.BtnStyle=JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
            this.btnBrowseLicense.Image=((System.Drawing.Image)(resources.GetObject("btnBrowseLicense.Image")));
            this.btnBrowseLicense.ImageAlign=System.Drawing.ContentAlignment.MiddleLeft;
            this.btnBrowseLicense.Location=new System.Drawing.Point(80, 346);
            this.btnBrowseLicense.Name="btnBrowseLicense";
            this.btnBrowseLicense.Size=new System.Drawing.Size(152, 23);
            this.btnBrowseLicense.TabIndex=1;
            this.btnBrowseLicense.Text="  Browse For License File";
            this.tltipAbout.SetToolTip(this.btnBrowseLicense, "Browse For License File");
            this.btnBrowseLicense.Click+=new System.EventHandler(this.btnBrowseLicense_Click);
            this.btnBrowseLicense.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // btnOk
            // 
            this.btnOk.AdjustImageLocation=new System.Drawing.Point(-2, 0);
            this.btnOk.Anchor=((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom|System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BtnShape=JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
            this.btnOk.BtnStyle=JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
            this.btnOk.Image=((System.Drawing.Image)(resources.GetObject("btnOk.Image")));
            this.btnOk.ImageAlign=System.Drawing.ContentAlignment.MiddleRight;
            this.btnOk.Location=new System.Drawing.Point(280, 346);
            this.btnOk.Name="btnOk";
            this.btnOk.Size=new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex=2;
            this.btnOk.Text="    OK";
            this.tltipAbout.SetToolTip(this.btnOk, "Close");
            this.btnOk.Click+=new System.EventHandler(this.btnOK_Click);
            this.btnOk.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // lpProduct
            // 
            this.lpProduct.Dock=System.Windows.Forms.DockStyle.Left;
            this.lpProduct.Location=new System.Drawing.Point(0, 0);
            this.lpProduct.Name="lpProduct";
            this.lpProduct.Size=new System.Drawing.Size(80, 375);
            this.lpProduct.TabIndex=0;
            this.lpProduct.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            // 
            // AboutForm
            // 
            this.AutoScaleBaseSize=new System.Drawing.Size(5, 13);
            this.ClientSize=new System.Drawing.Size(362, 375);
            this.Controls.Add(this.btnBrowseLicense);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lpProduct);
            this.Controls.Add(this.pnlOuter);
            this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox=false;
            this.MinimizeBox=false;
            this.Name="AboutForm";
            this.StartPosition=System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text="<Text Here>";
            this.KeyPress+=new System.Windows.Forms.KeyPressEventHandler(this.AboutForm_KeyPress);
            this.pnlOuter.ResumeLayout(false);
            this.pnlInner.ResumeLayout(false);
            this.pnlInner.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbUs)).EndInit();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// These three controls are protected so that derived forms can change the logo, the
        /// product line and the OK button.
        /// </summary>
        protected LogoPanel lpProduct;
        protected Label lblProductDetails;
        protected MyXPButton btnOk;
        #endregion

        #region Button Click Events
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }
        private void btnBrowseLicense_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The .lic filter is listed first, so it is the one selected when the dialog opens.
            openFileDialog.Filter = "License Files (*.lic)|*.lic|All Files (*.*)|*.*";
            openFileDialog.CheckFileExists = true;
            openFileDialog.Title = "Please locate your license file";

            // Cancelling the dialog leaves the installed license untouched.
            if (DialogResult.OK == openFileDialog.ShowDialog())
            {
                // Try to validate the license file in case this is invalid!
                try
                {
                    // Any validation failure stops here with a message, before any file in the
                    // application directory is changed.
                    LicenseFile.ValidateLicenseFile(openFileDialog.FileName, System.Reflection.Assembly.GetExecutingAssembly());
                }
                catch (System.Exception exc)
                {
                    System.Windows.Forms.MessageBox.Show(this, "Unable to validate license file.\r\n" +
                        "Further information: " + exc.Message,
                        "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }

                // If we already have a license file then create a backup copy of it.                
                string licenceOldPath = CommonUtil.GetApplicationPath() + "_" + LicenseFile.LicenseFilename;
                // The backup path is the license path with "_" inserted between the application
                // path and the license file name.
                string licencePath = CommonUtil.GetApplicationPath() + LicenseFile.LicenseFilename;

                try
                {
                    // Clearing read-only on an existing backup lets the overwriting copy below
                    // replace it.
                    if (System.IO.File.Exists(licenceOldPath))
                    {
                        CommonUtil.MakeNotReadOnly(licenceOldPath);
                    }

                    if (System.IO.File.Exists(licencePath))
                    {
                        // Copy the current licence to the backup
                        System.IO.File.Copy(licencePath, licenceOldPath, true);

                        // Now make sure the old location is delete able and delete it!
                        CommonUtil.MakeNotReadOnly(licencePath);
                        // The current license is removed only after it has been copied to the
                        // backup, so the catch below can restore it from there.
                        System.IO.File.Delete(licencePath);
                    }

                    // Copy the new file to the correct location!
                    System.IO.File.Copy(openFileDialog.FileName, licencePath, true);
                }
                catch (System.Exception exc)
                {
                    // We have a problem and should probably warn the user that
                    // Here is the exception and restore the old file in case of a 
                    // corrupt state!
                    try
                    {
                        // Restores the backup over the license path; if this also fails the error
                        // is swallowed and only the original copy failure is reported.
                        CommonUtil.MakeNotReadOnly(licencePath);
                        System.IO.File.Copy(licenceOldPath, licencePath, true);
                    }
                    catch
                    {
                        // We are ok because we did our best!
                    }

                    System.Windows.Forms.MessageBox.Show(this, "Could not copy license file to application directory.\r\n" +
                       "Further information: " + exc.Message,
                       "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }                
            }
        }
        /// <summary>
        /// Shared by the website, reseller and support links. Each one keeps its target in LinkData
        /// on its first link, set in the constructor.
        /// </summary>
        private void linklbl_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The link target is passed to Process.Start as it stands; if starting it throws,
                // the target is shown in a message box so the user can open it by hand.
                ProcessStartInfo pInfo = new ProcessStartInfo(e.Link.LinkData.ToString());
                Process.Start(pInfo);                
            }
            catch
            {
                MessageBox.Show("For more information please visit the following URL:\n" +
                    e.Link.LinkData.ToString(), "For More Information...",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Most controls on the form route their KeyPress here, so these keys act whichever of them
        /// has focus.
        /// </summary>
        private void AboutForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '~')
            {
                this.Text = "Fry - I Make Your Momma Go Whoooooo";
                // Stretches the hidden picture over the whole form and raises it above the other
                // controls.
                pbUs.Location = new Point(0, 0);
                pbUs.Width = this.Width;
                pbUs.Height = this.Height;
                pbUs.BringToFront();
                pbUs.Visible = true;
            }
            else if (e.KeyChar == '*')
            {
                // A cheap way to test the exception logging system!
                throw new Exception("Fake Application Exception");
            }
            else if (e.KeyChar == 'C')
            {
                this.Text = "Compression Logging Enabled";
                // Sets the global flag to true; nothing in this form sets it back to false.
                AppBase.GenerateCompressionLog = true;
            }
            else if (pbUs.Visible)
            {
                this.Text = "About " + CommonUtil.GetApplicationName();
                pbUs.Dock = DockStyle.None;
                pbUs.Width = pbUs.Height = 20;
                pbUs.Location = new Point(328, 304);
                pbUs.SendToBack();
                pbUs.Visible = false;
            }
        }
        #endregion
    }
}
