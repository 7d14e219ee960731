using System;

namespace JaltaTia.CommonLibrary.GUI.Components
{
	/// <summary>
	/// Flags of SHGetFileInfo.
	/// </summary>
	[Flags]
	public enum SHGFI : uint
	{
		SHGFI_SMALLICON = 0x1,
		SHGFI_ICON = 0x100,
		SHGFI_USEFILEATTRIBUTES = 0x10
	}
}
