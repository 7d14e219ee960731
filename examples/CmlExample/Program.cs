/*
 * Sets up CML with a working folder under the system temp path, image quality 85 and medium Word
 * and PowerPoint quality, then turns the input file into the output path. Every public field of
 * the result is then printed by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using JaltaTia.CML;

namespace CmlExample
{
	/// <summary>
	/// CmlExample input output: compresses one picture, Word document, PowerPoint presentation or
	/// .pst with CML and prints the result.
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: CmlExample <input> <output>");
				return 2;
			}

			CMLInitArgs init = new CMLInitArgs();
			init.TempDirectory = Path.Combine(Path.GetTempPath(), "cmlexample");
			init.ImageCompressionQuality = 85;
			init.WordCompressionQuality = CompressionQuality.Medium;
			init.PowerPointCompressionQuality = CompressionQuality.Medium;
			init.EmbedCompressionSummaryInCustomFileStream = true;

			CML cml = new CML();
			cml.Initialise(init);
			try
			{
				CMLResultArgs result = cml.Process(Path.GetFullPath(args[0]), Path.GetFullPath(args[1]));
				foreach (FieldInfo field in typeof(CMLResultArgs).GetFields())
				{
					Console.WriteLine(field.Name + ": " + field.GetValue(result));
				}
				// The exit code is 0 without a FatalException and 1 with one; wrong arguments give
				// 2. Dispose runs in finally even when Process throws.
				return result.FatalException == null ? 0 : 1;
			}
			finally
			{
				cml.Dispose();
			}
		}
	}
}
