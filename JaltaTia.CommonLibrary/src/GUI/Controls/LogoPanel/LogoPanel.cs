using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace JaltaTia.CommonLibrary.GUI.Controls.LogoPanel
{
	/// <summary>
	/// Side panel of the product forms that shows the product's logo.
	/// </summary>
	public class LogoPanel : Panel
	{
		private Bitmap bmpLogo;
		private Point ptLogo;

		public LogoPanel()
		{
			BackColor = SystemColors.Window;
			DoubleBuffered = true;
		}

		/// <summary>
		/// Shows the embedded image strResourceName of the assembly at ptLocation; nothing is drawn
		/// when the resource is not there.
		/// </summary>
		public void DrawLogo(Assembly resourceAssembly, string strResourceName, Point ptLocation)
		{
			bmpLogo = CommonImage.LoadImageFromResource(resourceAssembly, strResourceName);
			ptLogo = ptLocation;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (bmpLogo != null)
				e.Graphics.DrawImage(bmpLogo, ptLogo.X, ptLogo.Y, bmpLogo.Width, bmpLogo.Height);
		}
	}
}
