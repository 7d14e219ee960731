using System.ComponentModel;
using System.Windows.Forms;

namespace JaltaTia.CommonLibrary.GUI.Controls.HeaderPanel
{
	/// <summary>
	/// Container whose content goes in MyChildPanel, which the designer lets controls be dropped on.
	/// </summary>
	[Designer(typeof(MyUserControlDesigner))]
	public class HeaderPanel : UserControl
	{
		private Panel pnlChild;

		public HeaderPanel()
		{
			pnlChild = new Panel();
			pnlChild.Dock = DockStyle.Fill;
			Controls.Add(pnlChild);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Panel MyChildPanel
		{
			get { return pnlChild; }
		}
	}
}
