#region Using Directives

using System;

using System.Drawing;
using System.Runtime.InteropServices;

using System.IO;

using System.Reflection;
using System.Diagnostics;
using JaltaTia.CommonLibrary;
using JaltaTia.PPTCompLibrary.Globals;
using JaltaTia.PPTCompLibrary.Compression;
using JaltaTia.CommonLibrary.Compression;

using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using CompEngineUtil = JaltaTia.CommonLibrary.CompEngineUtil;

using JaltaTia.ICL; 

#endregion Using Directives

namespace JaltaTia.PPTCompLibrary
{
	#region PPTCompInterface class
	
	/// <summary>
	/// Interface class for accessing the library
	/// </summary>
	internal class PPTCompInterface
	{

		#region Declarations
		
		/// <summary>
		/// Application object
		/// </summary>
		private PowerPoint.Application pptApp;

		/// <summary>
		/// Current Presentation
		/// </summary>
		private PowerPoint.Presentation pptCurrentPres;

		/// <summary>
		/// Input File Name
		/// </summary>
		private string strInputFileName;

		/// <summary>
		/// Output file Name
		/// </summary>
		private string strOutputFileName;

		/// <summary>
		/// Slide Count
		/// </summary>
		private int intSlideCount;

		/// <summary>
		/// Initial Size of Input Presentation
		/// </summary>
		private long lInitialSize;

		/// <summary>
		/// Stop Execution flag set by external classes
		/// </summary>
		private static bool stopExecution;

		/// <summary>
		/// Checksing if input == output
		/// </summary>
		private bool inputEqualsOutput;

		/// <summary>
		/// Hidden slides collection
		/// </summary>
		private MsoTriState[] blHiddenSlides;
		
		private string strPresName;
		private string strAppDir;
		private bool blUsingNewTempDir;

		/// <summary>
		/// This flag is static, so it applies to every instance.
		/// </summary>
		internal static bool blAllowKillOfPPT;

		#endregion Declarations
		
		#region Constructors
		
		/// <summary>
		/// Constructor that inits the application, open presentation etc.
		/// </summary>
		/// <param name="pptApplication"></param>
		/// <param name="myConfig"></param>
		/// <param name="strTempDir"></param>
		internal PPTCompInterface(PowerPoint.Application pptApplication, CompConfig myConfig, string strTempDir)
		{
			try
			{				
				// The stop flag is static and shared by all instances. It is reset here so a stop
				// request from an earlier run does not end this one.
				stopExecution = false;
				
				//Assign values
				pptApp = pptApplication;
				
				//Turn off the PPT User interface
				pptApp.DisplayAlerts = PowerPoint.PpAlertLevel.ppAlertsNone;
				pptApp.FeatureInstall = MsoFeatureInstall.msoFeatureInstallNone;
				
				//Assign input and output file names
				strInputFileName = myConfig.InputFolderPath;
				strOutputFileName = myConfig.OutputFolderPath;

				blUsingNewTempDir = false;

				//Assigning CompressionConfig
				CompressionConfig.TempFolder = strTempDir;
				CompressionConfig.InputPresentation = strInputFileName;
				CompressionConfig.OutputPresentation = strOutputFileName;
				CompressionConfig.OutputImageDPI = 72;
				CompressionConfig.strErrorLogDir = CommonUtil.GetApplicationPath() + "Log\\";
				CompressionConfig.strKnownErrorLogPath = "PPTCompLib_KnownErrorLog.txt";
				CompressionConfig.strUnknownErrorLogPath = "PPTCompLib_ErrorLog.txt";
				CompressionConfig.fltPPTVersionNumber = float.Parse(pptApp.Version, System.Globalization.CultureInfo.InvariantCulture);
				
				
				#region Create Temp Folder

				try
				{
					CommonUtil.WriteCompressionMsg("\r\n\r\nRefreshing Temp Directory");
					CommonUtil.CreateTempDir(CompressionConfig.TempFolder);
				}
				catch (Exception exCreateTemp)
				{
					//Failed to delete and create temp folder

					CommonUtil.WriteCompressionMsg("\tFailed");
					
					PPTException refreshTempException = new PPTException(CompEngineUtil.CEngineFatalExpType.FailedToCreateTempDir,
						exCreateTemp, CompressionConfig.TempFolder);
					// If this does not throw, the code retries with "_" appended to the folder
					// name. Success is recorded in blUsingNewTempDir.
					refreshTempException.ThrowAndLogIfRequired();

					//Create a subfolder
					string strTemp = CompressionConfig.TempFolder + "_";

					CompressionConfig.TempFolder = strTemp;

					//Temp directory cannot be created so appending _ to name and 
					//attempting to refresh
					
					try
					{
						CommonUtil.WriteCompressionMsg("\tAppending '_' and Recreating");

						CommonUtil.CreateTempDir(CompressionConfig.TempFolder);
						// CompressPresentation reports this folder in the result so the caller
						// knows about it.
						blUsingNewTempDir = true;
					}
					catch (Exception exCreateTemp1)
					{
						throw new PPTException(CompEngineUtil.CEngineFatalExpType.FailedToCreateTempDir,
							exCreateTemp1, CompressionConfig.TempFolder);
					}
				}

				#endregion Create Temp Folder
				
				// This is compared before the open call below rewrites strInputFileName.
				inputEqualsOutput = strInputFileName.Equals(strOutputFileName);

                CommonUtil.WriteCompressionMsg("\r\n\r\nCopy and Open");
				// The file name is passed by ref and replaced with the path of the opened copy.
				// From here on, the file size, the reopen and ResetInput all use that path.
				pptCurrentPres = PPTUtilFunctions.CopyLocalAndOpenPresentation(pptApp, ref strInputFileName);

				
				#region Setting CompClassVariables
				//Assign the values of setttings that would be used for compression i.e. CL, FT etc.
				SetCompConfig(myConfig);
				//Assign Presentation related members variables
				lInitialSize = CommonUtil.GetFileSizeBytes(strInputFileName);
				intSlideCount = pptCurrentPres.Slides.Count;
				strPresName = pptCurrentPres.Name;

				//Set the application directory
				strAppDir = CommonUtil.GetApplicationPath();

				#endregion Setting CompressionClassVariables

				KillIfRequired();
			}
				// for any known Exception it is rethrown so that it can be caught
			catch (PPTException exPPT)
			{
                // ClosePresentation does nothing when the deck was never opened.
                ClosePresentation();
				throw exPPT;				
			}
				// for any Unknown exception containing the powerpnt exceptions
			catch (Exception ex)
			{
                ClosePresentation();
				throw new PPTException(CompEngineUtil.CEngineFatalExpType.Unknown, ex);
			}			
		}
		#endregion Constructors

