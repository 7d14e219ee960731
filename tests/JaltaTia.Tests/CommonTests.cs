/*
 * Tests the shared library: the application path, the licence file check, the trial run counter,
 * compression stats stored with an output file, Office version parsing under a comma-decimal
 * culture, and output path calculation. Several tests touch process-wide state: AppBase static
 * fields, the thread culture, the licence file beside the assembly, and the counter's hidden file
 * and registry key. finally blocks remove or restore that state. Forms the code opens are closed
 * from Application.Idle handlers so the blocking calls return.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.CompEngineUtil;
using JaltaTia.CommonLibrary.Compression;
using JaltaTia.CommonLibrary.GUI.Forms;
using JaltaTia.CommonLibrary.GUI.Util;
using JaltaTia.CommonLibrary.Security;
using Xunit;

namespace JaltaTia.Tests
{
	public class CommonTests
	{
		/// <summary>
		/// The assembly folder with a trailing separator. The licence and log paths below are built
		/// by appending to it.
		/// </summary>
		private static readonly string appPath = Path.GetDirectoryName(typeof(CommonUtil).Assembly.Location) + Path.DirectorySeparatorChar;

		[Fact]
		public void ApplicationPathIsTheAssemblyFolder()
		{
			Assert.Equal(appPath, CommonUtil.GetApplicationPath());
		}

		[Fact]
		public void LicenceCheckRefusesAMissingOrTamperedLicence()
		{
			AppBase.AppProductType = ProductType.MailPackIT_MO;
			string lic = appPath + LicenseFile.LicenseFilename;
			// The test starts with no licence file.
			File.Delete(lic);

			// No licence: the form asks for one, and closing it refuses.
			EventHandler close = delegate
			{
				List<Form> open = new List<Form>();
				foreach (Form f in Application.OpenForms)
					if (f is LicenseFileForm) open.Add(f);
				open.ForEach(f => f.Close());
			};
			Application.Idle += close;
			// The handler is removed in finally so it can't close forms in later tests.
			try { Assert.False(LicenseFile.DoLicenseFileCheck(typeof(CommonUtil).Assembly, true, "", "")); }
			finally { Application.Idle -= close; }
			Assert.False(File.Exists(lic));

			// Licence data changed after signing: refused, deleted and logged.
			byte[] data = System.Text.Encoding.UTF8.GetBytes("<JaltaTiaLicenseFile><ProductType>3</ProductType><ApplicationVersion>*</ApplicationVersion></JaltaTiaLicenseFile>");
			// A two-line file: a base64 block, then the licence XML in base64.
			File.WriteAllLines(lic, new[] { Convert.ToBase64String(new byte[128]), Convert.ToBase64String(data) });
			// Besides returning false, the refusal deletes the file, leaves AppBase.LicenseFile
			// null and appends to Log/ErrorLog.txt under the app folder.
			Assert.False(LicenseFile.DoLicenseFileCheck(typeof(CommonUtil).Assembly, false, "", ""));
			Assert.False(File.Exists(lic));
			Assert.Null(AppBase.LicenseFile);
			Assert.Contains("License file could not be validated", File.ReadAllText(appPath + "Log/ErrorLog.txt"));
		}

		[Fact]
		public void TrialRunCounterCountsUpAndRefusesPastTheLimit()
		{
			AppBase.AppProductType = ProductType.FSO_Pro;
			AppBase.KeyPath = CommonUtil.GetKeyPath();
			// The hidden file and registry key are cleared before and after, so the count starts
			// from nothing and leaves nothing behind.
			CommonUtil.RemoveHiddenFileAndRegistryKey();
			try
			{
				LimitationManager limits = new LimitationManager(AppBase.KeyPath, false, false);
				// With a limit of 2, each of the two runs passes the check, and UpdateRegistry
				// records it. The third check is refused.
				for (int run = 0; run < 2; run++)
				{
					Assert.True(limits.InitialiseRunChecks(null, null, 2));
					limits.UpdateRegistry();
				}
				Assert.Equal(2, limits.CompressionsRemainingInt);
				Assert.False(limits.InitialiseRunChecks(null, null, 2));
			}
			finally
			{
				CommonUtil.RemoveHiddenFileAndRegistryKey();
			}
		}

		[Fact]
		public void TrialRunCounterRefusesAnAlteredCountFile()
		{
			AppBase.AppProductType = ProductType.FSO_Pro;
			AppBase.KeyPath = CommonUtil.GetKeyPath();
			CommonUtil.RemoveHiddenFileAndRegistryKey();
			try
			{
				LimitationManager limits = new LimitationManager(AppBase.KeyPath, false, false);
				Assert.True(limits.InitialiseRunChecks(null, null, 5));
				// Overwriting the hidden count file makes the next check fail, though only one of
				// the 5 allowed runs was used.
				File.WriteAllBytes(CommonUtil.GetHiddenFilename(), new byte[16]);
				Assert.False(limits.InitialiseRunChecks(null, null, 5));
			}
			finally
			{
				CommonUtil.RemoveHiddenFileAndRegistryKey();
			}
		}

		[Fact]
		public void CompressionStatsAndTimesStayWithTheOutput()
		{
			string dir = Path.Combine(Path.GetTempPath(), "stats-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				string input = Path.Combine(dir, "in.doc"), output = Path.Combine(dir, "out.doc");
				File.WriteAllText(input, "original");
				File.SetLastWriteTime(input, new DateTime(2020, 5, 6, 7, 8, 9));
				FileTimeStampInfo times = CommonUtil.GetFileTimeStampInfo(input);

				// As CML does: write the output, its stats, then give it the input's times.
				File.WriteAllText(output, "smaller");
				FileCompStat stat = new FileCompStat();
				stat.Populated = true;
				stat.CompressionLevel = "Medium";
				stat.CompressionTime = DateTime.Now;
				stat.InitialSize = 1000;
				stat.CompressedSize = 575;
				stat.LibVersion = "1.2.0.0";
				CommonUtil.WriteCompressionStructToStream(output, stat);
				CommonUtil.SetFileTimeStampInfo(output, times);
				Assert.Equal(times.dtLastWrite, File.GetLastWriteTime(output));

				FileCompStat read = new FileCompStat();
				// Returns true, filling read, when the file carries stats written by the same
				// library version. A different version string, or a file with no stats, gives
				// false.
				Assert.True(CommonUtil.StopOptimisation(output, ref read, "1.2.0.0"));
				Assert.Equal("Medium", read.CompressionLevel);
				Assert.Equal(575, read.CompressedSize);
				Assert.False(CommonUtil.StopOptimisation(output, ref read, "1.3.0.0"));
				Assert.False(CommonUtil.StopOptimisation(input, ref read, ""));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// Subclass only to reach the protected IsOfficeVersionValid.
		/// </summary>
		private class VersionCheck : OfficeCompEngineManager
		{
			public VersionCheck() : base(false, "", null, false) { }
			public bool Valid(string version) { return IsOfficeVersionValid(version); }
		}

		[Fact]
		public void OfficeVersionIsReadWithADotInACommaDecimalCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as decimal separator. The test expects "9.0" still to be read as
			// version 9 and refused.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			// Office 2000's "9.0" is refused with a message box, closed here.
			EventHandler close = delegate
			{
				List<Form> open = new List<Form>();
				// Closes every open form, not just one type.
				foreach (Form f in Application.OpenForms) open.Add(f);
				open.ForEach(f => f.Close());
			};
			Application.Idle += close;
			try { Assert.False(new VersionCheck().Valid("9.0")); }
			finally
			{
				Application.Idle -= close;
				// The culture is restored so later tests on this thread parse as before.
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void OriginalSubfolderTakesTheFileAgainOnASecondRun()
		{
			string dir = Path.Combine(Path.GetTempPath(), "orig-" + Guid.NewGuid().ToString("N"));
			// An "Original" subfolder that already holds a.jpg from a first run.
			Directory.CreateDirectory(Path.Combine(dir, "Original"));
			try
			{
				string input = Path.Combine(dir, "a.jpg");
				File.WriteAllText(Path.Combine(dir, "Original", "a.jpg"), "first run");
				File.WriteAllText(input, "second run");
				InputOutputPath paths = new InputOutputPath();
				paths.strInputPath = input;
				// With OriginalSubFolder, the calculation moves the file. The returned input path
				// holds the second-run content, the output path is the file's old location, and
				// nothing is left there.
				paths = CompressionUtil.CalcOutputPaths(OutputSettings.OriginalSubFolder, paths, "");
				Assert.Equal(input, paths.strOutputPath);
				Assert.Equal("second run", File.ReadAllText(paths.strInputPath));
				Assert.False(File.Exists(input));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
