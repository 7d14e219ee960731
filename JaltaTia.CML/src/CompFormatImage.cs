using System;
using System.Collections;

using JaltaTia.CommonLibrary;
using JaltaTia.ICL;


namespace JaltaTia.CML
{
	/// <summary>
	/// Pictures, compressed by ICL. ICL writes JPEG, or PNG for a picture that uses transparency,
	/// so the output name may take another extension than the one asked for.
	/// </summary>
	internal class CompFormatImage : ICompFormat
	{
		string							strTempDirectory;
		int								intCompQuality;
		bool							blStopCompression;
		bool							blIsActive;

		internal override event myIntDel OnSectionCounted;
		internal override event myIntDel OnSectionCompressed;

		internal override CompressionTypeEnum CompressionType
		{
			get{return CompressionTypeEnum.Images;}
		}

		/// <summary>
		/// The extensions of every image format that ICL has registered.
		/// </summary>
		internal override string[] Extensions
		{
			get
			{
				ArrayList aryExtensions = new ArrayList();
				foreach (IImageFormat format in ICL.ICL.Formats)
				{
					aryExtensions.AddRange(format.Extensions);
				}
				return ((string[]) aryExtensions.ToArray(typeof(string)));
			}
		}

		internal override string GetCompLevel()
		{
			return (intCompQuality.ToString());
		}

		internal override string	LibraryVersion
		{
			get	{return(ICL.ICL.LibraryVersion);}
		}

		/// <summary>
		/// A picture is compressed in one step, so the flag is only kept.
		/// </summary>
		internal override bool StopCompression
		{
			set{blStopCompression = value;}
			get{return (blStopCompression);}
		}

		internal override bool IsActive
		{
			get{return (blIsActive);}
		}

		/// <summary>
		/// objCompQuality must hold a boxed int, the JPEG quality (0-100).
		/// </summary>
		internal override void OneTimeInit(object objCompQuality, bool blWriteCompressionLogs, string strTempDirectory, bool blAllowKillOfOfficeApp)
		{
			intCompQuality			= (int) objCompQuality;
			this.strTempDirectory	= strTempDirectory;
			ICL.ICL.WriteCompressionLogs = blWriteCompressionLogs;

			try
			{
				ICL.ICL.Initialise();
			}
			catch (Exception ex)
			{
				// A format whose native library is missing throws after the others are registered;
				// those stay in use.
				CommonUtil.LogError(ex, "Failed to initialise an ICL image format");
			}
		}

		internal override void OneTimeDispose()
		{

		}

		internal override CMLResultArgs Process(string strInputImagePath, string strOutputImagePath)
		{
			blIsActive = true;
			try
			{
				if (OnSectionCounted != null)
				{
					OnSectionCounted(1);
				}

				ProcessArgs myProcessArgs = new ProcessArgs();
				myProcessArgs.CompressionQuality = intCompQuality;
				ResultArgs myResultArgs;

				ICL.ICL.Process(strTempDirectory, strInputImagePath, strOutputImagePath, ref myProcessArgs, out myResultArgs);

				if (OnSectionCompressed != null)
				{
					OnSectionCompressed(1);
				}

				CMLResultArgs objCMLResult = new CMLResultArgs();

				objCMLResult.FatalException  = myResultArgs.ErrorException;
				objCMLResult.IsOriginal      = myResultArgs.IsOriginal;
				objCMLResult.NewFileLength   = myResultArgs.NewFileLength;
				objCMLResult.OldFileLength   = myResultArgs.OldFileLength;
				objCMLResult.OutputFileName  = myResultArgs.OutputFilename;
				objCMLResult.Reduction       = myResultArgs.Reduction;

				return(objCMLResult);
			}
			finally
			{
				blIsActive = false;
			}
		}
	}
}