		#region Overloaded operators
		#endregion Overloaded operators

		#region Public Methods
		#endregion Public Methods

		#region Protected Methods
		#endregion Protected Methods

		#region Private Methods
		
		/// <summary>
		/// Handle the compression of a Presentation
		/// </summary>
		/// <returns></returns>
		internal PPTCompLibraryResultArgs CompressPresentation()
		{
			// Lowering PowerPoint's priority is tied to the same switch that allows the process to
			// be killed.
			if (AllowKillOFPPT)
			{
				CommonUtil.SetProcessPriorityLevel("powerpnt", ProcessPriorityClass.Idle);
			}

			//Variable to return
			PPTCompLibraryResultArgs resArgs = new PPTCompLibraryResultArgs();
			// Zero marks that nothing has been saved yet. The catch block uses it to decide
			// whether the output must be restored from the input.
			resArgs.NewFileLength = 0; 

			if (blUsingNewTempDir)
			{
				resArgs.IsNewTempFolder = true;
				resArgs.NewTempFolderLocation = CompressionConfig.TempFolder;
			}

			try
			{
				#region Save as HTML and Handle Slides

				SlideCounted(pptCurrentPres.Slides.Count);

                CommonUtil.WriteCompressionMsg("\r\nChecking Compression History");
				if(ContinueCompression(pptCurrentPres, CompressionConfig.CompressionQuality, LibraryVersion)) // checks the compression level if greater than the function backs off 
				{
					//Getting Hidden Slide Information
					try
					{
						PPTUtilFunctions.GetHiddenSlides(pptCurrentPres.Slides, ref blHiddenSlides);
						// This first read only confirms the slides can be read before anything is
						// changed. Its result is dropped, and the hidden-slide state is read again
						// after the deck is reopened.
						blHiddenSlides = null; //GC
					}
					catch (Exception ex)
					{
						throw new PPTException(PPTFatalExpType.PresentationCantBeModified, ex);
					}

					//Save as HTML
					//Get the path of the HTML file i.e. index.html
					string strIndexHTMLPath = "";

                    CommonUtil.WriteCompressionMsg("\r\nAdding Object ID's");
					PPTUtilFunctions.AddObjectIDsForHTML(pptCurrentPres);

					strIndexHTMLPath = CompressionConfig.TempFolder + @"\" + "MainPres.html";
					
					
					CompressionConfig.OutputHTMLFolder = GetTempHTMLFolder(strIndexHTMLPath);

                    CommonUtil.WriteCompressionMsg("\r\n\r\nSaving HTML");

					// The killer runs for the length of the HTML save, with a 5000 value. It is
					// aborted in the finally block even when the save fails.
					MsgBoxKiller killer = new MsgBoxKiller(5000);
					MsgBoxDetails aMsgBox = new MsgBoxDetails(MsgBoxType.Native);
					
					killer.AddMsgBox(aMsgBox);
					killer.Start();
					try
					{
						try
						{
							pptCurrentPres.SaveAs(
								strIndexHTMLPath, PowerPoint.PpSaveAsFileType.ppSaveAsHTML, MsoTriState.msoFalse);
							
							HTMLSaveComplete();
						}
						catch(Exception exForSavingHTML)
						{
							throw new PPTException(
								CompEngineUtil.CEngineFatalExpType.FailedToSaveHTML , exForSavingHTML, strIndexHTMLPath);
						}
					}
					finally
					{
						if (killer != null)
						{
							killer.Abort();
							killer = null;

							System.GC.Collect();
							System.GC.WaitForPendingFinalizers();
						}
					}


					KillIfRequired();

                    CommonUtil.WriteCompressionMsg("\r\nClosing and Reopening");
					
					//Close Presentation
					ClosePresentation();

					// Collecting here lets released COM references be finalized before the deck is
					// reopened.
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();

					//Reopen it
					pptCurrentPres = PPTUtilFunctions.OpenPresentation(pptApp, strInputFileName);
					// The deck is saved right after reopening, before any slide is changed.
					pptCurrentPres.Save();

					//Getting Hidden Slide Information
					CommonUtil.WriteCompressionMsg("\r\nGetting Hidden Slides History");
					try
					{
						PPTUtilFunctions.GetHiddenSlides(pptCurrentPres.Slides, ref blHiddenSlides);
					}
					catch (Exception ex)
					{
						throw new PPTException(PPTFatalExpType.PresentationCantBeModified, ex);
					}
                
					#region Start Compressing Pres with Handles
					
					object idx=1;
					PowerPoint.Slide currentSlideHandle = pptCurrentPres.Slides.Item(idx);
					PowerPoint.Shape titleShape = null;
					// A first slide without shapes has no shape 1; that is no reason to stop.
					try
					{
						titleShape = currentSlideHandle.Shapes.Item(idx);
					}
					catch{}

                    CommonUtil.WriteCompressionMsg("\r\n\r\nCompressing Pres : " + strPresName);

					HandleSlides(strIndexHTMLPath);

					#endregion Start Compressing Pres with Handles
				

					HandleMasters();

                    CommonUtil.WriteCompressionMsg("\r\n\r\n\r\nCompression Complete");

					//Getting Teh hidden slide information and restoring it for the final presentation
					PPTUtilFunctions.SetHiddenSlides(pptCurrentPres.Slides, blHiddenSlides);

					SetCompLevel(pptCurrentPres, CompressionConfig.CompressionQuality, LibraryVersion);
				}
				else
				{
					// no need to recompress the file since it has already be done at the level
					// that has been requested
					resArgs.IsAlreadyCompressed = true;
					// A slide number of -1 tells listeners that compression was skipped because
					// the deck was already compressed.
					SlideCompressed(-1);
				}
				#endregion Save as HTML and Handle Slides
				

				#region Set Date and Time
				
				//Set Compression Date [As last task before saving]

                CommonUtil.WriteCompressionMsg("\r\nSetting Date Time");
				// This must be the last change before saving. ContinueCompression compares this
				// tag with the file's last write time, so a later edit would make the next run see
				// the file as modified.
				SetCompDateTime(pptCurrentPres); // this has to be last over method item the specific key being as it is re-written every time compression is done
				
				#endregion Set Date and Time

				
				#region Save and Complete

				//SAVE IT
                CommonUtil.WriteCompressionMsg("\r\nSaving to : " + strOutputFileName);
				SavePresentation(ref resArgs);
				
                CommonUtil.WriteCompressionMsg("\r\n\r\nCompressed by " + resArgs.Reduction + "%");

				//Close Presentation
				ClosePresentation();

				#endregion Save and Complete
				
			}
			catch (Exception ex)
			{
				//Try to close the presentation
				try
				{
					ClosePresentation();

					//Check to see if we have altered the input
					if(resArgs.NewFileLength != 0)
					{
						//Input has been altered, so make it like the previous output
						ResetInput(ref resArgs);
					}
				}
					//In case we are unable to close the presentation
				catch (Exception exForSav)
				{
					PPTException exPPTInputRestore = new PPTException (CompEngineUtil.CEngineFatalExpType.FailedToResetInput,
						exForSav);
                    exPPTInputRestore.ThrowAndLogIfRequired();
                }
                
                // Any exception that is not already a PPTException is wrapped as UnknownError. The
                // exception is returned in the result rather than thrown.
                if (!(ex is PPTException))
				{
                    ex = new PPTException(CompEngineUtil.CEngineFatalExpType.Unknown, ex);
				}
				
				//Setting the Exception that was thrown
				resArgs.FatalException = ex;
			}
			
			return resArgs;
		}
		
