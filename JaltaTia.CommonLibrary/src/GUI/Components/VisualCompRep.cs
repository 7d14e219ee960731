namespace JaltaTia.CommonLibrary.GUI.Components
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;

	/// <summary>
	/// Shows a bar comparing the original and the compressed presentation size.
	/// </summary>
	public class VisualCompRep : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;

		private Rectangle dynamicBarSize;	//holds postions and size for dynamicbar created by the user
		private Rectangle dynamicBarSizeFill;	//holds postions and size for dynamicbar created by the user

		private Rectangle FixedBar;	//holds position and size for the fixed outer bar
		private int dynamicBarH;	//height of a dynamicbar	created by the user
		private int dynamicBarW;	//width of a dynamicbar	created by the user
		private int dynamicBarx;	//x coordinate of a dynamicbar	created by the user
		private int dynamicBary;		//y coordinate of a dynamicbar	created by the user

		private int FixedBarW;

		private System.Windows.Forms.Label TextBox2;

		private System.Windows.Forms.Label Compression;

		private LinearGradientBrush GradientBrush;
		private System.Windows.Forms.Label OriginalSizeLabel;
		private System.Windows.Forms.Label NewSizeLabel;
		private System.Drawing.Pen BlackPen;

		private string strOriginalSize;
		private float CompRatio;
		private float OriginalSize;
		private float NewBarSize;
		private float tempsize;
		private float NewPresntSize;
		private System.Windows.Forms.Timer BarTimer;
		private string OrigUnits;
		private string NewUnits;
		private float TempNewSize;

		public VisualCompRep()
		{ 
			// This class is used to display Viz Comp info
			InitializeComponent();

			BlackPen = new Pen(Color.DarkGray,0.5f);
			FixedBarW = 290;		// Full white bar length.

			dynamicBarx = 1;		// New Bar X placement
			dynamicBary = 20;		// New Bar Y placement

			dynamicBarW = FixedBarW;		// New Bar width
			dynamicBarH = 20;				// New Bar height

			// The outline sits one pixel outside the bar on each side, so the fill never covers
			// it.
			FixedBar = new Rectangle(dynamicBarx-1,dynamicBary-1,dynamicBarW+2,dynamicBarH+2);	// Rectangle for Full white bar

			dynamicBarSize = new Rectangle(dynamicBarx,dynamicBary,dynamicBarW,dynamicBarH);	// Actual size of another bar white bar

			// The fill is inset by one pixel so the outline stays visible as the bar shrinks.
			dynamicBarSizeFill = new Rectangle(dynamicBarx+1,dynamicBary+1,dynamicBarW-1,dynamicBarH-1);	// Fill gradient bar.

			// The brush is laid over the full outer bar, so the shrinking fill keeps the same
			// colour at each x position instead of stretching the gradient.
			GradientBrush = new LinearGradientBrush(FixedBar, Color.White, Color.Silver, 180);	// Let's make a gradient.
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				BlackPen.Dispose();
				GradientBrush.Dispose();
				if (BarTimer != null)
				{
					BarTimer.Dispose();
				}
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
			this.OriginalSizeLabel = new System.Windows.Forms.Label();
			this.TextBox2 = new System.Windows.Forms.Label();
			this.Compression = new System.Windows.Forms.Label();
			this.NewSizeLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// OriginalSizeLabel
			// 
			this.OriginalSizeLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OriginalSizeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.OriginalSizeLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.OriginalSizeLabel.Location = new System.Drawing.Point(0, 0);
			this.OriginalSizeLabel.Name = "OriginalSizeLabel";
			this.OriginalSizeLabel.Size = new System.Drawing.Size(152, 18);
			this.OriginalSizeLabel.TabIndex = 0;
			// 
			// TextBox2
			// 
			this.TextBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.TextBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.TextBox2.Location = new System.Drawing.Point(56, 46);
			this.TextBox2.Name = "TextBox2";
			this.TextBox2.Size = new System.Drawing.Size(187, 18);
			this.TextBox2.TabIndex = 2;
			// 
			// Compression
			// 
			this.Compression.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.Compression.Location = new System.Drawing.Point(192, 46);
			this.Compression.Name = "Compression";
			this.Compression.Size = new System.Drawing.Size(50, 15);
			this.Compression.TabIndex = 3;
			// 
			// NewSizeLabel
			// 
			this.NewSizeLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.NewSizeLabel.Location = new System.Drawing.Point(160, 0);
			this.NewSizeLabel.Name = "NewSizeLabel";
			this.NewSizeLabel.Size = new System.Drawing.Size(128, 18);
			this.NewSizeLabel.TabIndex = 4;
			this.NewSizeLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// VisualCompRep
			// 
			this.Controls.Add(this.NewSizeLabel);
			this.Controls.Add(this.Compression);
			this.Controls.Add(this.TextBox2);
			this.Controls.Add(this.OriginalSizeLabel);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Location = new System.Drawing.Point(10, 18);
			this.Name = "VisualCompRep";
			this.Size = new System.Drawing.Size(290, 64);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.VisualCompRep_Paint);
			this.ResumeLayout(false);

		}
		#endregion
		public void SetInitialSize(float OriginalPresntSize)
		{
			OriginalSize = OriginalPresntSize;
			strOriginalSize = "Original Size: ";
			float iTempSize;
			if (OriginalSize < 1)
			{
				// Sizes come in megabytes. Example: 0.5 MB shows as 512 Kb.
				iTempSize = OriginalSize * 1024;		//mb*1024 = kb
				OrigUnits = " Kb";
				iTempSize = (float) Math.Round(iTempSize,0);
			}
			else
			{
				iTempSize = OriginalSize;
				OrigUnits = " Mb";
				iTempSize = (float) Math.Round(iTempSize,2);
			}
			SetOriginalText(strOriginalSize+ iTempSize.ToString() + OrigUnits);
		}

		public void DoVisualCompression(float NewCompressedSize)
		{
			NewPresntSize = NewCompressedSize;

			// Uses the same unit rule as SetInitialSize, so both labels may show different units.
			if (NewCompressedSize < 1)								// We are measureing in MB.  If MB < 1 then we use KB.
			{
				TempNewSize = NewCompressedSize * 1024;						//mb*1024 = kb
				NewUnits = " Kb";
				TempNewSize = (float) Math.Round(TempNewSize,0);			// Round KB to nearest whole number for display purposes.
			}
			else													// Otherwise we use MB for measurements.
			{
				TempNewSize = NewCompressedSize;
				NewUnits = " Mb";
			}

			tempsize = FixedBarW;

			NewBarSize=FixedBarW;

			// Bar length for the new size, which works out to FixedBarW * new / original. Example:
			// original 10, new 4 gives 290 - 0.6 * 100 * 2.9 = 116 pixels. OriginalSize must
			// already be set by SetInitialSize.
			CompRatio =  FixedBarW - (((OriginalSize - NewPresntSize)/ OriginalSize) *100 * (FixedBarW / 100f));


			//Set Timer to raw bar size any ovar or less ten.
			// A run already going gives way to this one, so only one timer moves the bar.
			if (BarTimer != null)
			{
				BarTimer.Dispose();
			}
			BarTimer = new Timer();		//UP
			// 50 milliseconds at 10 pixels per tick gives about 200 pixels per second.
			BarTimer.Interval = 50;		// 50 milliseconds, 20 per second, 
			BarTimer.Tick += new EventHandler(BarTimer_Tick);
			BarTimer.Start();		// On out timer 
		}


		private void BarTimer_Tick(object sender, EventArgs e)
		{
			String strCompressed="Presentation compressed by ";
			strOriginalSize = "New Size = ";
			// tempsize drops 10 per tick from 290, so with a target of 116 the bar stops at 110
			// after 18 ticks, about 0.9 seconds. It can stop up to 10 pixels short of the target.
			if (CompRatio >= tempsize)
			{
				BarTimer.Stop();		// Close that bar! it's too hip

				TempNewSize = (float) Math.Round(TempNewSize,2);
				SetNewText(strOriginalSize+ TempNewSize.ToString() + NewUnits);
				// Percentage saved, based on the target bar length rather than the drawn one.
				// Example: 100 - (116 / 290 * 100) = 60.
				NewSizeText (strCompressed, 100 - ((CompRatio/FixedBarW) * 100));
			}
			else
			{
				// tempsize and NewBarSize step down together. tempsize is only tested, while
				// NewBarSize sets the drawn width.
				tempsize = tempsize - 10;
				AdjustBarPosition (OriginalSize);		// Adjust the size of our size bar
			}
		}

		private void VisualCompRep_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawRectangle (BlackPen, FixedBar);									// Draw the white bar rectangle.
			e.Graphics.FillRectangle (GradientBrush, dynamicBarSizeFill);					// Fill size bar with gradient color.
		}

		private void SetOriginalText(string strOriginalSize)
		{
			OriginalSizeLabel.Text = strOriginalSize;
		}

		private void SetNewText(string strNewSize)
		{
			NewSizeLabel.Text = strNewSize;
		}

		private void NewSizeText(string strNewSize, float CompressRatio)
		{
			TextBox2.Text = strNewSize;
			Compression.ForeColor = Color.Red;				//fixed color
			CompressRatio = (float) Math.Round(CompressRatio,2);
            Compression.Text = CompressRatio.ToString()+"%";
		}

		private void AdjustBarPosition (float OriginalSize)
		{
			NewBarSize -=10;
			dynamicBarW = (int) NewBarSize;
			dynamicBarSizeFill = new Rectangle(dynamicBarx+1,dynamicBary+1,dynamicBarW-1,dynamicBarH-1);
			// Invalidate only queues a repaint, and Paint then draws the new dynamicBarSizeFill.
			this.Invalidate();																	// Force that control to repaint
		}

	}
}
