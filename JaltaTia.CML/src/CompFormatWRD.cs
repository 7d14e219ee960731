/*
 * Wraps the Word compression library so .doc and .docx files can be handled through the
 * ICompFormat contract. OneTimeInit checks that Word is registered, builds the library
 * configuration from the chosen quality, and creates the manager whose progress events are
 * re-raised as section events. Process compresses one document synchronously while a background
 * watchdog polls a shared completion flag. If two hours pass first, the watchdog closes Word and
 * flags the run as abandoned, and Process reports that as canceled. OneTimeInit must precede
 * Process, StopCompression and IsActive, which all use the manager it creates.
 */
using System;
using System.Threading;

using JaltaTia.CommonLibrary;
using JaltaTia.WRDCompLibrary;


namespace JaltaTia.CML
{
	internal class CompFormatWRD : ICompFormat
	{
		string							  strTempDirectory;
		CompConfig						  myCompConfig;
		bool							  blGenerateCompLog;
		WRDCompManager      wrdCompMan;
		CompressionQuality enCompQuality;

		/// <summary>
		/// Time of day when the watchdog started, with no date part, hence the midnight correction
		/// below.
		/// </summary>
		TimeSpan						tsStarted;
		/// <summary>
		/// Written only by the watchdog on timeout and read by Process once compression returns. It
		/// is cleared at the start of each Process call.
		/// </summary>
		bool							blAbandonedCompression;
		// Bool is true when the compression request has returned.
		bool							blCompressionComplete;

		internal override event myIntDel OnSectionCounted;
		internal override event myIntDel OnSectionCompressed;

		internal override CompressionTypeEnum CompressionType
		{
			get{return CompressionTypeEnum.Word;}
		}

		internal override string[] Extensions
		{
			// Builds a fresh array on every read.
			get{return (new string[]{"doc", "docx"});}
		}

		internal override string GetCompLevel()
		{
			return (enCompQuality.ToString());
		}

		internal override string	LibraryVersion
		{
			get	{return(WRDCompManager.LibraryVersion);}
		}

		internal override bool StopCompression
		{
			set{wrdCompMan.StopCompression = value;}
			get{return (wrdCompMan.StopCompression);}
		}

		internal override bool IsActive
		{
			get{return (wrdCompMan.IsActive);}
		}

		internal CompFormatWRD()
		{
			blAbandonedCompression = false;
			blCompressionComplete  = false;
		}

		/// <summary>
		/// Call once before Process. It throws if Word's ProgID is not registered, and every later
		/// call reuses the manager created here.
		/// </summary>
		internal override void OneTimeInit(object objCompQuality, bool blWriteCompressionLogs, string strTempDirectory,bool blAllowKillOfOfficeApp)
		{
			enCompQuality = (CompressionQuality) objCompQuality;

			// Make sure WORD is installed
			if (CommonUtil.GetTypeFromProgID("Word.Application") == null)
			{
				throw new Exception("The JaltaTia CML requires Microsoft Word XP(2002) or later to be installed on your system.  It could not be found.");
			}

			myCompConfig = new CompConfig();
			// Quality is passed both as a number and as a CompLevel. For example, High gives 85
			// and C_Optimum.
			myCompConfig.CompressionQuality = GetCompQuality(enCompQuality);
			myCompConfig.CompressionLevel   = MapToWRDLibraryCompEnum(enCompQuality);
			myCompConfig.IsTrialVersion		= false;

			blGenerateCompLog				= blWriteCompressionLogs;
			// The library works in its own subfolder, so "C:\Temp" becomes "C:\Temp\WRDCompLib".
			this.strTempDirectory			= strTempDirectory + "\\WRDCompLib";

			wrdCompMan = new WRDCompManager (myCompConfig, blGenerateCompLog, this.strTempDirectory,blAllowKillOfOfficeApp);
			// These handlers are the only path by which library progress reaches OnSectionCounted
			// and OnSectionCompressed subscribers.
			wrdCompMan.OnDivisionCounted    += new myIntDel(wrdCompMan_OnDivisionCounted);
			wrdCompMan.OnDivisionCompressed += new myIntDel(wrdCompMan_OnDivisionCompressed);
		}

		internal override void OneTimeDispose()
		{

		}

