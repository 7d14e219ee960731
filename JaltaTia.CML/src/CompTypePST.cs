using System;
using System.Collections;
using System.IO;

using JaltaTia.CommonLibrary;
using JaltaTia.MAPI;


namespace JaltaTia.CML
{
	/// <summary>
	/// Outlook personal folders (.pst). Each attachment of a type that the other formats handle is
	/// put through a CML of its own, with the same settings; the smaller data is written back and
	/// the PST is compacted.
	/// </summary>
	internal class CompTypePST : ICompFormat
	{
		const string					strProfileName = "JaltaTia_CML_PST";
		CMLInitArgs						myCMLInitArgs;
		CML								attachmentCML;
		string							strTempDirectory;
		bool							blStopCompression;
		bool							blIsActive;

		internal override event myIntDel OnSectionCounted;
		internal override event myIntDel OnSectionCompressed;

		internal override CompressionTypeEnum CompressionType
		{
			get{return CompressionTypeEnum.PST;}
		}

		internal override string[] Extensions
		{
			get{return (new string[]{"pst"});}
		}

		internal override string GetCompLevel()
		{
			return (myCMLInitArgs.ImageCompressionQuality + "/" + myCMLInitArgs.WordCompressionQuality + "/" + myCMLInitArgs.PowerPointCompressionQuality);
		}

		internal override string	LibraryVersion
		{
			get	{return(CommonUtil.GetAssemblyVersion(System.Reflection.Assembly.GetExecutingAssembly()));}
		}

		/// <summary>
		/// Checked before each attachment; the attachment being compressed is asked to stop too.
		/// </summary>
		internal override bool StopCompression
		{
			set
			{
				blStopCompression = value;
				attachmentCML.StopCompression = value;
			}
			get{return (blStopCompression);}
		}

		internal override bool IsActive
		{
			get{return (blIsActive);}
		}

		/// <summary>
		/// objCompQuality must hold the whole CMLInitArgs. The attachments' CML loads every format
		/// asked for but PST, in a subfolder of the temp directory. The folders are named in lower
		/// case, since the Word and PowerPoint managers look for their temp folder's parent so.
		/// </summary>
		internal override void OneTimeInit(object objCompQuality, bool blWriteCompressionLogs, string strTempDirectory, bool blAllowKillOfOfficeApp)
		{
			myCMLInitArgs			= (CMLInitArgs) objCompQuality;
			this.strTempDirectory	= Path.Combine(strTempDirectory, "pstcomplib");

			CMLInitArgs myAttachmentInitArgs = myCMLInitArgs;
			ArrayList aryFormats = new ArrayList(myCMLInitArgs.CompressionFormats);
			aryFormats.Remove(CompressionTypeEnum.PST);
			myAttachmentInitArgs.CompressionFormats = (CompressionTypeEnum[]) aryFormats.ToArray(typeof(CompressionTypeEnum));
			myAttachmentInitArgs.TempDirectory = Path.Combine(this.strTempDirectory, "formats");

			attachmentCML = new CML();
			attachmentCML.Initialise(myAttachmentInitArgs);
		}

		internal override void OneTimeDispose()
		{
			attachmentCML.Dispose();
		}

		/// <summary>
		/// The output is a copy of the input, changed in place through MAPI under a profile of its
		/// own.
		/// </summary>
		internal override CMLResultArgs Process(string strInputPSTPath, string strOutputPSTPath)
		{
			blIsActive = true;

			CMLResultArgs objCMLResult = new CMLResultArgs();
			objCMLResult.OldFileLength  = new FileInfo(strInputPSTPath).Length;
			objCMLResult.OutputFileName = strOutputPSTPath;
			int intChanged = 0;

			if (strInputPSTPath != strOutputPSTPath)
			{
				File.Copy(strInputPSTPath, strOutputPSTPath, true);
			}

			MMapi mapi = new MMapi();
			try
			{
				mapi.ProfileAdmin.CreateProfile(strProfileName, strOutputPSTPath);
				try
				{
					mapi.Logon(strProfileName);

					foreach (MailStore store in mapi.GetMessageStores())
					{
						// First the messages with attachments to compress, to count them.
						ArrayList aryMessages = new ArrayList();
						int intCount = 0;
						using (MailFolder root = mapi.GetRootFolder(store))
						{
							CollectMessages(root, aryMessages, ref intCount);
						}
						if (OnSectionCounted != null)
						{
							OnSectionCounted(intCount);
						}

						int intDone = 0;
						foreach (Message message in aryMessages)
						{
							bool blMessageChanged = false;
							foreach (MessageAttachment attachment in message.GetAttachments())
							{
								if (!blStopCompression && IsCompressible(attachment))
								{
									if (CompressAttachment(attachment))
									{
										attachment.SaveChanges();
										blMessageChanged = true;
										intChanged++;
									}
									intDone++;
									if (OnSectionCompressed != null)
									{
										OnSectionCompressed(intDone);
									}
								}
								attachment.Dispose();
							}
							if (blMessageChanged)
							{
								message.SaveChanges();
							}
							message.Dispose();
						}

						if (!blStopCompression)
						{
							CompactStore(store);
						}
						store.Dispose();
					}
				}
				finally
				{
					mapi.Logoff();
					mapi.ProfileAdmin.DeleteProfile(strProfileName);
				}
			}
			catch (Exception ex)
			{
				objCMLResult.FatalException = ex;
			}
			finally
			{
				mapi.Dispose();
				blIsActive = false;
			}

			objCMLResult.NewFileLength = new FileInfo(strOutputPSTPath).Length;
			objCMLResult.Reduction     = (float)(objCMLResult.OldFileLength - objCMLResult.NewFileLength) / (float)objCMLResult.OldFileLength * 100;
			objCMLResult.IsOriginal    = (intChanged == 0);
			objCMLResult.IsCanceled    = blStopCompression;

			return (objCMLResult);
		}

