using System.Windows.Forms;

namespace JaltaTia.CommonLibrary.LocalMachine
{
	/// <summary>
	/// Keeps the user's clipboard contents while the engines copy and paste shapes: GetData saves
	/// them, SetData puts them back.
	/// </summary>
	public class ClipboardWrapper
	{
		private DataObject savedData;

		public void GetData()
		{
			savedData = new DataObject();
			IDataObject current = Clipboard.GetDataObject();
			if (current != null)
			{
				foreach (string strFormat in current.GetFormats(false))
					savedData.SetData(strFormat, current.GetData(strFormat, false));
			}
		}

		public void SetData()
		{
			if (savedData != null)
				Clipboard.SetDataObject(savedData, true);
		}
	}
}
