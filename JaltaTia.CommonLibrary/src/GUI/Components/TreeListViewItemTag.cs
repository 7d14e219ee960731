namespace JaltaTia.CommonLibrary.GUI.Components
{
	/// <summary>
	/// Data kept in the Tag of each row of the file lists.
	/// </summary>
	public struct TreeListViewItemTag
	{
		public string strItemLocation;
		public float Size;
		public bool blLastCheckedState;
		public bool blDisabled;
	}
}
