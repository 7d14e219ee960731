using System;
using System.Drawing;
using System.IO;

namespace JaltaTia.CommonLibrary.GUI.Util.ListView.ListViewUtils
{
	public enum ImagePosition { TopLeft }

	/// <summary>
	/// Extended list view styles (LVS_EX_*).
	/// </summary>
	[Flags]
	public enum LVS_EX
	{
		LVS_EX_SUBITEMIMAGES = 0x00000002,
		LVS_EX_DOUBLEBUFFER = 0x00010000
	}

	public class ListViewUtils
	{
		/// <summary>
		/// Shows the image at strImagePath behind the list's items; a missing file leaves the
		/// background plain.
		/// </summary>
		public static void SetListViewImage(System.Windows.Forms.ListView lv, string strImagePath, ImagePosition imgPos)
		{
			if (!File.Exists(strImagePath))
				return;

			lv.BackgroundImage = Image.FromFile(strImagePath);
			lv.BackgroundImageTiled = false;
		}
	}
}
