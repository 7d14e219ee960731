using System;
using System.Drawing;
using System.Windows.Forms;

namespace JaltaTia.CommonLibrary.GUI.Controls.FlickerFreeLabel
{
	/// <summary>
	/// Summary description for FlickerFreeLabel.
	/// </summary>
	public class FlickerFreeLabel : System.Windows.Forms.UserControl
	{
		#region Fields (6)

		Font myFont;
		string strText;
		Brush myBrush;
		Brush myBackBrush;
		Color foreColor;
		Point ptPosition;

		#endregion Fields 

		#region Constructors (1)

		public FlickerFreeLabel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// strText has the text value to be displayed by the label.
			strText = "";
			// Initialize the ForeColor property to the default value. 
			foreColor = Color.Black;
			// Create a Font object with font size = 8.25, font style = bold.
			myFont = new Font("Microsoft Sans Serif", (float)8.25, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
			// Create a solid brush with foreground color.
			myBrush = new SolidBrush(foreColor); 
			// Create a solid brush with background color ie. color of the container on which the label is kept.
			myBackBrush = new SolidBrush(SystemColors.Control);
			// Text is always drawn from the top-left corner; there is no alignment or wrapping.
			ptPosition = new Point(0, 0);
		}

		#endregion Constructors 

		#region Properties (2)

		public override string Text
		{
			get
			{
				return strText;
			}
			set
			{
				// Setting Text does not invalidate the control; the new value shows only on the
				// next paint, for example after UpdateLabel.
				strText = value;
			}
		}

		public override Color ForeColor
		{
			get
			{
				return foreColor;
			}
			set
			{
				foreColor = value;
				// A new brush is made per change so painting picks up the color, and the previous
				// one is disposed.
				myBrush.Dispose();
				myBrush = new SolidBrush(foreColor);
			}
		}

		#endregion Properties 

		#region Methods (2)

		// Public Methods (1) 

		public void UpdateLabel()
		{
			// Refresh invalidates and paints synchronously, so the new text appears before the
			// caller continues.
			this.Refresh();
			// DoEvents pumps the message queue so the repaint and other pending input are handled
			// even while the caller is busy in a long loop on the UI thread; it can also run other
			// event handlers re-entrantly.
			Application.DoEvents();
		}

		// Private Methods (1) 

		private void FlickerFreeLabel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// In the designer nothing is painted by this handler.
			if(!this.DesignMode)
			{
				// Fill Background
				e.Graphics.FillRectangle(myBackBrush, 0, 0, Width, Height);

				// Draw the set text using the foreground brush and font.
				e.Graphics.DrawString(strText, myFont, myBrush, ptPosition);
			}
		}

		#endregion Methods 

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "FlickerFreeLabel";
			this.Size = new System.Drawing.Size(100, 16);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FlickerFreeLabel_Paint);
		}
		#endregion
	}
}
