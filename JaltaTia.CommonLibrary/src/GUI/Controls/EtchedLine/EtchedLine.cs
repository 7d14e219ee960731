/*
 * Draws a two-pixel etched separator: a gray line along the top or left edge, with a white line
 * one pixel below it or to its right, chosen by Mode. The Width and Height setters each reset the
 * other dimension to 2, so the control stays a thin strip in whichever direction was set last.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaltaTia.CommonLibrary.WinAPI;


namespace JaltaTia.CommonLibrary.GUI.Controls.EtchedLine
{
    /// <summary>
    /// Class used to display an etched line, e.g. horizontal or vertical etched line.
    /// </summary>
    public class EtchedLine : System.Windows.Forms.Control
    {
        private Mode enMode;

        public EtchedLine()
        {
            // Horizontal is the default, which matches the 75 by 2 DefaultSize.
            enMode = Mode.Horizontal;

        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            int _x = 0;
            int _y = 0;

            // Only the end point of the gray line changes: horizontal draws (0,0) to (Width,0),
            // vertical draws (0,0) to (0,Height).
            switch (enMode)
            {
                case Mode.Horizontal:
                    _x = Width;
                    break;
                case Mode.Vertical:
                    _y = Height;
                    break;
            }

            Graphics g = pe.Graphics;
            using (Pen p = new Pen(Color.FromArgb(128, 128, 128)))
            {
                g.DrawLine(p, new Point(0, 0), new Point(_x, _y));
            }

            // The white highlight is drawn one pixel off the gray line, which is why the thickness
            // setters fix the thin side at 2.
            if (this.Mode == Mode.Horizontal)
                g.DrawLine(Pens.White, new Point(0, 1), new Point(this.Width, 1));
            else
                g.DrawLine(Pens.White, new Point(1, 0), new Point(1, this.Height));

            base.OnPaint(pe);
        }

        protected override Size DefaultSize
        {
            get
            {
                return new Size(75, 2);
            }
        }

        [Browsable(true), 
        Category("Layout"),
        Description("Gets/Sets the width of the line")]
        public int Width
        {
            get
            {
                return this.Size.Width;
            }
            set
            {
                this.Size = new Size(value, 2);
            }
        }

        [Browsable(true),
        Description("Gets/Sets the height of the line"),
        Category("Layout")]
        public int Height
        {
            get
            {
                return this.Size.Height;
            }
            set
            {
                this.Size = new Size(2, value);
            }
        }

        public Mode Mode
        {
            get
            {
                return enMode;
            }
            // Setting Mode only stores the value; the new orientation appears at the next paint.
            set
            {
                enMode = value;
            }
        }
    }
}
