namespace JaltaTia.CommonLibrary.GUI.Controls.EtchedLine
{
	/// <summary>
	/// Direction in which an EtchedLine is drawn.
	/// </summary>
	public enum Mode { Horizontal, Vertical }
}
