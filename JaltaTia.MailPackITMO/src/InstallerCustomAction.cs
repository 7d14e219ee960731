/*
 * Blocks installation unless Word, PowerPoint and Outlook are found: Install runs Check first, and
 * if any check throws, the error is written to a log file beside the installed assembly and
 * rethrown, so the standard install steps never run.
 */
using System;
using System.IO;
using System.Configuration.Install;
using System.ComponentModel;
using JaltaTia.CommonLibrary;
namespace JaltaTia.MailPackITMO
{
    /// <summary>
    /// Marks this class so the install tools pick it up and call Install.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerCustomAction : Installer
    {

        /// <summary>
        /// Stops at the first missing application, so the message names only that one.
        /// </summary>
        public void Check()
        {
            if (!CommonUtil.CheckWordIsInstalled(10,11,12))
            {
                throw new Exception("Microsoft Word is not installed");
            }
            if (!CommonUtil.CheckPowerPointIsInstalled(10,11,12))
            {
                throw new Exception("Microsoft PowerPoint is not installed");
            }
            // Passes if Outlook version 10, 11 or 12 is found, and fails only when all three are
            // missing.
            if (!CommonUtil.CheckOutlookIsInstalled(10) && !CommonUtil.CheckOutlookIsInstalled(11) && !CommonUtil.CheckOutlookIsInstalled(12))
            {
                throw new Exception("Microsoft Outlook XP, 2003 or 2007 must be installed");
            }
        }

        // Override the 'Install' method.
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // Mono's installutil hands on no InstallContext; the assembly path is then this assembly's own, as
            // the .NET installer gives it (set as is: Mono's command line parser lower-cases values).
            if (Context == null) { Context = new InstallContext(); Context.Parameters["assemblypath"] = GetType().Assembly.Location; }
            string applicationPath = this.Context.Parameters["assemblypath"];

            try
            {
                this.Check();
            }
            catch (Exception e)
            {
              // For an assembly at C:\App\x.dll, this writes C:\App\Log\install_error.txt.
              CommonUtil.LogError(e,
                "Exception caught when attempting to install " + CommonUtil.GetApplicationName(),
                Path.GetDirectoryName(applicationPath) + Path.DirectorySeparatorChar +  
                "Log" + Path.DirectorySeparatorChar,
                "install_error.txt");
              throw e;
            }

            // Reached only when Check has not thrown.
            base.Install(stateSaver);
        }
    }
}