		internal override CMLResultArgs Process(string strInputDocument, string strOutputDocument)
		{
			// Cleared on each call so that state left by an earlier run does not affect this one.
			blAbandonedCompression = false;
			blCompressionComplete  = false;

			Thread myThread = new Thread(new ThreadStart(CheckProcessTimeThread));
			myThread.Name = "WRD Abort Thread";
			myThread.IsBackground = true;

			myThread.Start();

			WRDCompLibraryResultArgs objResult;

			objResult = wrdCompMan.CompressDocument(strInputDocument, strOutputDocument);
			
			// Must be set before the Join below, because the watchdog exits only on this flag or
			// after the two-hour timeout.
			blCompressionComplete = true;

			CMLResultArgs objCMLResult = new CMLResultArgs();

			objCMLResult.FatalException  = objResult.FatalException;
			objCMLResult.IsOriginal      = objResult.IsOriginal;
			objCMLResult.NewFileLength   = objResult.NewFileLength;
			objCMLResult.OldFileLength   = objResult.OldFileLength;
			objCMLResult.OutputFileName  = objResult.OutputFileName;
			objCMLResult.Reduction       = objResult.Reduction;
			objCMLResult.IsCanceled      = objResult.IsCanceled;
			
			// On timeout, the manager's abandoned exception and a canceled state replace what the
			// library returned.
			if (blAbandonedCompression == true)
			{
				objCMLResult.FatalException = wrdCompMan.GetAbandonedException();
				objCMLResult.IsCanceled     = true;
			}

			CommonUtil.WriteCompressionMsg("\r\n\r\nKilling Abort Thread");
			// Because the watchdog sleeps in one-second slices, this can wait up to about a second
			// after the completion flag is set.
			myThread.Join();
			CommonUtil.WriteCompressionMsg("\tKilled");

			return(objCMLResult);
		}

		/// <summary>
		/// Checks the completion flag every 1000 ms (100000/100). After each 100 checks, about
		/// every 100 seconds, it tests elapsed time against two hours.
		/// </summary>
		void	CheckProcessTimeThread()
		{
			tsStarted = DateTime.Now.TimeOfDay;

			bool blExit = false;

			// Wait 2 hours; kill WRD if the compression timed out (COM Task Manager may be causing a problem)
			// Tries to get out of the sleep loop every second in case the compression returns - prevents delay in disposing of the Abort Thread
			float intSleepTime = 100000;  // Milliseconds - 1/1000 of a second

			while (blExit == false)
			{
				for(int time=0; time<100; time++) // 100 loops
				{
					if (blCompressionComplete == true)
					{
						return;
					}
					int intFractionOfSleepTime = (int)(intSleepTime/100);
					Thread.Sleep(intFractionOfSleepTime);
				}

				TimeSpan tsCurrent = DateTime.Now.TimeOfDay;
				TimeSpan tsElapsed = tsCurrent.Subtract(tsStarted);
				// Corrects for midnight. For example, a start at 22:50 and a check at 00:50 give
				// -22:00, and adding a day gives exactly 2:00, which triggers the timeout.
				if (tsElapsed < TimeSpan.Zero)
				{
					tsElapsed = tsElapsed.Add(TimeSpan.FromDays(1));
				}

				if (tsElapsed.Hours >= 2)
				{
				    CommonUtil.WriteCompressionMsg("\r\n\r\nABANDONING COMPRESSION - Killing WRD");

					// Set before Word is closed so that the flag is already visible when the
					// interrupted CompressDocument call returns.
					blAbandonedCompression = true;

                    WRDCompManager.CloseWordIfOpen(true);
 					
					blExit = true;
				}
			}
		}

		/// <summary>
		/// Maps Low, Medium and High to C_Normal, C_Medium and C_Optimum. Unlisted values get
		/// C_Normal.
		/// </summary>
		private CompLevel MapToWRDLibraryCompEnum(CompressionQuality enCompQuality)
		{
			switch (enCompQuality)
			{
				case CompressionQuality.Low:
				{
					return (CompLevel.C_Normal);
				}
				case CompressionQuality.Medium:
				{
					return (CompLevel.C_Medium);
				}
				case CompressionQuality.High:
				{
					return (CompLevel.C_Optimum);
				}
			}

			// Should never get here
			return (CompLevel.C_Normal);
		}

		/// <summary>
		/// Passes the manager's total count on to OnSectionCounted when it has subscribers.
		/// </summary>
		private void wrdCompMan_OnDivisionCounted(int objTotalNumber)
		{
			if (OnSectionCounted != null)
			{
				OnSectionCounted(objTotalNumber);
			}
		}

		/// <summary>
		/// Passes each compressed-count update on to OnSectionCompressed when it has subscribers.
		/// </summary>
		private void wrdCompMan_OnDivisionCompressed(int intObjCount)
		{
			if (OnSectionCompressed != null)
			{
				OnSectionCompressed(intObjCount);
			}
		}

	}
}
