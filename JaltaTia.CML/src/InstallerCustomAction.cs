using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using JaltaTia.CommonLibrary;


namespace JaltaTia.CML
{
    /// <summary>
    /// This is a custom installation class which will be fired by windows installer in the install. 
    /// In order for it to work, it must be declared as a custom action under the windows installer 
    /// project
    /// </summary>
    [RunInstaller(true)]
    public class InstallerCustomAction : Installer
    {
        /// <summary>
        /// Basic constructor
        /// </summary>
        public InstallerCustomAction()
        {
            
        }
        /// <summary>
        /// Instals the application.
        /// </summary>
        /// <param name="stateSaver">A dictionary of values</param>
        public override void Install(IDictionary stateSaver)
        {
            // Mono's installutil hands on no InstallContext; the assembly path is then this assembly's own, as
            // the .NET installer gives it (set as is: Mono's command line parser lower-cases values).
            if (Context == null) { Context = new InstallContext(); Context.Parameters["assemblypath"] = GetType().Assembly.Location; }
            //get the path to the DLL to be registered
            String strAssemblyPath = Context.Parameters["assemblypath"];            

            try
            {
                Check();               
            }            
            catch (Exception ex)
            {
                // The error log is written to a Log folder beside the installed assembly before
                // the exception is rethrown to abort the install.
                CommonUtil.LogError(ex, "Exception caught when attempting to install " + CommonUtil.GetApplicationName(), Path.GetDirectoryName(strAssemblyPath) + Path.DirectorySeparatorChar + "Log" + Path.DirectorySeparatorChar, "install_error.txt");
                // Rethrowing makes the installer fail so that base.Install is never reached.
                throw ex;
            }

            base.Install(stateSaver);            
        }

        public void Check()
        {            
            //Check that Word is installed
            if (!CommonUtil.CheckWordIsInstalled(new int[] { 10, 11, 12 }))
            {
                throw new Exception("Microsoft Word XP, 2003 or 2007 is not installed");
            }
            if (!CommonUtil.CheckPowerPointIsInstalled(new int[] { 10, 11, 12 }))
            {
                throw new Exception("Microsoft PowerPoint XP, 2003 or 2007 is not installed");
            }            
        }
    }
}