		/// <summary>
		/// Close the presentation
		/// </summary>
		/// <returns></returns>
		private void ClosePresentation()
		{
			//Close the presentation if it is not null
			if(pptCurrentPres != null)
			{
				try
				{
					// A COM error while closing is ignored. The reference is still released and
					// cleared below.
					pptCurrentPres.Close();
				}
				catch( System.Runtime.InteropServices.COMException ex) 
				{
					//To Keep this from getting shown on top of the PowerPoint popups
				}
				if (Marshal.IsComObject(pptCurrentPres)) Marshal.ReleaseComObject(pptCurrentPres);
				pptCurrentPres = null;
			}
		}

		private void ResetInput (ref PPTCompLibraryResultArgs resArgs)
		{
			try
			{
				if (File.Exists(strOutputFileName))
				{
					// The output is replaced by the input file, which is moved, not copied. After
					// this, the input no longer exists at its old path.
					File.Delete(strOutputFileName);
				}
				File.Move(strInputFileName, strOutputFileName);
				resArgs.IsOriginal = true;
				resArgs.NewFileLength = resArgs.OldFileLength;
				resArgs.Reduction = 0;
				resArgs.OutputFileName = CompressionConfig.InputPresentation;
			}
			catch (Exception ex)
			{
				throw new PPTException (CompEngineUtil.CEngineFatalExpType.FailedToResetInput, ex);
			}
			return;
		}
		
