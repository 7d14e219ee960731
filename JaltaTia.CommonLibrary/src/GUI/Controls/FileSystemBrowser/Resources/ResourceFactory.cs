using System.Reflection;
using System.Resources;

namespace JaltaTia.CommonLibrary.GUI.Controls.FileSystemBrowser.Resources
{
	/// <summary>
	/// ResourceFactory is used to instantiate objects containing labels.
	/// </summary>

	internal class ResourceFactory
	{
		/// <summary>
		/// A single instance of ResourceManager
		/// </summary>

		private static ResourceManager _rm;

		/// <summary>
		/// Disabled constructor so the class cannot be instantiated
		/// </summary>

		private ResourceFactory() { }

		/// <summary>
		/// Returns an instance of ResourceManager
		/// </summary>

		public static ResourceManager ResourceManager
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once the manager exists,
				// and the inner test stops a second thread from creating another after waiting on
				// the lock.
				if (_rm == null)
				{
					lock (typeof(ResourceFactory))
					{
						if (_rm == null)
						{
							// The base name is this namespace plus ".Labels", so the labels
							// resource must be embedded under this folder's namespace.
							string s = typeof(ResourceFactory).Namespace;
							_rm = new ResourceManager(s + ".Labels", Assembly.GetExecutingAssembly());
						}
					}
				}
				return _rm;
			}
		}

		/// <summary>
		/// Use the GetString method of
		/// a ReourceManager instance to return a string
		/// value for a label using an ID of type string
		/// </summary>

		public static string GetLabel(string resourceID)
		{
			// Returns null when no label matches the ID.
			return ResourceManager.GetString(resourceID);
		}

	} // End of ResourceFactory class

} // End of namespace JaltaTia.CommonLibrary.GUI.Controls.FileSystemBrowser.Resources
