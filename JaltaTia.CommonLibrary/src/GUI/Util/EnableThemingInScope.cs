using System;
using System.Windows.Forms;

namespace JaltaTia.CommonLibrary.GUI.Util
{
	/// <summary>
	/// Turns on visual styles for the windows created while it is in scope.
	/// </summary>
	public class EnableThemingInScope : IDisposable
	{
		public EnableThemingInScope(bool enable)
		{
			if (enable)
				Application.EnableVisualStyles();
		}

		public void Dispose()
		{
		}
	}
}