		/// <summary>
		/// Handle the slides
		/// </summary>
		private void HandleSlides(string strIndexHTMLPath)
		{
			// A deck with more than one slide is walked through the outline page's "id=PPTP"
			// links. A single slide is found from the index page instead.
			if(pptCurrentPres.Slides.Count != 1)
			{
				//Number of slides in the presentations

				int intNumberOfSlides = pptCurrentPres.Slides.Count;
				string strHTMLIndicatorPath = CompressionConfig.OutputHTMLFolder + "Outline";
				strHTMLIndicatorPath += ".htm";
				// The ".htm" name is tried first. The extra "l" turns it into ".html", and if
				// neither file exists the method throws.
				if(!File.Exists(strHTMLIndicatorPath))
				{
					//Try .html because certain machines where the build of app from
                    //which the file was saved was earlier
					strHTMLIndicatorPath += "l";

					//Even that doesnt exists...we are nonplussed
					if(!File.Exists(strHTMLIndicatorPath))
						throw new PPTException(PPTRecoverableExpType.FailedToOpenSlideHTML,
							 "HTML Path - " + strHTMLIndicatorPath);
				}
				
				//Enumerate through slide files
				string strHTML = CommonUtil.ReadHTMLFile(strHTMLIndicatorPath);

				string strRegularExp = "id=PPTP";

				MatchCollection myMatchCol = Regex.Matches(strHTML, strRegularExp); 
				
				int currentSlideNumber = 0;
				foreach (System.Text.RegularExpressions.Match myMatch in myMatchCol)

				{
					KillIfRequired();

					//Get the path of the slide file
					string strpath = 
						CompressionConfig.OutputHTMLFolder + 
						PPTUtilFunctions.GetSlideLink(strHTML, myMatch, strRegularExp, ref currentSlideNumber);

					//Get the handle to the current slide
					PowerPoint.Slide currentSlideHandle = pptCurrentPres.Slides.Item(currentSlideNumber);
						
					//Getting the handles to the shapes and background objects
					try
					{
						PPTUtilFunctions.HandleSlide(currentSlideNumber.ToString(), strpath
							, currentSlideHandle.Shapes
							, currentSlideHandle.Background);
					}
					catch (Exception ex)
					{
						CommonUtil.WriteCompressionMsg("\r\n\r\nFAILED to Compress Slide # " + currentSlideNumber.ToString());
						
						PPTException exSlideCompress = new PPTException(PPTRecoverableExpType.FailedToCompressSlide,
							ex, ".  Slide Number = " + currentSlideNumber.ToString());
						
						exSlideCompress.ThrowAndLogIfRequired();
					}

					SlideCompressed(currentSlideNumber);
				}
			}
			else
			{
				string strIndexHTML = CommonUtil.ReadHTMLFile(strIndexHTMLPath);
				string strSlideRegEx =  "MainPres_files" + "/slide";

				MatchCollection myMatchCol = Regex.Matches(strIndexHTML, strSlideRegEx); 
				if(myMatchCol.Count>0)
				{
					Match slideMatch = myMatchCol[0];
					// The slide number is the text between "MainPres_files/slide" and the next
					// dot. For a link ending "slide0001.htm", this gives "0001", and the path
					// becomes slide0001.htm.
					int startIdx = slideMatch.Index + strSlideRegEx.Length;

					//Now find the .html
					int endIdx = strIndexHTML.IndexOf(".", startIdx);

					//This will be the file name
					string currentSlidePath = CompressionConfig.OutputHTMLFolder +
						"slide" + strIndexHTML.Substring(startIdx, endIdx-startIdx);

					currentSlidePath += ".htm";
					PowerPoint.Slide currentSlideHandle = pptCurrentPres.Slides.Item(1);

					//Getting the handles to the shapes and background objects

					try
					{
						PPTUtilFunctions.HandleSlide("1", currentSlidePath
							, currentSlideHandle.Shapes
							, currentSlideHandle.Background);
					}
					catch (Exception ex)
					{
						CommonUtil.WriteCompressionMsg("\r\n\r\nFAILED to Compress Slide # " + "1");
						
						PPTException exSlideCompress = new PPTException(PPTRecoverableExpType.FailedToCompressSlide,
							ex, ".  Slide Number = 1");
						
						exSlideCompress.ThrowAndLogIfRequired();
					}

					SlideCompressed(1);
				}
			}
		}

