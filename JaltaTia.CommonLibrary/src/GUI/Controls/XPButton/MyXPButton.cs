/*
 * Keeps four appearance settings of a button: the image offset, shape, XP style and a vertical
 * icon shift. Each setter stores the value and calls Invalidate, so the control repaints after any
 * change.
 */
using System.Drawing;
using System.Windows.Forms;

namespace JaltaTia.CommonLibrary.GUI.Controls.XPButton
{
	/// <summary>
	/// Push button of the product forms, with XP shape and colour settings.
	/// </summary>
	public class MyXPButton : Button
	{
		/// <summary>
		/// Defaults: no image offset, a rectangular shape, the default XP style and no icon shift.
		/// </summary>
		private Point adjustImageLocation = new Point(0, 0);
		private emunType.BtnShape btnShape = emunType.BtnShape.Rectangle;
		private emunType.XPStyle btnStyle = emunType.XPStyle.Default;
		private int leftIconMoveY;

		public Point AdjustImageLocation
		{
			get { return adjustImageLocation; }
			set { adjustImageLocation = value; Invalidate(); }
		}

		public emunType.BtnShape BtnShape
		{
			get { return btnShape; }
			set { btnShape = value; Invalidate(); }
		}

		public emunType.XPStyle BtnStyle
		{
			get { return btnStyle; }
			set { btnStyle = value; Invalidate(); }
		}

		public int LeftIconMoveY
		{
			get { return leftIconMoveY; }
			set { leftIconMoveY = value; Invalidate(); }
		}
	}
}
