using System;

namespace JaltaTia.ICL
{
	/// <summary>
	/// Error raised by ICL and its formatters; Source names the part that failed.
	/// </summary>
	public class ICLException : Exception
	{
		public ICLException(string source, string message) : base(message)
		{
			this.Source = source;
		}

		public ICLException(string source, string message, Exception inner) : base(message, inner)
		{
			this.Source = source;
		}
	}
}