		/// <summary>
		/// Handle Masters
		/// </summary>
		private void HandleMasters()
		{
			// Version 12 and later export masters differently, so they need their own walk.
			if(CompressionConfig.fltPPTVersionNumber >= 12) //2007
			{
				HandleMasterSlides2007();
			}
			else
			{
				HandleMasterSlides();
			}
		}

		/// <summary>
		/// Handle master slides and related designs
		/// </summary>
		private void HandleMasterSlides2007()
		{
			//Load the XML file
			string XMLMasterSlidePath = CompressionConfig.OutputHTMLFolder + "pres.xml";
			string strXML = CommonUtil.ReadXMLFile(XMLMasterSlidePath);


			MatchCollection myMatchCol = Regex.Matches(strXML, "<p:master id="); 
			int currentPresMasterCount = 0; // reset on every pres compression

            CommonUtil.WriteCompressionMsg("\r\n\r\nSLIDE MASTERS");

			// Start from the designs as
			// Design objects are direct descendentants of the pres object
			foreach (PowerPoint.Design myDesign in pptCurrentPres.Designs)
			{			
				#region Design
				
				KillIfRequired();

				//This is suppossed to fix the situation where in case of presentations from 2003 and lower
				//the number of slide masters is less than designs.
				myDesign.Name = CommonUtil.RemoveCustomIdentiderFromString(myDesign.Name);

				PowerPoint.Master slideMaster = myDesign.SlideMaster;
				// Matches are used in document order, indexed by the running count that
				// HandleMaster increments. There must be at least as many "<p:master id=" matches
				// as designs, or this indexing throws.
				Match currentMatch = myMatchCol[currentPresMasterCount];
				string masterSlideFilename = CompressionConfig.OutputHTMLFolder + 
							PPTHTMLParser.FindMasterFileNameFromMatch(strXML, currentMatch);
				
				HandleMaster(slideMaster, masterSlideFilename, ref currentPresMasterCount );
				#endregion Design

			} // foreach(PowerPoint.Design myDesign in pptCurrentPres.Designs)

			// now handle the masters that exists
		    CommonUtil.WriteCompressionMsg("\r\n\r\nTITLE MASTERS");

			// The loop starts after the matches already used by the slide masters and stops two
			// short of the total match count. Notes and handout masters are handled separately
			// below.
			for (int i = currentPresMasterCount; i < (myMatchCol.Count-2) ; i ++ )// weird bug in PPT 12 - extra master at the end
			{
				#region Slide Masters
				
				KillIfRequired();

				Match currentMatch = myMatchCol[i];
				int designIDFromMatch = 0;
				string masterSlideFilenameFromMatch = "";

				PPTHTMLParser.FindDesignIDAndMasterFileNameFromMatch(strXML, currentMatch, ref designIDFromMatch, ref masterSlideFilenameFromMatch);
				PowerPoint.Master titleMaster = pptCurrentPres.Designs.Item(designIDFromMatch).TitleMaster;
				string titleMasterSlideFilename = CompressionConfig.OutputHTMLFolder + masterSlideFilenameFromMatch;

				HandleMaster(titleMaster, titleMasterSlideFilename, ref currentPresMasterCount);
				#endregion Slide Masters
			}

			#region Notes and Handout master

			// Notes and handout masters are read from the fixed files master01.htm and
			// master02.htm. They are skipped when those files do not exist.
			string notesMasterHTML = CompressionConfig.OutputHTMLFolder + "master01.htm";
			HandleMaster(pptCurrentPres.NotesMaster, notesMasterHTML, ref currentPresMasterCount);
			
			string handoutMasterHTML = CompressionConfig.OutputHTMLFolder + "master02.htm";
			HandleMaster(pptCurrentPres.HandoutMaster, handoutMasterHTML , ref currentPresMasterCount);
			
			#endregion Notes and Handout master
		} // HandleMasterSlides2007()

