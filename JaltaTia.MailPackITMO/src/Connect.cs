using System;
using Microsoft.Win32;
using Extensibility;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

using Outlook = Microsoft.Office.Interop.Outlook;

using JaltaTia.CommonLibrary.GUI.Util;

namespace JaltaTia.MailPackITMO
{
	/// <summary>
	///   The object for implementing an Add-in.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("12345679-1D43-AABB-DDEE-98637784BA14"), ProgId("JaltaTia.MailPackITMO.Connect")]
	public partial class Connect : Extensibility.IDTExtensibility2
	{
		private object addInInstance;

		/*Outlook Application*/
		private Outlook.Application outlookApp;
		private App app;
		private GUI.OptionPage optionPage;
		
		//--------------------------------------
		private Outlook.ApplicationEvents_10_ItemSendEventHandler itemSendHandler;
		private Outlook.ApplicationEvents_10_OptionsPagesAddEventHandler optionsPageHandler;

		/// <summary />
		public Connect()
		{
			// Set in the constructor so the product type is known before any licensing code runs.
			AppBase.AppProductType = JaltaTia.CommonLibrary.GUI.Util.ProductType.MailPackIT_MO;
		}

		//The resource process registers as a partner on startup
		//after doing a mutex check and if nothing is there
		//starts this one up
		private Process myLicenseProcess = null;

		/// <summary>
		///		Implements the OnConnection method of the IDTExtensibility2 interface.
		///		Receives notification that the Add-in is being loaded.
		/// </summary>
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			try
			{
				// A wrong host is reported through HandleError instead of being thrown back to the
				// host.
				if (!(application is Outlook.Application))
					throw new Exception("This Addin if for Microsoft Outlook only");

				/*Save the outlook application object*/
				this.outlookApp = (Outlook.Application)application;
				this.addInInstance = addInInst;

				// Nothing is hooked up here. DoConnection runs later from the timer, once the
				// named mutex exists.
				StartLicensingProcessAndLookForMutex();
			}
			catch (Exception ex)
			{
				App.HandleError(ex, "Error initialising application");
			}
		}

		/// <summary />
		public void OnStartupComplete(ref System.Array custom)
		{
		}

		//-----------------------------------------------
		private void applicationObject_OptionsPagesAdd(Outlook.PropertyPages pages)
		{
			try
			{
				optionPage = new GUI.OptionPage();
				pages.Add(optionPage, JaltaTia.CommonLibrary.CommonUtil.GetApplicationName());
			}
			catch (Exception ex)
			{
				App.HandleError(ex, "Error attempting to add options page");
			}
		}

		//----------------------------------
		private void StartLicensingProcessAndLookForMutex()
		{
			string strcmdname = "MailPackIT_Resources.exe";
			ProcessStartInfo myPSI = new ProcessStartInfo();
			myPSI.FileName = JaltaTia.CommonLibrary.CommonUtil.GetApplicationPath() + strcmdname;
			myPSI.UseShellExecute = false;
			myPSI.WorkingDirectory = JaltaTia.CommonLibrary.CommonUtil.GetApplicationPath();
			myPSI.CreateNoWindow = true;
			myLicenseProcess = null;

			try
			{
				Process[] pName = Process.GetProcessesByName("MailPackIT_Resources");

				// Reuses a running instance instead of starting a second one.
				if (pName.Length == 0)
					myLicenseProcess = Process.Start(myPSI);
				else
					myLicenseProcess = pName[0];

				// Polls every 100 ms and keeps ticking until the mutex is found to exist.
				Timer myTimer = new Timer();
				myTimer.Interval = 100;
				myTimer.Tick += new EventHandler(myProcessRun_Tick);
				myTimer.Start();

				SetWindowToTopMost();
			}
			catch (Exception ex)
			{
				App.HandleError(ex, "Some application files are missing.  Please reinstall the application");
			}
		}

