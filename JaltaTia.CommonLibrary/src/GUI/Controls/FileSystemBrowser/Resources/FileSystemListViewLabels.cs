/*
 * Defines string keys for localized list view labels; the file-system class inherits the four
 * column keys and adds two of its own, so all six can be reached through its name.
 */
namespace JaltaTia.CommonLibrary.GUI.Controls.FileSystemBrowser.Resources
{
	/// <summary>
	/// Summary description for ExplorerListViewLabels.
	/// </summary>
	/// 
	// Localized Text for labels
	internal class ExplorerListViewLabels
	{
		public const string NameColumn = "BaseExplorerListView_NameColumn";
		public const string TypenameColumn = "BaseExplorerListView_TypenameColumn";
		public const string SizeColumn = "BaseExplorerListView_SizeColumn";
		public const string DateModifiedColumn = "BaseExplorerListView_DateModifiedColumn";

		public ExplorerListViewLabels()
		{
		}
	}

	/// <summary>
	/// Constants are static, so inheriting only lets names like FileSystemListViewLabels.NameColumn
	/// resolve; no instance is needed.
	/// </summary>
	internal class FileSystemListViewLabels : ExplorerListViewLabels
	{
		public const string ParentFolderTypename = "FileSystemListView_ParentFolderTypename";
		public const string SizeInKB = "FileSystemListView_SizeInKB";
		public FileSystemListViewLabels()
		{
		}
	}
}
