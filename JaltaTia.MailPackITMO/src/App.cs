/*
 * Processes Outlook's send event for a mail item: if the item has attachments, it saves them to
 * disk through a Compression object, optimises them on a background STA thread, and then swaps the
 * originals for the results. Initialise must run first. It loads the XML config, creating the file
 * if it is missing, and runs the license and run-limit checks. Those checks set the static
 * AddinEnabled and AddinCompletelyDisabled flags, which ItemSend consults. The instance flag
 * running is set before the worker starts and cleared in the worker's finally block, and
 * CallDoEventsUntilNotRunning polls it. Dispose cancels and waits for the worker, stops it if
 * needed and deletes the temp folder.
 */
using System;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Win32;
using System.Reflection;
using System.Threading;
using System.Drawing;

using CommonUtil = JaltaTia.CommonLibrary.CommonUtil;
using NativeWin = JaltaTia.CommonLibrary.WinAPI.NativeWIN32;
using JaltaTia.CommonLibrary.GUI.Util;
using JaltaTia.CommonLibrary.GUI.Forms;
using JaltaTia.CommonLibrary;
using System.IO;
using Security = JaltaTia.CommonLibrary.Security;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace JaltaTia.MailPackITMO
{
	internal class App : IDisposable
	{
		#region Declarations
		public const string CompressFormZipTitle = "Adding Attachments To Zip...";
		public const string CompressFormOptimiseTitle = "Optimising Attachments";

		/// <summary>
		/// Holds the progress form only while ItemSend is compressing, and is null otherwise. The
		/// wait loop treats a null form the same as a cancel.
		/// </summary>
		volatile static public GUI.CompressForm CompressForm = null;
		public static string configFileLocation = "";
		public static string emailSubject = "";
		public static ConfigFile Config = new ConfigFile();
		private static StreamWriter compLogStream = null;
		public const string KeyPath = @"CLSID\{9F3B7A13-513E-410f-B8F3-6B3350894720}";
		public const string defaultTypesToCompress = @"jpg;ppt;doc;";
		public const string defaultTypesToNotCompress = @"gif;png;bmp;tif;";
		private string tempPath = string.Empty;
		private Compression compression = null;
		private Thread thread;
		/// <summary>
		/// Volatile so that the polling loop on the UI thread sees the worker thread clearing it.
		/// </summary>
		private volatile bool running;
		private static Security.LimitationManager limManager;

		public static bool AddinEnabled = true;
		/// <summary>
		/// Refilled on each send from the current Compression object.
		/// </summary>
		public static CommonLibrary.CompressionTypeEnum[] compressionTypes = null;
		/// <summary>
		/// Set together with AddinEnabled=false when the license check or the run checks fail in
		/// Initialise.
		/// </summary>
		public static bool AddinCompletelyDisabled = false;

		public static int NumberCompressedEmailsRemaining
		{
			get
			{
				long remaining = 0;

				if (limManager != null)
					remaining = limManager.CompressionsRemainingInt;

				// Allowed runs minus the manager's count, with the long truncated to int. For
				// example, 10 allowed with a count of 7 gives 3, and a count of 12 gives -2, which
				// is clamped to 0. With no manager the full allowance is returned.
				int number = JaltaTia.CommonLibrary.GUI.Util.AppBase.NumberOfRunsAllowed - (int) remaining;


				if (number < 0)
					return 0;
				else
					return number;

			}
		}

		//-----------------------------------------------
		static public CompressionMode CompressionMode
		{
			get
			{
				// Read from config on every access. A missing or non-numeric value falls back to
				// ZipOnly.
				return (CompressionMode)Config.GetElementInt("CompressionMode", (int)CompressionMode.ZipOnly);
			}
		}

		//-----------------------------------------------
		static public Security.LimitationManager LimitManager
		{
			get
			{
				return App.limManager;
			}
		}
		#endregion Static Properties

		#region Static Functions
		//--------------------------------------------------
		public static void HandleError(Exception ex, string details)
		{
			CommonUtil.LogError(ex, details);

			ErrorForm ef = new ErrorForm(ex, null);
			ef.ShowDialog();
		}

		//--------------------------------------------------
		public static Control FindEmailWindow(string emailSubject)
		{
			if(emailSubject == string.Empty || emailSubject == "")
				emailSubject = "Untitled";

			// Searches top-level windows (parent zero) in a fixed order: an HTML message title,
			// then a plain-text title, then the "OpusApp" class. The child-after argument is still
			// zero at each search that runs.
			string classNameStr = "rctrl_renwnd32";
			string windowTitleStr = emailSubject + " - Message (HTML) "; //Outlook seems to add a space to the title bar so not sure how to remove then compare
			IntPtr applicationHandle = IntPtr.Zero;
			IntPtr childHandle = IntPtr.Zero;

			//HTML Email
			childHandle = NativeWin.FindWindowEx(applicationHandle, childHandle, classNameStr, windowTitleStr);

			//Plain Text message
			if(childHandle.Equals(IntPtr.Zero))
				childHandle = NativeWin.FindWindowEx(applicationHandle, childHandle, classNameStr, emailSubject + " - Message (Plain Text) ");

			//If no window found then it is a rtf email which has a different class name to the above
			if(childHandle.Equals(IntPtr.Zero))
			{
				classNameStr = "OpusApp";
				childHandle = NativeWin.FindWindowEx(applicationHandle, childHandle, classNameStr, emailSubject + " - Message");
			}

			// Reads back up to 256 characters of the title and requires it to start with the
			// subject. Null is returned when no window matches or when no .NET Control wraps the
			// handle.
			if(!childHandle.Equals(IntPtr.Zero))
			{
				NativeWin.STRINGBUFFER buffer;
				NativeWin.GetWindowText(childHandle, out buffer, 256);
				string titlestr = buffer.szText;

				//If the sings are that this is the window we're after then get the .net control
				if(titlestr.StartsWith(emailSubject))
				{
					Control c = Control.FromHandle(childHandle);
					
					if(c == null)
						c = Control.FromChildHandle(childHandle);

					return c;
				}
			}

			return null;
		}
		#endregion Static Functions

		#region IDTCommandTarget Functions
		//--------------------------------------------------
		public void Initialise()
		{
			configFileLocation = CommonUtil.GetApplicationPath() + "mptconfig.xml";

			//Установка обработчика исключений
			System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

			AppBase.AppProductType = JaltaTia.CommonLibrary.GUI.Util.ProductType.MailPackIT_MO;
			AppBase.KeyPath = KeyPath;
			AppBase.IsFreeApp = false;

			//Load config file or create one if it does not exist
			if(!Config.Load(configFileLocation))
				Config.Save(configFileLocation);
			
			//Check that the addin is enabled or not
			AddinEnabled = (Config.GetElementInt("Enabled", 1) > 0);

			if(!Security.LicenseFile.DoLicenseFileCheck(Assembly.GetExecutingAssembly(),
				true, "MailPackIT_MO.chm", "/2_Licensing_&_Registration/Licensing.htm"))
			{
				AddinEnabled = false;
				AddinCompletelyDisabled = true; 
				return;
			}

			// Errors are ignored here. The compression log is written into this folder.
			try { System.IO.Directory.CreateDirectory(CommonUtil.GetApplicationPath() + "Log"); }catch{};
			
			RegForm form = null;

			try
			{
				form = new RegForm(CommonImage.LoadIconFromResource(Assembly.GetExecutingAssembly(), "JaltaTia.MailPackITMO.Resources.mailpackit.ico", 
					new Size(16,16)), Assembly.GetExecutingAssembly(), "JaltaTia.MailPackITMO.Res.MailPackIT-none.png", new Point(16,16), 
					"MailPackIT_MO.chm", "/2_Licensing_&_Registration/Product_Registration.htm");
				limManager = new Security.LimitationManager(App.KeyPath, false, false);

				// A false result disables the add-in for the session. The finally block disposes
				// the form whether this succeeds or throws.
				if(!limManager.InitialiseRunChecks(null, form, AppBase.NumberOfRunsAllowed))
				{
					AddinEnabled = false;
					AddinCompletelyDisabled = true;
				}
			}
			finally
			{
				if(form != null)
					form.Dispose();

				form = null;
			}
		}

		//----------------------------------------------
		private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			HandleError(e.Exception, "Unhandled exception caught");
		}

		//-----------------------------------------------
		private bool DoTrialCheck(Control window)
		{		
			// Returns true only for a trial version whose run checks fail; full versions always
			// get false. When the checks pass and exactly one compressed email remains (for
			// example 10 allowed and a count of 9), the user is warned before this last send.
			if(AppBase.IsTrialVersion)
			{   
				if (limManager.InitialiseRunChecks(null, null, AppBase.NumberOfRunsAllowed))
				{
					if(NumberCompressedEmailsRemaining == 1)
					{
						string webString = "http://www.vendor.example";

						if(AppBase.LicenseFile != null)
						{
							if(AppBase.LicenseFile.ResellerWebsite != string.Empty)
								webString = AppBase.LicenseFile.ResellerWebsite;
						}

						MessageBox.Show(window, "This is a trial version of MailPackIT MO, this is the last email you will be able to send with compressed attachments." +
							"To purchase the full version of the software, visit " + webString, "MailPackIT MO");
					}
				}
				else
					return true;
			}

			return false;
		}

		//-------------------------------------------------
		public void ItemSend(Outlook.MailItem mailItem, ref bool cancel)
		{
			try
			{
				if(!AddinEnabled)
					return;

				ApartmentState apState = Thread.CurrentThread.GetApartmentState();

				//Must be STA
				if (apState == ApartmentState.MTA)
					Thread.CurrentThread.SetApartmentState(ApartmentState.STA);

				// The send itself always proceeds; compression only changes the attachments. Every
				// early return below still reaches the finally block.
				cancel = false;
				emailSubject = mailItem.Subject;
				if (mailItem.Attachments.Count > 0)
				{
					App.WriteCompLog("Started processing email: " + emailSubject + " Attachment count: " + mailItem.Attachments.Count + " Mode: " + CompressionMode.ToString());				
					// A failed trial check also switches the add-in off for the rest of the
					// session.
					if (DoTrialCheck(App.FindEmailWindow(mailItem.Subject)))
					{
						App.WriteCompLog("Trial check failed, disabling addin");
						AddinEnabled = false;
						return;
					}

					//Create a new instance of the compression class and set the temporary folder path
					this.tempPath = CommonUtil.GetApplicationPath() + "Temp";
					compression = new Compression(tempPath);

					//If already compressed then exit
					if (compression.IsAlreadyCompressed(mailItem))
					{
						App.WriteCompLog("Email already compressed");
						return;
					}

					//Save the attachments to disk
					if (!compression.SaveAttachmentsToDisk(mailItem))
					{
						App.WriteCompLog("No compressible attachments found");
						return;
					}

					if (compression.Cancelled)
						return;

					compressionTypes = compression.GetCMLCompressionTypes();

					//Prompt the user if files are compressible but not enabled for compression
					if (CompressionMode == CompressionMode.ZipOnly || CompressionMode == CompressionMode.OptimiseOnly)
					{
						if (!compression.PromptUserIfFilesAreCompressibleButNotEnabled())
						{
							if (CompressionMode == CompressionMode.OptimiseOnly)
							{
								App.WriteCompLog("Optimise only mode: No attachments to compress");
								return;
							}
						}
					}

					Control owner = App.FindEmailWindow(mailItem.Subject);

					CompressForm = new GUI.CompressForm();
					// Allows 100 progress steps per attachment, so 3 attachments give a maximum of
					// 300.
					CompressForm.SetProgressBarMaximum(mailItem.Attachments.Count * 100);
					CompressForm.Cancel += new EventHandler(cform_Cancel);

					if (CompressionMode == CompressionMode.ZipOnly)
						CompressForm.GroupString = App.CompressFormZipTitle;
					else
						CompressForm.GroupString = "Optimising Attachments: " + 1 + " of " + (mailItem.Attachments.Count);

					// With no owning message window found, the form appears in the taskbar so the
					// user can still reach it.
					if(owner == null)
						CompressForm.ShowInTaskbar = true;

					if (compression.Cancelled)
						return;

					// The form is shown non-modally and the worker is started afterwards. The
					// worker is a background thread, so it does not keep the process alive.
					CompressForm.Show(owner);
					running = true;
					thread = new Thread(new ThreadStart(this.StartCompression));
					thread.IsBackground = true;
					thread.Priority = ThreadPriority.BelowNormal;
					thread.SetApartmentState(ApartmentState.STA);
					thread.Start();

					//Start compression and wait for it to finish
					CallDoEventsUntilNotRunning();

					if (thread != null && thread.IsAlive)
						thread.Join(30000);

					thread = null;

					// A cancel during optimisation leaves the original attachments untouched.
					if (compression.Cancelled)
						return;

					//Replace the original attachments with compressed ones
					compression.DeleteMarkedAttachments(mailItem);

					//Upload the compressed attachments
					compression.UploadAttachments(mailItem);

					//Mark the item as compressed
					compression.MarkAsCompressed(mailItem);

					// The trial usage record is updated only after the attachments have actually
					// been replaced.
					if (AppBase.IsTrialVersion)
						LimitManager.UpdateRegistry();
				}
			}
			finally
			{
				// Runs on every path, including early returns and exceptions, and resets per-send
				// state so the next send starts fresh.
				if (compression != null)
				{
					compression.Dispose();
					compression = null;
				}

				emailSubject = string.Empty;

				if (CompressForm != null)
				{
					CompressForm.Close();
					CompressForm.Dispose();
					CompressForm = null;
				}

				running = false;

				GC.Collect();
			}
		}

		//-------------------------------------------------
		private void StartCompression()
		{
			try
			{
				try
				{
					// Exceptions are logged, not rethrown. The abort raised by Dispose is
					// swallowed, and the finally block clears running so the wait loop always
					// ends.
					compression.OptimiseFiles();
				}
				catch (ThreadAbortException) { /*DO NOTHING*/ }
				catch (Exception ex)
				{
					CommonUtil.LogError(ex, "Exception caught during compression process");
				}
			}
			finally
			{
				running = false;
			}
		}
		#endregion IDTCommandTarget Functions

		#region Event Handlers
		//--------------------------------------------------
		private void cform_Cancel(object sender, System.EventArgs e)
		{
			// Triggered by the progress form's cancel; it forwards to the active compression, if
			// any.
			if (compression != null)
				compression.Cancel();
		}

		#endregion Event Handlers

		#region Logging
		//-------------------------------------------------
		public static void OpenCompLog()
		{
			if (JaltaTia.CommonLibrary.GUI.Util.AppBase.GenerateCompressionLog)
			{
				// Opening by path replaces any existing log file rather than appending to it.
				compLogStream = new StreamWriter(CommonUtil.GetApplicationPath() + @"Log\mailpackit_mo_complog.txt");
			}
		}
		//-------------------------------------------------
		public static void WriteCompLog(string message)
		{
			// Opens the log lazily on first use. Each line is timestamped and flushed immediately
			// so that it is written even if the process ends abruptly.
			if (compLogStream == null && JaltaTia.CommonLibrary.GUI.Util.AppBase.GenerateCompressionLog)
				OpenCompLog();

			if (compLogStream != null && JaltaTia.CommonLibrary.GUI.Util.AppBase.GenerateCompressionLog)
			{
				compLogStream.WriteLine(DateTime.Now.ToString() + " : " + message);
				compLogStream.Flush();
			}
		}

		//-------------------------------------------------
		public static void CloseCompLog()
		{
			if (compLogStream != null)
				compLogStream.Close();

			// Clearing the field lets the next WriteCompLog reopen the file.
			compLogStream = null;
		}
		#endregion Logging

		//--------------------------------------------------
		public static bool IsZipFormat(string extension)
		{
			// Exact, case-sensitive match without a dot: "zip" is true, but "ZIP" and ".zip" are
			// false.
			return (extension == "zip" || extension == "rar" || extension == "gz" || extension == "bz2" ||
				extension == "7z" || extension == "tar" || extension == "ace");
		}

		//--------------------------------------------------
		private void CallDoEventsUntilNotRunning()
		{
			// Polls every 200 ms, processing UI messages in between. While the form is gone or
			// reports Cancelled, it repeats Cancel on every pass until the worker finishes.
			while (running)
			{
				Thread.Sleep(200);
				Application.DoEvents();

				if (CompressForm == null || CompressForm.Cancelled)
				{
					compression.Cancel();
				}
			}
		}

		//--------------------------------------------------
		public void Dispose()
		{
			try{ Application.ThreadException -= new ThreadExceptionEventHandler(Application_ThreadException); }catch{}
			try
			{
				if (compression != null)
					compression.Cancel();

				// Asks any running compression to stop and waits for the worker to clear running.
				CallDoEventsUntilNotRunning();
			}
			catch { }

			running = false;

			try
			{
				if (thread != null && thread.IsAlive)
				{
					// Gives the worker one second of grace before aborting it.
					Thread.Sleep(1000);

					if (thread.IsAlive)
						thread.Abort();

					thread = null;
				}
			}
			catch { }

			//Delete the temporary directory where the files were unzipped
			try
			{
				// Recursively removes the temp folder used for saved attachments, ignoring any
				// error.
				System.IO.Directory.Delete(tempPath, true);
			}
			catch { }

			GC.Collect();
		}
	}
}