		//-------------------------------------------------
		private void SetWindowToTopMost()
		{
			if (myLicenseProcess != null)
			{
				// Brings the dialog, found by its dialog class and title, above other windows.
				IntPtr hwndWindow = JaltaTia.CommonLibrary.WinAPI.NativeWIN32.FindWindow("#32770", "MailPackIT");
				JaltaTia.CommonLibrary.WinAPI.NativeWIN32.SetWindowPos(hwndWindow, JaltaTia.CommonLibrary.WinAPI.NativeWIN32.HWND_TOPMOST, 0, 0, 0, 0, JaltaTia.CommonLibrary.WinAPI.NativeWIN32.SWP_NOMOVE |
					JaltaTia.CommonLibrary.WinAPI.NativeWIN32.SWP_NOSIZE | JaltaTia.CommonLibrary.WinAPI.NativeWIN32.SWP_SHOWWINDOW);
			}
		}

		//------------------------------------------------
		private void myProcessRun_Tick(object sender, EventArgs e)
		{
			bool createdNew = true;
			long unq = 7615193904623;
			string ourmutexname = unq.ToString();
			// createdNew is false when another process already holds this name.
			System.Threading.Mutex m = new System.Threading.Mutex(true, ourmutexname, out createdNew);
			// The handle is closed straight away because only the existence check matters.
			m.Close();

			GC.KeepAlive(m);

			// Named mutexes are not shared between processes on Mono, file locks are: the resource
			// process also locks a file of the mutex's name in the temp folder while it runs.
			if (createdNew)
				try { using (FileStream f = new FileStream(Path.Combine(Path.GetTempPath(), ourmutexname), FileMode.OpenOrCreate)) f.Lock(0, 1); }
				catch (IOException) { createdNew = false; }

			if (createdNew == false)
			{
				Timer myTimer = (Timer)sender;
				myTimer.Stop();
				DoConnection();

				// The resource process is stopped once the connection goes ahead.
				if(myLicenseProcess != null)
					myLicenseProcess.Kill();
			}
		}

		//-------------------------------------------------
		private void app_ItemSend(object item, ref bool cancel)
		{
			try
			{
				// Items that are not mail items are passed through untouched.
				if (app != null && item != null)
				{
					if (item is Outlook.MailItem)
						app.ItemSend((Outlook.MailItem)item, ref cancel);
				}
			}
			catch (Exception ex)
			{
				// Errors are only logged, not shown, so a failure here never blocks the send.
				JaltaTia.CommonLibrary.CommonUtil.LogError(ex, "Error attempting to compress email attachments");
			}
		}

		/// <summary>
		/// Implements the OnDisconnection method of the IDTExtensibility2 interface.
		/// Receives notification that the Add-in is being unloaded.
		/// </summary>
		/// <param name="custom">
		/// An array of provider-specific, custom data.
		/// </param>
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			Shutdown();
		}

		/// <summary />		
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary />		
		public void OnBeginShutdown(ref System.Array custom)
		{
			Shutdown();
		}

		/// <summary>
		/// Called from both OnBeginShutdown and OnDisconnection, so every step tolerates a second
		/// call on fields that are already cleared.
		/// </summary>
		private void Shutdown()
		{
			//The item was sent so close the temporary log file
			try { App.CloseCompLog(); }
			catch { }

			try
			{
				if (optionPage != null)
				{
					optionPage.Dispose();
					optionPage = null;
				}
			}
			catch { }

			try
			{
				// The handlers may still be null if the connection never completed.
				if (itemSendHandler != null)
					outlookApp.ItemSend -= itemSendHandler;

				if (optionsPageHandler != null)
					outlookApp.OptionsPagesAdd -= optionsPageHandler;
			}
			catch { }

			outlookApp = null;
			addInInstance = null;
			itemSendHandler = null;
			optionsPageHandler = null;

			try
			{
				if (app != null)
					app.Dispose();

				app = null;
			}
			catch { }
		}
	}
}