		/// <summary>
		/// Handle master slides and related designs
		/// </summary>
		private void HandleMasterSlides()
		{
			//Load the XML file
			string XMLMasterSlidePath = CompressionConfig.OutputHTMLFolder + "pres.xml";
			string strXML = CommonUtil.ReadXMLFile(XMLMasterSlidePath);

			//Parse the XML
			MatchCollection myMatchCol = Regex.Matches(strXML, "<p:master id="); 
			int currentPresMasterCount = 0; // reset on every pres compression

			// Start from the designs as
			// Design objects are direct descendentants of the pres object
			foreach (PowerPoint.Design myDesign in pptCurrentPres.Designs)
			{			
				#region Design
				
				KillIfRequired();

				CommonUtil.WriteCompressionMsg("\r\n\r\nDESIGN - " + myDesign.Name);
				
				PowerPoint.Master slideMaster = myDesign.SlideMaster;
				Match currentMatch = myMatchCol[currentPresMasterCount];
				string masterSlideFilename = CompressionConfig.OutputHTMLFolder + 
					PPTHTMLParser.FindMasterFileNameFromMatch(strXML, currentMatch);
                CommonUtil.WriteCompressionMsg("\r\n\r\nSLIDE MASTER");
				HandleMaster(slideMaster, masterSlideFilename, ref currentPresMasterCount );

				#endregion Design
			
				
				// In this path each title master uses the next match straight after its design's
				// slide master.
				if(myDesign.HasTitleMaster == MsoTriState.msoTrue)
				{
					//Handle title master
					PowerPoint.Master titleMaster = myDesign.TitleMaster;
                    CommonUtil.WriteCompressionMsg("\r\n\r\nTITLE MASTER " + titleMaster.Design.Name);
					//Call the handler for the title master if exists
					currentMatch = myMatchCol[currentPresMasterCount];
					string strFileLoc = PPTHTMLParser.FindMasterFileNameFromMatch(strXML, currentMatch);
					// When no file name is found, HandleMaster is not called, so the count is not
					// advanced for this title master.
					if(strFileLoc != "")
					{
						string titleMasterSlideFilename = CompressionConfig.OutputHTMLFolder + strFileLoc;
						HandleMaster(titleMaster, titleMasterSlideFilename, ref currentPresMasterCount );
					}
					else
					{
                        CommonUtil.WriteCompressionMsg("\r\n\r\nMaster doesnt exist : " + titleMaster.Name);
					}
				}
			} // foreach(PowerPoint.Design myDesign in pptCurrentPres.Designs)


			string notesMasterHTML = CompressionConfig.OutputHTMLFolder + "master01.htm";
			HandleMaster(pptCurrentPres.NotesMaster, notesMasterHTML, ref currentPresMasterCount);
			
			string handoutMasterHTML = CompressionConfig.OutputHTMLFolder + "master02.htm";
			HandleMaster(pptCurrentPres.HandoutMaster, handoutMasterHTML , ref currentPresMasterCount);
			
		} // HandleMasterSlides()

		/// <summary>
		/// common master handling function
		/// </summary>
		/// <param name="myMaster"></param>
		/// <param name="strMasterHTMLPath"></param>
		/// <param name="currentPresMasterCount"></param>
		private void HandleMaster(PowerPoint.Master myMaster, string strMasterHTMLPath, ref int currentPresMasterCount )
		{
			KillIfRequired();			
			// The count goes up even when the master's HTML file is missing, so the match index
			// stays aligned with the order of the designs.
			currentPresMasterCount++;			

			//HandleMaster
			if(CommonUtil.HTMLFileExists(strMasterHTMLPath))
			{

				try
				{					
					PPTUtilFunctions.HandleSlide(myMaster.Name, strMasterHTMLPath
						, myMaster.Shapes
						, myMaster.Background);
				}
				catch (Exception ex)
				{
                    CommonUtil.WriteCompressionMsg("\r\n\r\nFAILED to Compress Master Slide");
					
					PPTException exMasterCompress = new PPTException(PPTRecoverableExpType.FailedToCompressSlide,
						ex, "Master Slide - " + myMaster.Name);
					
					exMasterCompress.ThrowAndLogIfRequired();
				}
			}
		} // HandleMaster()
		
