/*
 * Runs the installer custom actions as a setup would. Install fills an InstallContext with the msi
 * and assemblypath parameters, then calls Install. The tests check three things: a licence file
 * beside the setup is copied as license.lic, the Office checks pass and log nothing, and a missing
 * Word fails the install with a logged message.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Xunit;

namespace JaltaTia.Tests
{
	public class InstallerTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "Setup-" + Guid.NewGuid().ToString("N"));

		public InstallerTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		// As the setup runs a custom action: its parameters in an InstallContext, then Install.
		private static void Install(Installer installer, string msi, string assemblyPath)
		{
			// A fresh context each call; msi may be null, as the Office check test passes.
			installer.Context = new InstallContext();
			installer.Context.Parameters["msi"] = msi;
			installer.Context.Parameters["assemblypath"] = assemblyPath;
			installer.Install(new Hashtable());
		}

		[Fact]
		public void LicenceFileBesideTheSetupIsCopiedIntoTheInstallFolder()
		{
			string setup = Directory.CreateDirectory(Path.Combine(dir, "setup")).FullName;
			string app = Directory.CreateDirectory(Path.Combine(dir, "app")).FullName;
			File.WriteAllText(Path.Combine(setup, "customer.lic"), "signed licence");

			// Neither setup.msi nor the dll is created; only their folders are used.
			Install(new CommonLibrary.InstallerCustomAction(), Path.Combine(setup, "setup.msi"), Path.Combine(app, "JaltaTia.CommonLibrary.dll"));

			Assert.Equal("signed licence", File.ReadAllText(Path.Combine(app, "license.lic")));
		}

		[Fact]
		public void OfficeChecksPassWithTheStandInsPresent()
		{
			Install(new CML.InstallerCustomAction(), null, Path.Combine(dir, "JaltaTia.CML.dll"));
			Install(new MailPackITMO.InstallerCustomAction(), null, Path.Combine(dir, "JaltaTia.MailPackITMO.dll"));

			// No Log folder means neither action wrote an error under dir.
			Assert.False(Directory.Exists(Path.Combine(dir, "Log")));
		}

		[Fact]
		public void MissingOfficeProgramIsLoggedAndFailsTheInstall()
		{
			// An install folder without the Word stand-in, loaded in a domain of its own as installutil
			// loads it, which hands on no InstallContext.
			string bin = Path.GetDirectoryName(typeof(CML.InstallerCustomAction).Assembly.Location);
			foreach (string name in new[] { "JaltaTia.CML.dll", "JaltaTia.CommonLibrary.dll" })
				File.Copy(Path.Combine(bin, name), Path.Combine(dir, name));
			// ApplicationBase is dir, so the domain resolves assemblies from the two copied dlls
			// only.
			AppDomain domain = AppDomain.CreateDomain("setup", null, new AppDomainSetup { ApplicationBase = dir });
			try
			{
				// A proxy into the other domain. Install is called with no Context set.
				Installer installer = (Installer)domain.CreateInstanceFromAndUnwrap(Path.Combine(dir, "JaltaTia.CML.dll"), typeof(CML.InstallerCustomAction).FullName);
				Exception e = Assert.ThrowsAny<Exception>(() => installer.Install(new Hashtable()));
				Assert.Contains("Word", e.Message);
			}
			finally
			{
				// Unloaded whether or not the asserts pass.
				AppDomain.Unload(domain);
			}
			// The message is logged in Log/install_error.txt under the install folder.
			Assert.Contains("Microsoft Word XP, 2003 or 2007 is not installed", File.ReadAllText(Path.Combine(dir, "Log", "install_error.txt")));
		}
	}
}
