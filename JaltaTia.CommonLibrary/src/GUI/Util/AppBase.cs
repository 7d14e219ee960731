namespace JaltaTia.CommonLibrary.GUI.Util
{
	using System;
	using System.IO;
	using System.Reflection;   
	using System.Windows.Forms;
	using System.Diagnostics;
	using System.Threading;
	using System.ComponentModel;
	using JaltaTia.CommonLibrary;
	using JaltaTia.CommonLibrary.LocalMachine;
	using JaltaTia.CommonLibrary.WinAPI;
	using JaltaTia.CommonLibrary.Security;
	using JaltaTia.CommonLibrary.GUI.Forms;

	/// <summary>
	/// Summary description for AppBase.
	/// This is the Base Class for WinForm Based enterprise applications.  
	/// It manages all app wide info and related functionality
	/// </summary>
	public class AppBase
	{			 
		/// <summary>
		/// Stays null until the LicenseFile setter is called; the licence-derived properties below
		/// fall back to defaults while it is null.
		/// </summary>
		static private LicenseFile			licenseFile = null;
		static private string				resellerRegistrationEmail = "enquiries@vendor.example";

		/// <summary>
		/// Email Address that has the registerable apps.  The default is our email address
		/// </summary>
		static public string ResellerRegistrationEmail
		{
			get{return resellerRegistrationEmail;}
			set
			{
				// Both tests reject the empty string, so an empty value keeps the previous
				// address.
				if ((value != "")&&(value != string.Empty))
					resellerRegistrationEmail = value;
			}
		}

		/// <summary>
		/// Gets an LicenseFile Object
		/// </summary>
		static public LicenseFile LicenseFile
		{
			get
			{
				return licenseFile;
			}
			// The value must not be null, because the reseller address is read from it straight
			// away.
			set
			{
				licenseFile = value;
				resellerRegistrationEmail = licenseFile.ResellerRegistrationEmail;
			}
		}

		static protected LimitationManager		limManager;
		static protected MainFormManager		mainFormManager = null;
		static protected string					strKeyPath;
		static protected ProductType			enProductType;
		static protected Version				appVersion = new Version();
		static protected bool					blStartUpComplete;
		static protected bool					blGenerateCompressionLog = false;
		static protected bool					isFreeApp = false;
		static protected string					strBuildDate;

		/// <summary>
		/// Allows access to the LimitationManager
		/// </summary>
		static public LimitationManager LimitationManager
		{
			get{return limManager;}
			set{limManager = value;}
		}

		/// <summary>
		/// Allows access to the Custom Mainform Manager that manages multiple mainform applications
		/// </summary>
		static public MainFormManager MainFormManager
		{
			get{return mainFormManager;}
		}
		
		/// <summary>
		/// Determines if this is a trial installation based on the installed license.key file
		/// </summary>
		static public bool IsTrialVersion
		{
			get
			{
				// A missing licence counts as a trial.
				if (licenseFile == null || licenseFile.IsTrial)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// The version info for this build
		/// </summary>
		static public Version ApplicationVersion
		{
			get{return appVersion;}
			set{appVersion = value;}
		}

	   /// <summary>
		/// Determines whether the Application is Workstation or Server based
		/// </summary>
		static public ProductType AppProductType
		{
			get{return enProductType;}
			set{enProductType = value;}
		}

		/// <summary>
		/// Gets the version of the Application as defined by License.key
		/// </summary>
		static public ProductVersionType AppProductVersionType
		{
			// Without a licence this reports Server, so IsInstallAllowedOnPlatform skips its
			// operating-system check.
			get 
			{
				// if license.file is missing then this is default as a server version
				if (licenseFile != null)
					return licenseFile.ProductVersionType; 
				else
					return ProductVersionType.Server;
			}
		}


		/// <summary>
		/// Whether the Startup has been completed
		/// </summary>
		static public bool StartUpComplete
		{
			get {return blStartUpComplete;}
			set {blStartUpComplete = value;}
		}

		/// <summary>
		/// Whether to create a compression log
		/// </summary>
		static public bool GenerateCompressionLog
		{
			get {return blGenerateCompressionLog;}
			set {blGenerateCompressionLog = value;}
		}

		/// <summary>
		/// Determines whether the number of times the App can be run
		/// </summary>
		static public int NumberOfRunsAllowed
		{
			get 
			{
				// Returns 0 when there is no licence.
				if (licenseFile != null)
					return licenseFile.NumberOfRuns; 
				else
					return 0;
			}
		}

		/// <summary>
		/// Determines the number of file that can be processed
		/// </summary>
		static public int CompressedItemsAllowed
		{
			get 
			{
				if (licenseFile != null)
					return licenseFile.ItemsPerRun; 
				else
					return 0;
			}
		}

		/// <summary>
		/// Determes whether the App is Free
		/// </summary>
		static public bool IsFreeApp
		{
			get {return isFreeApp;}
			set {isFreeApp = value;}
		}

		/// <summary>
		/// Application Path for regkeys
		/// </summary>
		static public string KeyPath
		{
			get {return strKeyPath;}
			set {strKeyPath = value;}
		}

		/// <summary>
		/// BuildTime of the application (Obtained by reading the last write timestamp of the executable)
		/// </summary>
		static public string BuildDate
		{
			// The result is the executable's last write time, not a stamped build time, so copying
			// or touching the file changes it.
			get
			{
				string strTime = "";
				// Get the assembly info
				Assembly a = Assembly.GetExecutingAssembly();
        
				// Get the hosting dll/exe that the above assembly resides in
				// as a file path: the file:/// url converted, every escaped character decoded
				string strExeFileName = new Uri(a.EscapedCodeBase).LocalPath;

				// Get when the Host File was last "written to"
				if (File.Exists(strExeFileName))
				{
					DateTime dtUpdate = File.GetLastWriteTime(strExeFileName);
					strTime = string.Format("{0} {1}", dtUpdate.ToShortDateString() , dtUpdate.ToLongTimeString() );
				}
				// Returns an empty string when the file cannot be found.
				return strTime;
			}
		}
	
		/////////////////////
		// Constructor
		//
		public AppBase(string[] cmdLine):base()
		{
			mainFormManager = null;
			blGenerateCompressionLog = false;
		
			// The handlers are hooked in the constructor so they are in place before RunApp starts
			// the message loop.
			Application.ThreadException += new ThreadExceptionEventHandler(this.Application_ThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			Application.EnableVisualStyles();

			// process the all of the possible command line arguments
			if (cmdLine.Length > 0 && cmdLine[0].ToLower() == "/complog")
				blGenerateCompressionLog = true;
		}
	
		/// <summary>
		/// Starts the Application
		/// </summary>
		/// <param name="frmStartUpForm"></param>
		public void RunApp(Form frmStartUpForm)
		{
			// The mutex is held for the whole of RunApp, including while Application.Run blocks.
			Mutex myAppMutex = null;

			try
			{
				// The checks short-circuit in order, so the mutex is always created even when a
				// later check refuses to start.
				if ((AlreadyRunningCheck(ref myAppMutex) == false)	// no other instances of this app running
					&& (IsDotNetFrameworkServicePackInstalled() == true)
					&& (IsInstallAllowedOnPlatform() == true))
				{
					// Ensure the application handles drawing for visual styles, as required
					using(new EnableThemingInScope(true))
					{
						// start the form manager
						mainFormManager = new MainFormManager();

						// Instantiate the LimitationManager Object
						limManager = new LimitationManager(strKeyPath);

						// set the starting form
						mainFormManager.CurrentForm = frmStartUpForm;

						// set normal priority
						Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Normal;

						// run the application with the form manager to keep track of switching apps
						Application.Run(mainFormManager);
					}
				}
			}
			catch (Exception exp)
			{
				// DisplayException calls Application.Exit, so any startup failure ends the
				// application.
				DisplayException(exp);
			}

			// GC.KeepAlive keeps the mutex reachable until Application.Run has returned, so it is
			// not collected and released while the app is still running.
			if (myAppMutex != null)	
				GC.KeepAlive(myAppMutex);
		}

		/// <summary>
		/// Checks to see if an application is already running
		/// </summary>
		/// <returns>true meant there is an app already running</returns>
		private bool AlreadyRunningCheck(ref Mutex myAppMutex)
		{
			bool blResult = false;

			// see if this application is already open using a Mutex which is OS managed
			myAppMutex = new System.Threading.Mutex(true, enProductType.ToString() + "_Mutex", out blResult);

			// When createdNew is false, another process already created the mutex.
			if (blResult == false)
			{
				// Instance already running.  Switch focus to it
				IntPtr hWnd = CommonUtil.FindWindowFromCaption("WordPackIT - For Enterprise Word Compression");
				NativeWIN32.SetForegroundWindow(hWnd);

				return true;
			}

			return false;
		}
	
		/// <summary>
		/// Checks if the correct .Net Framework ServicePack is installed
		/// </summary>
		/// <returns>True meant the correct version of .NET is installed</returns>
		private bool IsDotNetFrameworkServicePackInstalled()
		{
			string strMessage = "";

			// Make sure that the .NET Framework is available on the users machine.
			if (Environment.Version.Build != 50727)
				strMessage = string.Format("{0} requires the .Net Framework 2.0 to be installed on your system.  Please use Windows Update to install it. The application will now close.", enProductType.ToString());

			if (strMessage != "")
			{
				MessageBox.Show(null, strMessage, enProductType.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Stop);				
				return false;
			}

			return true;
		}

		private bool IsInstallAllowedOnPlatform()
		{
			// Only Workstation licences are restricted; every other edition is allowed on any
			// operating system.
			if (AppProductVersionType == ProductVersionType.Workstation)
			{
				// Get the Server Product Type
				string strOSProdType = OSInfo.GetOSProductType();
				
				// Determine if a serverApp is being run on a WorkStation
				string strErroSev = "";
				// Any product type string not listed here counts as a workstation OS and is
				// allowed.
				switch (strOSProdType)
				{
					case "NT Server":
					case "2000 Server":	case "2000 Advanced Server":	case "2000 Datacenter Server":	
					case "2003 Server Datacenter Edition":	case "2003 Server Enterprise Edition":	case "2003 Server Web Edition": case "2003 Server":
						strErroSev = strOSProdType;
						break;
				}

				// display the message if detected
				if (strErroSev != "")
				{
					string strMessage = string.Format("{0} Workstation can only be run on Windows 98,ME,2000 or XP.  It is not compatible with the server based {1} operating system.  The application will now close.", enProductType.ToString(), strErroSev);
					MessageBox.Show(null, strMessage, enProductType.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Stop);				
					return false;
				}
			}
			return true;
		}

		private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			// display generic exception
			DisplayException(e.Exception);
		}

		/// <summary>
		/// This handler only logs. It runs for exceptions the message loop's ThreadException
		/// handler did not receive.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{            
			// catch all unhandled thread exceptions and just simply log the error
			// the msg loop will grab most of them but this one is the last priority
			try
			{
				// ExceptionObject need not be an Exception; a failed cast, or a failure while
				// logging, is swallowed so that this handler never throws.
				Exception exp = (Exception)e.ExceptionObject;
				CommonUtil.LogError(exp, "Unhandled Thread Exp");
			}
			catch 
			{}
		}
	
		/// <summary>
		/// Displays an Exception
		/// </summary>
		/// <param name="exp">The Exception object that was thrown</param>
		public static void DisplayException(Exception exp)
		{
			// log error to RegistrationData folder
			RegData pData = CommonUtil.GetRegistrationData();

			// Log path for this build
			string strLogPath = CommonUtil.GetApplicationPath() + @"Log\";
			string strLogException = "";

			// ImagePackIT writes to a log file name that does not follow the product-type pattern.
			if (enProductType != ProductType.ImagePackIT)
				strLogException = enProductType.ToString() + "_ErrorLog.txt";
			else
				strLogException = "EasyImageComp_ErrorLog.txt";

			// Log the error
			CommonUtil.LogError(exp, "", strLogPath, strLogException);
			// The dialog is modal, so the exit happens only after the user closes it.
			ErrorForm frmDlg = new ErrorForm (exp, pData);
			frmDlg.ShowDialog ();
			// Every displayed exception ends the application.
			Application.Exit();
		}
	}
}