		/// <summary>
		/// Handling the saving of this presentation
		/// </summary>
		/// <param name="resArgs"></param>
		private void SavePresentation(ref PPTCompLibraryResultArgs resArgs)
		{
			MsgBoxKiller killer = null;
			try
			{
				
				//Save Method
				killer = new MsgBoxKiller(5000);
				MsgBoxDetails aMsgBox = new MsgBoxDetails(MsgBoxType.Native);
				
				killer.AddMsgBox(aMsgBox);
				killer.Start();
				// Open XML format is used only when the PowerPoint version is 12 or later and the
				// input ends in ".pptx". Every other case saves in the binary presentation format.
				if (CompressionConfig.fltPPTVersionNumber >= 12 && Path.GetExtension(CompressionConfig.InputPresentation).ToLower() == ".pptx")
				{
					pptCurrentPres.SaveAs(strOutputFileName, PowerPoint.PpSaveAsFileType.ppSaveAsOpenXMLPresentation,
						CheckEmbeddedFonts());
				}
				else
				{
					pptCurrentPres.SaveAs(strOutputFileName, PowerPoint.PpSaveAsFileType.ppSaveAsPresentation,
						CheckEmbeddedFonts());
				}
				killer.Abort();
				killer = null;
				// The file is dated as its date tag (written with all its digits, so that it reads
				// back the same), and the next run does not take this save for a later change.
				File.SetLastWriteTime(strOutputFileName, DateTime.FromOADate(double.Parse(pptCurrentPres.Tags.Item("PointPackIT_CompDate"))));

				//Compression Res Info
				resArgs.OldFileLength = lInitialSize;
				resArgs.NewFileLength = CommonUtil.GetFileSizeBytes(strOutputFileName);
				// Reduction is a percentage of the starting size, and a negative value means the
				// file grew.
				resArgs.Reduction = CommonUtil.GetCompressionRatio(lInitialSize,resArgs.NewFileLength);
			
				// A result up to 2.5 points below zero is still kept. Only growth beyond that is
				// replaced by the input file.
				if(resArgs.Reduction < -2.5)
				{
                    CommonUtil.WriteCompressionMsg("\t Negative compression, so using original");
					// The deck must be closed before ResetInput moves files over the output path.
					ClosePresentation();
					ResetInput(ref resArgs);
				}
				else
				{
					resArgs.IsOriginal = false;
					resArgs.OutputFileName = strOutputFileName;
				}
			}
			catch(Exception ex)
			{
				// As after the HTML save, the killer is stopped when the save fails.
				if (killer != null)
					killer.Abort();
				throw new PPTException(CompEngineUtil.CEngineFatalExpType.FailedToSaveOutput , ex, strOutputFileName);
			}
		}

		/// <summary>
		/// Need to check whether fonts used in Presentation are embeded
		/// </summary>
		/// <returns></returns>
		private MsoTriState CheckEmbeddedFonts()
		{
			// there is possibility that this code causes problem for certain ppt versions

			for(int i = 1; i <= pptCurrentPres.Fonts.Count; i ++)
			{
				PowerPoint.Font myF = pptCurrentPres.Fonts.Item(i);
				try
				{
					// The first font that reports being embedded decides the result. A font whose
					// property read throws is skipped.
					if(myF.Embedded == MsoTriState.msoTrue)
						return MsoTriState.msoTrue;
				}
				catch{}
			}

			//return default
			return MsoTriState.msoFalse;
		}

		/// <summary>
		/// Assigning values to ComConfig class
		/// </summary>
		/// <param name="myConfig"></param>
		private void SetCompConfig(CompConfig myConfig)
		{

			//Assigning values to CompConfig
			CompressionConfig.CompressionQuality = myConfig.CompressionQuality;
			CompressionConfig.IsTrialVersion = myConfig.IsTrialVersion;
			CompressionConfig.CompressionLevel = myConfig.CompressionLevel;
		}

		private void KillIfRequired()
		{
			if(stopExecution)
			{
				// The flag is cleared before throwing, so the next compression run is not stopped
				// as well.
				stopExecution = false;
				throw new Exception("Stoping Execution");
			}
		}

		/// <summary>
		///	 get the folder name for the files created after saving as htm
		/// </summary>
		/// <param name="strIndexHTMLPath"></param>
		/// <returns></returns>
		private string GetTempHTMLFolder(string strIndexHTMLPath)
		{
			string strExtension = CommonUtil.GetFileExt(strIndexHTMLPath);
			// For "C:\T\MainPres.html", the extension is "html", so this returns
			// "C:\T\MainPres_files\".
			return strIndexHTMLPath.Replace("."+ strExtension, "_files\\");	
		}

		/// <summary>
		/// Set slide compression time as tag property
		/// </summary>
		/// <param name="pptCurrentPres"></param>
		private void SetCompDateTime(PowerPoint.Presentation pptCurrentPres)
		{
			System.DateTime myDate = System.DateTime.Now;
			pptCurrentPres.Tags.Add("PointPackIT_CompDate", myDate.ToOADate().ToString("G17"));
		}

		/// <summary>
		/// Set slide compression level as tag property
		/// </summary>
		/// <param name="pptCurrentPres"></param>
		/// <param name="cLevel"></param>
		/// <param name="appVersion"></param>
		private void SetCompLevel(PowerPoint.Presentation pptCurrentPres, int cLevel, string appVersion)
		{
			// write a key for the compression level 
			pptCurrentPres.Tags.Add("PointPackIT_CompLevel", cLevel.ToString());
			pptCurrentPres.Tags.Add("PointPackIT_Version", appVersion);
		}

