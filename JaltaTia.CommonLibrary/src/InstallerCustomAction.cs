using System;
using System.ComponentModel;
using System.Collections;
using System.Configuration.Install;
using System.IO;


namespace JaltaTia.CommonLibrary
{
    // Run this installer to enable calling custom actions from the MSI file
    [RunInstaller(true)]
    public class InstallerCustomAction : Installer
    {
        public InstallerCustomAction()
            : base()
        { }

        public override void Install(IDictionary stateSaver)
        {
            // Mono's installutil hands on no InstallContext; the assembly path is then this assembly's own, as
            // the .NET installer gives it (set as is: Mono's command line parser lower-cases values).
            if (Context == null) { Context = new InstallContext(); Context.Parameters["assemblypath"] = GetType().Assembly.Location; }
            string strMsiPath = Context.Parameters["msi"];
            // "assemblypath" is a file path, so the log folder is built from its directory.
            string strInstallDir = Context.Parameters["assemblypath"];

            // Copy license file into installed directory
            try
            {
                CommonUtil.CopyLicenseFileFromMsiPathToInstallPath(strMsiPath, strInstallDir);
            }
            catch (Exception eX)
            {
                CommonUtil.LogError(eX, "Exception caught when attempting to install application",
                    Path.GetDirectoryName(strInstallDir) + Path.DirectorySeparatorChar + "Log" + Path.DirectorySeparatorChar, "install_error.txt");
            }
            // Copy failures are only logged, so installation still goes ahead without the licence
            // file.
            base.Install(stateSaver);
        }
    }
}
