/*
 * Wraps one toggle button in a flat tool bar inside a panel and exposes its text, tooltip, pushed
 * state and two images as properties. Both images sit in imgListButtonDown, index 0 for normal and
 * index 1 for pushed, and the button's image index follows its pushed state. A click raises
 * ButtonStateChanged with the new state and then swaps the image, while setting ButtonPushed from
 * code swaps the image without raising the event.
 */
namespace JaltaTia.CommonLibrary.GUI.Controls.StateButton
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// A toggle button showing a normal and a pushed image.
	/// </summary>
	public class StateButton : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ToolBar myOptionsToolBar;
		private System.Windows.Forms.ToolBarButton tBtnState;
		private System.Windows.Forms.Panel pnlInner;
		private System.Windows.Forms.ImageList imgListButtonDown;
		private System.Windows.Forms.ImageList imgListButtonUp;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

        
		public Image ButtonImageNormal
		{
			get
			{
				// The ImageList indexer throws when index 0 is missing, so an empty list reads as
				// null.
				try
				{
					return imgListButtonDown.Images[0];
				}
				catch
				{
					return null;
				}
			}
			set
			{
				try
				{
					// Replacing index 0 throws on an empty list, so the fallback appends instead.
					imgListButtonDown.Images[0] = value;
				}
				catch
				{
					imgListButtonDown.Images.Add(value);
				}
			}
		}
        
		public Image ButtonImagePushed
		{
			get
			{
				try
				{
					return imgListButtonDown.Images[1];
				}
				catch
				{
					return null;
				}
			}
			set
			{
				// The fallback Add appends to the end, so the pushed image lands at index 1 only
				// when exactly one image is already in the list.
				try
				{
					imgListButtonDown.Images[1] = value;
				}
				catch
				{
					imgListButtonDown.Images.Add(value);
				}
			}
		}

        
		public string ButtonToolTip
		{
			get
			{
				return tBtnState.ToolTipText;
			}
			set
			{
				tBtnState.ToolTipText = value;
			}
		}

        
		public string ButtonText
		{
			get
			{
				return tBtnState.Text;
			}
			set
			{
				tBtnState.Text = value;
			}
		}

        
		public bool ButtonPushed
		{
			get
			{
				return tBtnState.Pushed;
			}
			set
			{
				tBtnState.Pushed = value;
				// The image index is updated here by hand because changing Pushed in code does not
				// go through the click handler.
				if (value)
					tBtnState.ImageIndex = 1;
				else
					tBtnState.ImageIndex = 0;
			}
		}

		
        #region "Events"
        private myBoolDel buttonStateChangedHandlers;

		public event myBoolDel ButtonStateChanged
        {
			// Synchronized locks the instance, so concurrent add and remove calls cannot lose each
			// other's combined delegate.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				buttonStateChangedHandlers = (myBoolDel)System.Delegate.Combine(buttonStateChangedHandlers, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				buttonStateChangedHandlers = (myBoolDel)System.Delegate.Remove(buttonStateChangedHandlers, value);
			}
        }
        #endregion
  
      
		private void myOptionsToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if ((buttonStateChangedHandlers != null))
			{
				// The button is a ToggleButton, so Pushed already holds the state after this
				// click.
				buttonStateChangedHandlers(e.Button.Pushed);
			}
			if (e.Button.Pushed)
				tBtnState.ImageIndex = 1;
			else
				tBtnState.ImageIndex = 0;
		}

		
		public StateButton()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Both image lists were created with components as their container, so disposing it
			// also frees them.
			if(disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose( disposing ); 
		}

        
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.myOptionsToolBar = new System.Windows.Forms.ToolBar();
			this.tBtnState = new System.Windows.Forms.ToolBarButton();
			this.imgListButtonDown = new System.Windows.Forms.ImageList(this.components);
			this.pnlInner = new System.Windows.Forms.Panel();
			this.imgListButtonUp = new System.Windows.Forms.ImageList(this.components);
			this.pnlInner.SuspendLayout();
			this.SuspendLayout();
			// 
			// myOptionsToolBar
			// 
			this.myOptionsToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.myOptionsToolBar.AutoSize = false;
			this.myOptionsToolBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.myOptionsToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																								 this.tBtnState});
			this.myOptionsToolBar.ButtonSize = new System.Drawing.Size(23, 23);
			this.myOptionsToolBar.Divider = false;
			// Docked to the top: on Mono a filling tool bar on a scaled form resizes itself
			// without end, as its own height and the panel's differ.
			this.myOptionsToolBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.myOptionsToolBar.DropDownArrows = true;
			this.myOptionsToolBar.ImageList = this.imgListButtonDown;
			this.myOptionsToolBar.Location = new System.Drawing.Point(0, 0);
			this.myOptionsToolBar.Name = "myOptionsToolBar";
			this.myOptionsToolBar.ShowToolTips = true;
			this.myOptionsToolBar.Size = new System.Drawing.Size(127, 24);
			this.myOptionsToolBar.TabIndex = 8;
			this.myOptionsToolBar.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.myOptionsToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.myOptionsToolBar_ButtonClick);
			// 
			// tBtnState
			// 
			this.tBtnState.ImageIndex = 0;
			this.tBtnState.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tBtnState.Text = "<Text>";
			// 
			// imgListButtonDown
			// 
			this.imgListButtonDown.ImageSize = new System.Drawing.Size(16, 16);
			this.imgListButtonDown.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pnlInner
			// 
			this.pnlInner.BackColor = System.Drawing.SystemColors.Window;
			this.pnlInner.Controls.Add(this.myOptionsToolBar);
			this.pnlInner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlInner.Location = new System.Drawing.Point(0, 0);
			this.pnlInner.Name = "pnlInner";
			this.pnlInner.Size = new System.Drawing.Size(127, 24);
			this.pnlInner.TabIndex = 9;
			// 
			// imgListButtonUp
			// 
			this.imgListButtonUp.ImageSize = new System.Drawing.Size(16, 16);
			this.imgListButtonUp.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// StateButton
			// 
			this.BackColor = System.Drawing.SystemColors.ControlDark;
			this.Controls.Add(this.pnlInner);
			this.Name = "StateButton";
			this.Size = new System.Drawing.Size(127, 24);
			this.pnlInner.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