		/// <summary>
		/// Check whether we are trying to compress a presentation at a lesser setting then already have been through
		/// </summary>
		/// <param name="pptCurrentPres"></param>
		/// <param name="requestedLevel"> quality level compressed wanted to compress to </param>
		/// <param name="strCurrentAppVersion">The version number of the currently running app</param>
		/// <returns></returns>
		private bool ContinueCompression(PowerPoint.Presentation pptCurrentPres, int requestedLevel, string strCurrentAppVersion)
		{
			CommonUtil.WriteCompressionMsg("\tChecking Tags");
			// check if and tag collections exist
			if (pptCurrentPres.Tags != null && pptCurrentPres.Tags.Count > 0)
			{
				CommonUtil.WriteCompressionMsg("\tTags Exist");
				// try to get the value of the compression tag where the datetime the file was compressed was stored
				string strDateCompressed =  pptCurrentPres.Tags.Item("PointPackIT_CompDate");
				double dtLastCompressed =  -1;
				
				//If blank everything is a go
				if(strDateCompressed != "")
				{
					CommonUtil.WriteCompressionMsg("\tCompDate Tag Exists");
					
					// tag exists														
					string strPreviousQLevel = pptCurrentPres.Tags.Item("PointPackIT_CompLevel");	//slides qulaity level of compression
					// When the date tag is present, the level tag must hold an integer, or
					// int.Parse throws.
					int previousQLevel = int.Parse(strPreviousQLevel);
					
					string previousAppVersion =  pptCurrentPres.Tags.Item("PointPackIT_Version");

                    CommonUtil.WriteCompressionMsg("\r\nPreviously compressed @ " + previousQLevel);
					
					// parse the date and convert into a DateTime
					dtLastCompressed = double.Parse(strDateCompressed);
					
					// get the last file write date for the input presentation in series format
					double dtFileModified = File.GetLastWriteTime(strInputFileName).ToOADate();
					
					// check if file has been modified since compression
					if (dtFileModified > dtLastCompressed)
					{						
                        CommonUtil.WriteCompressionMsg("\r\nModfied since last compression.  Recompressing @ " + requestedLevel);
						return true;
					}
						// check if a newer version is being used
					else if(new Version(previousAppVersion) < new Version(strCurrentAppVersion))
					{                        
					    CommonUtil.WriteCompressionMsg("\r\nNew version of PointPackIT installed.  Peforming recompression");
						return true;
					}
						// check if the quality level request is greater then what already done so the
						// presentation needs to be recompressed at the new level 
					else if (previousQLevel > requestedLevel)
					{                        
                        CommonUtil.WriteCompressionMsg("\r\nCompressing @ " + requestedLevel);
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}




		#endregion Private Methods
        #region Status Update information
        /// <summary>
        /// Fire an event when the pres folder has been saved as HTML
        /// </summary>
        public event myVoidDel OnHTMLSaveComplete;
        private void HTMLSaveComplete()
        {
            if (OnHTMLSaveComplete != null)
            {
                OnHTMLSaveComplete();
            }
        }

        /// <summary>
        /// Fire an event when the number of slides has been determined
        /// </summary>
        public event myIntDel OnSlideCounted;
        private void SlideCounted(int numberOfSlides)
        {
            if (OnSlideCounted != null)
            {
                OnSlideCounted(numberOfSlides);
            }
        }

        /// <summary>
        /// Fire an event when a slide has been compressed
        /// </summary>
        public event myIntDel OnSlideCompressed;
        private void SlideCompressed(int compressedSlideNumber)
        {
            if (OnSlideCompressed != null)
            {
                OnSlideCompressed(compressedSlideNumber);
            }
        }
        #endregion Status Update information 
        #region Properties
        /// <summary>
        /// Assigned by external classes
        /// </summary>
        internal static bool KillEngine
		{
			// This property has only a setter. Setting it makes the next KillIfRequired check
			// throw.
			set
			{
				stopExecution = value;
			}
		}

		/// <summary>
		/// Get the version of the library
		/// </summary>
		internal static string LibraryVersion
		{
			get
			{
				// This version string is stored in the file's tags and compared on later runs.
				return CommonUtil.GetAssemblyVersion(System.Reflection.Assembly.GetExecutingAssembly());
			}
		}

		/// <summary>
		/// Allow the culprit process to be killed if its already running
		/// This is need for Editors that captures WM_CREATE
		/// </summary>
		internal static bool AllowKillOFPPT
		{
			get
			{
				return PPTCompInterface.blAllowKillOfPPT;
			}
			set
			{
				PPTCompInterface.blAllowKillOfPPT = value;
			}
		}
		#endregion Properties

		private static float fltAppVersion = 1.09F;
		
	}
	#endregion PPTCompInterface class
} 
//namespace PPTCompLibrary
