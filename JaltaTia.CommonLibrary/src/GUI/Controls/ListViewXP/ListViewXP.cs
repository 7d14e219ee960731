namespace JaltaTia.CommonLibrary.GUI.Controls.ListViewXP
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using JaltaTia.CommonLibrary.GUI.Util.ListView.ListViewUtils;

	/// <summary>
	/// Listview control with extended styles and background image support
	/// </summary>
	[ToolboxBitmap(typeof(ListView))]
	public class ListViewXP : ListView
	{
		/// <summary>
		/// These are the list view message codes for setting and reading the extended style bits; a
		/// value is passed in lparam.
		/// </summary>
		private const int LVM_SETEXTENDEDLISTVIEWSTYLE = 0x1036;
		private const int LVM_GETEXTENDEDLISTVIEWSTYLE = 0x1037;

		private LVS_EX styles;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr handle, int messg, int wparam, int lparam );

		public ListViewXP()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Reading Handle creates the native control if it does not exist yet.
		/// </summary>
		public void SetExStyles()
		{
			// Set the SubItemImages and DoubleBuffered Explorer styles

			// Get the current style
			styles = (LVS_EX) SendMessage(this.Handle, LVM_GETEXTENDEDLISTVIEWSTYLE , 0 , 0 );

			// Add to the current style
			styles = styles | (LVS_EX.LVS_EX_SUBITEMIMAGES | LVS_EX.LVS_EX_DOUBLEBUFFER);

			// Set the style
			SendMessage(this.Handle, LVM_SETEXTENDEDLISTVIEWSTYLE, 0, (int)styles); 
		}

		/// <summary>
		/// This overload also only adds bits; passing 0 leaves the styles unchanged.
		/// </summary>
		public void SetExStyles(LVS_EX exStyle)
		{
			// Get the current style
			styles = (LVS_EX) SendMessage(this.Handle, LVM_GETEXTENDEDLISTVIEWSTYLE , 0 , 0 );

			// Add to the current style
			styles = styles | exStyle;

			// Set the style
			SendMessage(this.Handle, LVM_SETEXTENDEDLISTVIEWSTYLE, 0, (int)styles); 
		}

		/// <summary>
		/// Sets the the ListView background image
		/// </summary>
		/// <param name="strImagePath">The path to the image used as the Background of the ListView</param>
		/// <param name="imgPos">How the image will be places on the ListView background</param>
		public void SetBackGroundImage(string strImagePath, ImagePosition imgPos)
		{
			ListViewUtils.SetListViewImage(this, strImagePath, imgPos);
		}

		public void SizeLastColumn()
		{
		}

		#region DesignerCode
		private void InitializeComponent()
		{
            this.Resize += new System.EventHandler(this.ListViewXP_Resize);
        }
		#endregion	// designer code

		public void ListViewXP_Resize(object sender, EventArgs e)
		{
			// Skipped in the designer, so resizing at design time does not run column sizing.
			if (!DesignMode)
				SizeLastColumn();
		}
	}
}
