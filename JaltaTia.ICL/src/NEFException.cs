/*
 * Turns numeric NEF error codes into text and wraps them in ICL exceptions tagged "NEF", whose
 * message joins the calling method's name to that text.
 */
using System;

namespace JaltaTia.ICL
{
	internal class NEFException : ICLException
	{
		public static string FormatMessage(int code)
		{
			// Code 0, and any code outside 1 to 12, falls through to "No error".
			switch(code)
			{
				case 0:
					break;
				case 1:
					return "Initialisation method not called";
				case 2:
					return "Cannot find required DLL files";
				case 3:
					return "Cannot find the required entrypoint within the given DLL file";
				case 4:
					return "Out of memory";
				case 5:
					return "Operation not supported";
				case 6:
					return "Invalid parameter supplied";
				case 7:
					return "Invalid DLL version";
				case 8:
					return "Application error - bug in NEF library";
				case 9:
					return "File IO error";
				case 10:
					return "Security error";
				case 11:
					return "User cancelation error";
				case 12:
					return "Unknown error";
			}
			return "No error";
		}

		/// <summary>
		/// For example, code 9 from method "Load" gives the message "Load : File IO error".
		/// </summary>
		public NEFException(int code, string method) : base("NEF", method+" : "+FormatMessage(code))
		{
		}

		public NEFException(int code, string method, Exception inner) : base("NEF", method+" : "+FormatMessage(code), inner)
		{
		}
	}
}