		/// <summary>
		/// Walks the folder and its subfolders; keeps each message that has an attachment to
		/// compress and counts those attachments.
		/// </summary>
		private void CollectMessages(MailFolder folder, ArrayList aryMessages, ref int intCount)
		{
			foreach (MailFolder subFolder in folder.GetSubFolders())
			{
				CollectMessages(subFolder, aryMessages, ref intCount);
				subFolder.Dispose();
			}
			foreach (Message message in folder.GetMessages())
			{
				int intAttachments = 0;
				foreach (MessageAttachment attachment in message.GetAttachments())
				{
					if (IsCompressible(attachment))
					{
						intAttachments++;
					}
					attachment.Dispose();
				}
				if (intAttachments > 0)
				{
					aryMessages.Add(message);
					intCount += intAttachments;
				}
				else
				{
					message.Dispose();
				}
			}
		}

		/// <summary>
		/// An attachment that holds its data (by value) and whose type another format handles.
		/// </summary>
		private bool IsCompressible(MessageAttachment attachment)
		{
			if (attachment.AttachMethod != MapiAttachMethod.ByValue || attachment.Filename == null)
			{
				return false;
			}
			try
			{
				attachmentCML.GetCompFormatFromString(attachment.Filename);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Compresses the attachment's data through a file in the temp directory and writes the
		/// result back when it is smaller. The attachment keeps its name, so a result that changed
		/// type (e.g. a PNG written as JPEG) is not used.
		/// </summary>
		private bool CompressAttachment(MessageAttachment attachment)
		{
			string strInputDirectory  = Path.Combine(strTempDirectory, "In");
			string strOutputDirectory = Path.Combine(strTempDirectory, "Out");
			CommonUtil.CreateTempDir(strInputDirectory);
			CommonUtil.CreateTempDir(strOutputDirectory);

			string strFileName   = Path.GetFileName(attachment.Filename);
			string strInputFile  = Path.Combine(strInputDirectory, strFileName);
			using (FileStream file = File.Create(strInputFile))
			using (MapiStream data = attachment.OpenData(false))
			{
				data.CopyTo(file);
			}

			CMLResultArgs myResult = attachmentCML.Process(strInputFile, Path.Combine(strOutputDirectory, strFileName));

			if (myResult.FatalException != null || myResult.IsCanceled || myResult.IsOriginal || myResult.NewFileLength >= myResult.OldFileLength
				|| string.Compare(Path.GetExtension(myResult.OutputFileName), Path.GetExtension(strFileName), true) != 0)
			{
				return false;
			}

			byte[] aryData = File.ReadAllBytes(myResult.OutputFileName);
			using (MapiStream data = attachment.OpenData(true))
			{
				data.Write(aryData, 0, aryData.Length);
			}
			return true;
		}

		/// <summary>
		/// The store writes its file out afresh, giving back the space that the smaller attachments
		/// left, while the progress window shows.
		/// </summary>
		private void CompactStore(MailStore store)
		{
			PSTProgressBar myProgressBar = new PSTProgressBar();
			myProgressBar.Show();
			try
			{
				store.SaveChanges();
			}
			finally
			{
				myProgressBar.Close();
			}
		}
	}
}
