using System.Windows.Forms;

namespace JaltaTia.CommonLibrary.GUI.Util
{
	/// <summary>
	/// Message loop context of applications that switch between main forms; the application ends
	/// when the current form closes.
	/// </summary>
	public class MainFormManager : ApplicationContext
	{
		public Form CurrentForm
		{
			get { return MainForm; }
			set
			{
				MainForm = value;
				value.Show();
			}
		}
	}
}
