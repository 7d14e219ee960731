/*
 * Pulls the by-value attachments of an Outlook mail item into a temporary folder, shrinks or zips
 * them, and swaps the originals in the message for the results. The constructor lays out the temp
 * folders; SaveAttachmentsToDisk fills the attachment list that
 * PromptUserIfFilesAreCompressibleButNotEnabled, GetCMLCompressionTypes and OptimiseFiles then
 * read. OptimiseFiles sends each file through HandleFile into a zip staging folder or the output
 * folder, records which message attachments to drop, writes a summary and builds attachments.zip.
 * DeleteMarkedAttachments and UploadAttachments then apply the outcome to the message. Progress
 * goes to App.CompressForm through Invoke, and Cancel raises a flag that the loops check between
 * steps.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Outlook = Microsoft.Office.Interop.Outlook;

using ICSharpCode.SharpZipLib.Zip;

using JaltaTia.CML;
using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.GUI.Util;
using JaltaTia.MailPackITMO.GUI;

#endregion

namespace JaltaTia.MailPackITMO
{
    /// <summary>
    /// One instance keeps per-message state in its lists and counters, so its calls must follow
    /// that order. The attachment lists are cleared at the start of SaveAttachmentsToDisk, and the
    /// deletion list is cleared by DeleteMarkedAttachments or by a failed zip.
    /// </summary>
    class Compression
    {
        #region Structures, Fields, Properties and Delegates

        /// <summary>
        /// Links a saved copy on disk back to the attachment it came from. Index is the
        /// attachment's position in the message collection, recorded while saving; that position is
        /// what gets queued for deletion.
        /// </summary>
        private struct AttachmentFile
        {
            /// <summary>
            /// Full path under saveToPath. It can differ from EmailFilename by a "_N" suffix when
            /// two attachments share a name.
            /// </summary>
            public string LocalFilename;
            public string EmailFilename;
            /// <summary>
            /// 1-based, matching the Outlook Attachments collection that SaveAttachmentsToDisk
            /// walks.
            /// </summary>
            public int Index;
            /// <summary>
            /// Byte length of the saved copy, cast from FileInfo.Length to int. It is added to the
            /// before-and-after totals in OptimiseFiles.
            /// </summary>
            public int Size;
            public AttachmentFile(string filename, string emailFilename, int index, int size)
            {
                this.LocalFilename = filename;
                this.EmailFilename = emailFilename;
                this.Index = index;
                this.Size = size;
            }
        }

        /// <summary>
        /// Result of HandleFile for one file. OptimiseFiles switches on it to pick which size goes
        /// into newSize and whether the attachment is queued for removal from the message.
        /// </summary>
        private enum FileHandled
        {
            Optimised,
            OptimisedAndZipped,
            Ignored,
            Zipped,
            Cancelled
        }

        /// <summary>
        /// Gathers one line per processed file. Each line goes straight to the compression log, and
        /// the optimised lines later form the body of the summary text file.
        /// </summary>
        private class ResultsLog
        {
            private List<string> optimisedList = new List<string>();

            private List<string> addedList = new List<string>();

            public ResultsLog()
            {
            }

            /// <summary>
            /// Only the file name goes into the line, never the temp folder path.
            /// </summary>
            public void AddFile(string filename)
            {
                string line = "Added file: " + Path.GetFileName(filename);
                this.addedList.Add(line);
                App.WriteCompLog(line);
            }

            /// <summary>
            /// The reduction is formatted "00.00", so 7.5 prints as "07.50", and the processing
            /// time uses two decimals, so 1.234 seconds prints as "1.23s".
            /// </summary>
            public void AddOptimisedFile(string filename, CMLResultArgs cmlResult)
            {
                string line = " - " + Path.GetFileName(filename) +
                    " reduced from " + CommonUtil.ConvertBytesToString(cmlResult.OldFileLength) +
                    " to " + CommonUtil.ConvertBytesToString(cmlResult.NewFileLength) +
                    " (" + cmlResult.Reduction.ToString("00.00") +
                    "%) in " + cmlResult.ProcessingTime.TotalSeconds.ToString("0.00") + "s";
                this.optimisedList.Add(line);
                App.WriteCompLog(line);
            }

            /// <summary>
            /// Writes the summary text file into the given folder. It returns without writing when
            /// AddSummary is 0, in ZipOnly mode, or when no file actually shrank. So a summary
            /// exists only if at least one optimised line was recorded.
            /// </summary>
            public void CreateFile(string zippath, TimeSpan processingTime, int oldsize, int newsize)
            {
                if (App.Config.GetElementInt("AddSummary", 1) == 0 || App.CompressionMode == CompressionMode.ZipOnly || this.optimisedList.Count <= 0)
                {
                    return;
                }

                // Default attribution strings, replaced by the reseller name and website when a
                // licence file is loaded.
                string contactToUse = "Sample Vendor, http://www.vendor.example";
                string companyToUse = "Sample Vendor";
                if (AppBase.LicenseFile != null)
                {
                    companyToUse = AppBase.LicenseFile.ResellerName;
                    contactToUse = AppBase.LicenseFile.ResellerName + ", " + AppBase.LicenseFile.ResellerWebsite;
                }

                // The fixed name matters: CreateTextFiles skips this file by name so that no
                // placeholder is made for the summary itself.
                StreamWriter writer = new StreamWriter(zippath + Path.DirectorySeparatorChar + ResultsLogFilename);

                Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
                string version = assem.GetName().Version.ToString(3);

                writer.WriteLine("------------------------- MailPackIT MO " + version + " ---------------------------");
                writer.WriteLine();
                writer.WriteLine("Files attached to this email have been optimised by MailPackIT MO from " + companyToUse);
                writer.WriteLine();
                writer.WriteLine("-------------------------- OPTIMISED FILES ------------------------------");
                writer.WriteLine();
                foreach (string line in this.optimisedList)
                {
                    writer.WriteLine(line);
                }
                writer.WriteLine();
                writer.WriteLine("------------------------------ DETAILS ----------------------------------");
                writer.WriteLine();
                writer.WriteLine("Original size of attachments\t" + CommonUtil.ConvertBytesToString(oldsize));
                writer.WriteLine("New size of attachments\t\t" + CommonUtil.ConvertBytesToString(newsize));
                writer.WriteLine();
                // Percentage saved. Example: oldsize 1000 and newsize 250 give 100 -
                // (100/1000)*250 = 100 - 25 = 75.00%.
                writer.WriteLine("Overal reduction\t\t" + (100F - 100F / oldsize * newsize).ToString("0.00") + "%");
                writer.WriteLine();
                writer.WriteLine("Total Processing Time\t\t" + processingTime.TotalSeconds.ToString("0.00") + "s");
                writer.WriteLine();
                if (App.CompressionMode == CompressionMode.OptimiseAndZip)
                {
                    writer.WriteLine("-------------------------------------------------------------------------");
                    writer.WriteLine();
                    writer.WriteLine("Files were then zipped to create a further reduction in size.");
                    writer.WriteLine();
                }
                writer.WriteLine("-------------------------------------------------------------------------");
                writer.WriteLine();
                writer.WriteLine("For more information about MailPackIT MO please contact " + contactToUse);

                writer.Close();

                App.WriteCompLog("Created compression log");
            }
        }

        /// <summary>
        /// Signature used with Invoke to marshal progress updates to the form's thread. Only the
        /// first argument is read by SetProgressBarValue.
        /// </summary>
        public delegate void UpdateProgressBarDelegate(int progressBarValue, int attachmentCount, int totalAttachments);

        /// <summary>
        /// Saved files whose extension could be optimised but is not enabled in the options. It is
        /// read by the prompt that offers to enable them.
        /// </summary>
        private List<string> compressibleFilesButNotEnabled = new List<string>();

        /// <summary>
        /// The attachments saved for the current message, in the order they appear in the message.
        /// </summary>
        private List<AttachmentFile> attachmentFiles = new List<AttachmentFile>();

        /// <summary>
        /// 1-based attachment indexes to remove from the message, added in ascending order as
        /// OptimiseFiles walks attachmentFiles.
        /// </summary>
        private List<int> markedToBeDeletedAttachments = new List<int>();

        /// <summary>
        /// During optimisation, the count of files finished, scaled by 100 for the progress bar.
        /// During zipping, it is reset and reused as a one-per-file counter by OnFileZipped.
        /// </summary>
        private int itemNumber;

        /// <summary>
        /// Section total that CML reported for the file in progress. It is reset to 0 after each
        /// file so the next file's fraction starts fresh.
        /// </summary>
        private int currentItemCount;

        /// <summary>
        /// Volatile so a read on another thread, such as the one in Cancel, sees the latest
        /// reference. It is null whenever no optimisation pass is running.
        /// </summary>
        private volatile CML.CML cml;

        /// <summary>
        /// Raw copies of the attachments as saved from the message.
        /// </summary>
        private string saveToPath;

        /// <summary>
        /// Everything in this folder is attached back to the message by UploadAttachments.
        /// </summary>
        private string outputPath;

        /// <summary>
        /// Staging folder whose top-level files become attachments.zip.
        /// </summary>
        private string zippath;

        private string temppath;

        /// <summary>
        /// Scratch folder handed to CML through its init arguments.
        /// </summary>
        private string cmlTempDir;

        /// <summary>
        /// Set by Cancel and checked between steps of saving and optimising.
        /// </summary>
        private bool canceled;

        /// <summary>
        /// Name of the summary file. It is also matched in CreateTextFiles to skip making a
        /// placeholder for it.
        /// </summary>
        private const string ResultsLogFilename = "Optimised By MailPackIT MO.txt";

        /// <summary>
        /// Together with compressedId, this names the MAPI named property used as the "already
        /// processed" marker. MarkAsCompressed and IsAlreadyCompressed must use the same pair.
        /// </summary>
        private Guid compressedGuid = new Guid(5, 6, 7, 8, 9, 1, 2, 3, 4, 5, 3);

        private int compressedId = 554580;

        public bool Cancelled
        {
            get { return this.canceled; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Wipes tempPath recursively, then recreates it with the attachments, zip, cml and output
        /// subfolders. Any error from the delete, such as a missing folder or a locked file, is
        /// swallowed. The existence checks that follow then recreate only what is absent.
        /// </summary>
        public Compression(string tempPath)
        {
            // Clear the directory first just in case any files are left over from previous failed optimisations
            try
            {
                // Recursive delete, so leftovers from an earlier run do not end up zipped or
                // attached again.
                Directory.Delete(tempPath, true);
            }
            catch { }

            // Make sure the temp path exists
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            this.temppath = tempPath;

            // Create the zip temp path
            this.zippath = tempPath + Path.DirectorySeparatorChar + "zip";
            if (!Directory.Exists(this.zippath))
            {
                Directory.CreateDirectory(this.zippath);
            }

            // Create the save to temp path
            this.saveToPath = tempPath + Path.DirectorySeparatorChar + "attachments";
            if (!Directory.Exists(this.saveToPath))
            {
                Directory.CreateDirectory(this.saveToPath);
            }

            this.cmlTempDir = tempPath + Path.DirectorySeparatorChar + "cml";
            if (!Directory.Exists(this.cmlTempDir))
            {
                Directory.CreateDirectory(this.cmlTempDir);
            }

            this.outputPath = tempPath + Path.DirectorySeparatorChar + "output";
            if (!Directory.Exists(this.outputPath))
            {
                Directory.CreateDirectory(this.outputPath);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns whether optimisation should go ahead. The dialog appears only when some saved
        /// file has a compressible but disabled extension and DontShowQuestion is 0. Answering Yes
        /// enables those extensions and returns true. Answering No returns true except in
        /// OptimiseOnly mode, where it returns true only if some attachment already has an enabled
        /// format. In the zip modes the files can still be zipped, so optimise stays true.
        /// </summary>
        public bool PromptUserIfFilesAreCompressibleButNotEnabled()
        {
            bool optimise = true;

            if (this.compressibleFilesButNotEnabled.Count > 0 && App.Config.GetElementInt("DontShowQuestion", 0) == 0)
            {
                QuestionForm questionForm = new QuestionForm();

                foreach (string file in this.compressibleFilesButNotEnabled)
                {
                    questionForm.AddFile(Path.GetFileName(file));
                }

                if (questionForm.ShowDialog(App.FindEmailWindow(App.emailSubject)) == DialogResult.Yes)
                {
                    foreach (string file in this.compressibleFilesButNotEnabled)
                    {
                        string ext = Path.GetExtension(file);
                        // Path.GetExtension keeps the leading dot, as in ".tif", but the options
                        // list is given the bare "tif".
                        if (ext.StartsWith("."))
                        {
                            ext = ext.Substring(1);
                        }
                        OptionPage.AddFileTypeToCompressList(ext);
                    }
                }
                else
                {
                    // In OptimiseOnly mode, refusing the question may leave nothing to optimise,
                    // so this checks for at least one attachment that is already enabled.
                    if (App.CompressionMode == CompressionMode.OptimiseOnly)
                    {
                        optimise = false;
                        foreach (AttachmentFile aFile in this.attachmentFiles)
                        {
                            if (OptionPage.IsFormatToCompress(Path.GetExtension(aFile.LocalFilename)))
                            {
                                optimise = true;
                                break;
                            }
                        }
                    }
                }

                // The "don't show again" choice is saved after every showing of the dialog,
                // whichever button was pressed.
                App.Config.AddElement("DontShowQuestion", questionForm.DontShowAgain ? "1" : "0");
                App.Config.Save(App.configFileLocation);

                questionForm.Dispose();
            }

            return optimise;
        }

        /// <summary>
        /// Builds the list of CML format groups to enable. Images is always included. Word is added
        /// for any .doc, or for .docx when CommonUtil.IsWord2007Installed is true, and PowerPoint
        /// likewise for .ppt and .pptx. Extensions are lowercased first. Example: "A.JPG" and
        /// "b.pptx" with the PowerPoint check true give [Images, PowerPoint].
        /// </summary>
        public CompressionTypeEnum[] GetCMLCompressionTypes()
        {
            bool useWord = false;
            bool usePowerPoint = false;

            foreach (AttachmentFile aFile in this.attachmentFiles)
            {
                if (Path.GetExtension(aFile.LocalFilename).ToLower() == ".doc")
                {
                    useWord = true;
                }
                else if (Path.GetExtension(aFile.LocalFilename).ToLower() == ".ppt")
                {
                    usePowerPoint = true;
                }
                else if (Path.GetExtension(aFile.LocalFilename).ToLower() == ".docx" && CommonUtil.IsWord2007Installed())
                {
                    useWord = true;
                }
                else if (Path.GetExtension(aFile.LocalFilename).ToLower() == ".pptx" && CommonUtil.IsPowerPoint2007Installed())
                {
                    usePowerPoint = true;
                }
            }

            List<CompressionTypeEnum> compressionTypes = new List<CompressionTypeEnum>();
            compressionTypes.Add(CompressionTypeEnum.Images);
            if (useWord)
            {
                compressionTypes.Add(CompressionTypeEnum.Word);
            }
            if (usePowerPoint)
            {
                compressionTypes.Add(CompressionTypeEnum.PowerPoint);
            }

            return compressionTypes.ToArray();
        }

        /// <summary>
        /// Case-insensitive match against the paths already saved for this message, not against the
        /// disk. Saving uses it to choose a fresh name for duplicate attachment names.
        /// </summary>
        private bool DoesFileExist(string filename)
        {
            foreach (AttachmentFile attachment in this.attachmentFiles)
            {
                if (attachment.LocalFilename.ToLower() == filename.ToLower())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false for anything that is not attached by value, and for attachments whose MAPI
        /// ATTACH_FLAGS has bit 0x4 set, which the code logs as an HTML-embedded image. If reading
        /// the MAPI property fails in any way, the attachment is treated as normal and true is
        /// returned.
        /// </summary>
        private bool IsAttachmentNormal(Outlook.Attachment attachment)
        {
            if (attachment.Type != Outlook.OlAttachmentType.olByValue)
            {
                return false;
            }

            try
            {
                JaltaTia.MAPI.MessageAttachment messageAttachment = null;
                IntPtr ptr = IntPtr.Zero;

                try
                {
                    // GetIUnknownForObject adds a COM reference. The Release in the finally block
                    // balances it whether the flag check returns early or throws.
                    ptr = Marshal.GetIUnknownForObject(attachment.MAPIOBJECT);
                    messageAttachment = new JaltaTia.MAPI.MessageAttachment(ptr);

                    try
                    {
                        // Any failure to read or cast the flags property is swallowed, so the
                        // method falls through to return true.
                        if (((int)messageAttachment.GetProperty(JaltaTia.MAPI.MapiProperty.ATTACH_FLAGS) & 0x00000004) > 0)
                        {
                            App.WriteCompLog("Image embedded in HTML, ignoring");
                            return false;
                        }
                    }
                    catch { }
                }
                catch (Exception e)
                {
                    CommonUtil.LogError(e, "Exception occurred whilst using MAPI library to examine for inline attachment");
                }
                finally
                {
                    if (messageAttachment != null)
                    {
                        messageAttachment.Dispose();
                    }
                    Marshal.Release(ptr);
                }
            }
            catch (Exception e)
            {
                CommonUtil.LogError(e, "Exception occurred whilst using MAPI library to examine for inline attachment");
            }

            return true;
        }

        /// <summary>
        /// Sets the named Boolean property to true on the message's MAPI object, which
        /// IsAlreadyCompressed reads back later. A failure to set the property is swallowed.
        /// Failures to obtain the MAPI object are logged.
        /// </summary>
        public void MarkAsCompressed(Outlook.MailItem mailItem)
        {
            JaltaTia.MAPI.Message message = null;
            IntPtr ptr = IntPtr.Zero;

            try
            {
                // The reference added here is released in the finally block, after the wrapper is
                // disposed.
                ptr = Marshal.GetIUnknownForObject(mailItem.MAPIOBJECT);
                message = new JaltaTia.MAPI.Message(ptr);

                try
                {
                    message.SetNamedProperty(this.compressedGuid, this.compressedId, JaltaTia.MAPI.MapiPropertyType.Boolean, true);
                }
                catch { }
                App.WriteCompLog("Email marked as compressed");
            }
            catch (Exception e)
            {
                CommonUtil.LogError(e, "Exception occurred whilst marking email as compressed");
            }
            finally
            {
                if (message != null)
                {
                    message.Dispose();
                }
                Marshal.Release(ptr);
            }
        }

        /// <summary>
        /// Returns the stored marker value. A missing property, a failed cast or any MAPI error
        /// yields false. The return inside the inner try still runs the finally block, so the
        /// wrapper is disposed and the COM reference released.
        /// </summary>
        public bool IsAlreadyCompressed(Outlook.MailItem mailItem)
        {
            try
            {
                JaltaTia.MAPI.Message message = null;
                IntPtr ptr = IntPtr.Zero;

                try
                {
                    ptr = Marshal.GetIUnknownForObject(mailItem.MAPIOBJECT);
                    message = new JaltaTia.MAPI.Message(ptr);

                    try
                    {
                        return (bool)message.GetNamedProperty(this.compressedGuid, this.compressedId, JaltaTia.MAPI.MapiPropertyType.Boolean);
                    }
                    catch { };
                }
                catch (Exception e)
                {
                    CommonUtil.LogError(e, "Exception occurred whilst checking email is previously compressed");
                }
                finally
                {
                    if (message != null)
                    {
                        message.Dispose();
                    }
                    Marshal.Release(ptr);
                }
            }
            catch (Exception e)
            {
                CommonUtil.LogError(e, "Exception occurred whilst checking email is previously compressed");
            }

            return false;
        }

        /// <summary>
        /// Walks attachments from 1 to Count, because Outlook collections are 1-based, and saves
        /// each usable one under saveToPath. It returns false when cancelled, and otherwise true if
        /// at least one file was saved. A failure on one attachment is logged and the loop moves on
        /// to the next.
        /// </summary>
        public bool SaveAttachmentsToDisk(Outlook.MailItem mailItem)
        {
            // Save all the valid attachments to the save to path
            this.compressibleFilesButNotEnabled.Clear();
            this.attachmentFiles.Clear();
            for (int i = 1; i <= mailItem.Attachments.Count; i++)
            {
                if (this.canceled)
                {
                    return false;
                }

                // Get attachment and make sure its of the correct type
                Outlook.Attachment attachment = null;
                try
                {
                    attachment = mailItem.Attachments[i];
                }
                catch (Exception e)
                {
                    CommonUtil.LogError(e, "Failed to get attachment information: " + i);
                    continue;
                }

                if (attachment != null)
                {
                    try
                    {
                        if (this.IsAttachmentNormal(attachment))
                        {
                            // In OptimiseOnly mode, a file that is neither enabled nor offerable
                            // would only be ignored later, so it is not saved at all.
                            if (App.CompressionMode == CompressionMode.OptimiseOnly &&
                                !OptionPage.IsFormatToCompress(Path.GetExtension(attachment.FileName)) &&
                                !OptionPage.CanCompressButNotInOptions(Path.GetExtension(attachment.FileName)))
                            {
                                continue;
                            }

                            string toPath = this.saveToPath + Path.DirectorySeparatorChar + attachment.FileName;

                            App.WriteCompLog("Saving attachment: " + toPath);

                            // Picks a unique name. Example: if "report.pdf" is taken, it becomes
                            // "report_1.pdf". If that is taken too, j is 2, the last two
                            // characters "_1" are cut from "report_1", and the result is
                            // "report_2.pdf".
                            int j = 1;
                            while (DoesFileExist(toPath))
                            {
                                if (j == 1)
                                {
                                    toPath = this.saveToPath + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(toPath) + "_" + j + Path.GetExtension(toPath);
                                }
                                else
                                {
                                    toPath = this.saveToPath + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(toPath).Substring(0, Path.GetFileNameWithoutExtension(toPath).Length - 2) + "_" + j + Path.GetExtension(toPath);
                                }
                                j++;
                            }

                            if (this.canceled)
                            {
                                return false;
                            }

                            // Save the attachment
                            try
                            {
                                // A failed save skips this attachment without adding it to the
                                // list, so it stays in the message untouched.
                                attachment.SaveAsFile(toPath);
                            }
                            catch
                            {
                                App.WriteCompLog("Failed to save attachment from email: " + Path.GetFileName(attachment.FileName));
                                continue;
                            }

                            if (this.canceled)
                            {
                                return false;
                            }

                            // Add saved file to our list
                            FileInfo info = new FileInfo(toPath);
                            // Records the loop index i. That is the value later queued for
                            // deletion from the message.
                            this.attachmentFiles.Add(new AttachmentFile(toPath, attachment.FileName, i, (int)info.Length));

                            // Find out if this file extension would be compressible
                            string extension = Path.GetExtension(toPath);
                            if (extension.StartsWith("."))
                            {
                                extension = extension.Substring(1);
                            }
                            if (OptionPage.CanCompressButNotInOptions(extension))
                            {
                                this.compressibleFilesButNotEnabled.Add(toPath);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        CommonUtil.LogError(e, "Failed to save attachment from email: " + Path.GetFileName(attachment.FileName));
                        continue;
                    }
                }
            }

            // No saved attachments means there is nothing to process.
            return this.attachmentFiles.Count > 0;
        }

        /// <summary>
        /// Removes the attachments queued by OptimiseFiles. Example: marks [2, 3, 5] are deleted as
        /// 5, 3, 2, so removing 5 leaves positions 2 and 3 unchanged. A failed delete is logged and
        /// the rest go ahead. The list is cleared at the end, so a second call does nothing.
        /// </summary>
        public void DeleteMarkedAttachments(Outlook.MailItem mailItem)
        {
            // The attachments are marked in ascending order, need to remove them in descending order
            // otherwise the indexes get changed and can cause problems - looping through backwards seems to work fine
            this.markedToBeDeletedAttachments.Reverse();

            foreach (int index in this.markedToBeDeletedAttachments)
            {
                try
                {
                    Outlook.Attachment attachment = mailItem.Attachments[index]; ;
                    App.WriteCompLog("Deleting attachment " + attachment.FileName + " from email");
                    attachment.Delete();
                }
                catch (Exception e)
                {
                    CommonUtil.LogError(e, "Failed to delete attachment from email: " + index);
                }
            }

            this.markedToBeDeletedAttachments.Clear();
        }

        /// <summary>
        /// Uploads all the attachments to the passed mail item.
        /// </summary>
        /// <param name="mailItem"></param>
        public void UploadAttachments(Outlook.MailItem mailItem)
        {
            // Attaches every file in the output folder: attachments.zip and its placeholder text
            // files in the zip modes, or the optimised files and summary in OptimiseOnly mode. The
            // position argument is one past the body length, or 1 when Body is null. A failure on
            // one file is logged and the rest are still added.
            foreach (string file in Directory.GetFiles(this.outputPath))
            {
                try
                {
                    mailItem.Attachments.Add(file, Outlook.OlAttachmentType.olByValue, mailItem.Body == null ? 1 : mailItem.Body.Length + 1, Path.GetFileName(file));
                    App.WriteCompLog("Added attachment " + Path.GetFileName(file) + " to email");
                }
                catch (Exception e)
                {
                    CommonUtil.LogError(e, "Failed to upload attachment to email: " + Path.GetFileName(file));
                }
            }
        }

        #endregion

        #region Optimisation/Compression Methods

        /// <summary>
        /// Creates a new CML instance with fixed settings: JPEG-style quality 85, medium quality
        /// for Word and PowerPoint, no recompression and no killing of Office applications. It
        /// enables the format groups held in App.compressionTypes. The two event handlers feed the
        /// per-file progress fraction.
        /// </summary>
        private void InitialiseCML(string cmlTempDir)
        {
            // Set up the CML environment
            CMLInitArgs cmlInit = new CMLInitArgs();
            cmlInit.AllowRecompression = false;
            cmlInit.CompressionFormats = App.compressionTypes;
            cmlInit.EmbedCompressionSummaryInCustomFileStream = false;
            cmlInit.TempDirectory = cmlTempDir;
            cmlInit.ImageCompressionQuality = 85;
            cmlInit.PowerPointCompressionQuality = CompressionQuality.Medium;
            cmlInit.WordCompressionQuality = CompressionQuality.Medium;
            cmlInit.AllowKillOfOfficeApps = false;
            cmlInit.PerformCompressionDebugging = AppBase.GenerateCompressionLog;

            this.cml = new CML.CML();
            this.cml.Initialise(cmlInit);

            // Counted sets the per-file section total; Compressed then reports progress as a
            // fraction of that total.
            this.cml.OnSectionCompressed += new myIntDel(cml_OnSectionCompressed);
            this.cml.OnSectionCounted += new myIntDel(cml_OnSectionCounted);
        }

        /// <summary>
        /// Zips the top-level files of zippath, without recursion, into zipFile. The file filter
        /// ".*" is a regular expression matching any name. OnFileZipped runs once per file and can
        /// stop the run. Any exception is logged and returns false.
        /// </summary>
        private bool CreateZip(string zipFile, string zippath)
        {
            try
            {
                FastZipEvents events = new FastZipEvents();
                events.ProcessFile = new ICSharpCode.SharpZipLib.Core.ProcessFileHandler(OnFileZipped);
                FastZip fastzip = new FastZip(events);
                fastzip.CreateZip(zipFile, zippath, false, ".*");
                App.WriteCompLog("Created attachments.zip");
            }
            catch (Exception e)
            {
                CommonUtil.LogError(e, "Failed to create zip file: " + Path.GetFileName(zipFile));
                return false;
            }

            return true;
        }

        /// <summary>
        /// In the zip modes, writes one placeholder text file into the output folder for each file
        /// in zippath, named by adding ".txt", so "photo.jpg" gets "photo.jpg.txt". It does nothing
        /// when ReplaceZippedAttachments is 0. The summary file is skipped, and a failure on one
        /// placeholder is logged without stopping the others.
        /// </summary>
        private void CreateTextFiles()
        {
            if (App.Config.GetElementInt("ReplaceZippedAttachments", 1) == 0)
            {
                return;
            }

            if (App.CompressionMode == CompressionMode.OptimiseAndZip || App.CompressionMode == CompressionMode.ZipOnly)
            {
                foreach (string file in Directory.GetFiles(this.zippath))
                {
                    try
                    {
                        if (Path.GetFileName(file) == ResultsLogFilename)
                        {
                            continue;
                        }

                        string filename = Path.GetFileName(file) + ".txt";
                        string toFile = this.outputPath + Path.DirectorySeparatorChar + filename;

                        StreamWriter writer = File.CreateText(toFile);

                        Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
                        string version = assem.GetName().Version.ToString(3);

                        string companyToUse = "Sample Vendor, http://www.vendor.example";
                        if (AppBase.LicenseFile != null)
                        {
                            companyToUse = AppBase.LicenseFile.ResellerName + ", " + AppBase.LicenseFile.ResellerWebsite;
                        }

                        writer.WriteLine("------------------------- MailPackIT MO " + version + " ---------------------------");
                        writer.WriteLine();
                        // The wording names attachments.zip, which matches the archive name built
                        // in OptimiseFiles.
                        writer.WriteLine("This file has been optimised by MailPackIT MO. It can now be found in the attachments.zip file which is attached to this email.");
                        writer.WriteLine();
                        writer.WriteLine("For more information about MailPackIT MO please contact " + companyToUse);

                        writer.Close();

                        App.WriteCompLog("Created replacement text file: " + filename);
                    }
                    catch (Exception e)
                    {
                        CommonUtil.LogError(e, "Failed to add create text file for attachment: " + Path.GetFileName(file));
                    }
                }
            }
        }

        /// <summary>
        /// Runs CML from path to cpath when an instance exists. Without one, it copies the file
        /// unchanged and sets IsOriginal, so callers log it as added rather than optimised, and a
        /// copy failure becomes FatalException. Afterwards, any "&lt;path&gt;_complog.txt" left
        /// beside the source is moved into a complog subfolder of the temp path. Errors in that
        /// move are ignored.
        /// </summary>
        private CMLResultArgs OptimiseFile(string path, string cpath)
        {
            App.WriteCompLog("Attempting to optimise file: " + path);
            CMLResultArgs cmlResult = new CMLResultArgs();
            if (this.cml != null)
            {
                cmlResult = this.cml.Process(path, cpath);
            }
            else
            {
                cmlResult.IsOriginal = true;
                cmlResult.OutputFileName = cpath;
                try
                {
                    File.Copy(path, cpath, true);
                }
                catch (Exception e)
                {
                    cmlResult.FatalException = e;
                }
            }

            try
            {
                if (File.Exists(path + "_complog.txt"))
                {
                    string complogPath = this.temppath + Path.DirectorySeparatorChar + "complog";
                    if (!Directory.Exists(complogPath))
                    {
                        Directory.CreateDirectory(complogPath);
                    }
                    string oldPath = path + "_complog.txt";
                    File.Move(oldPath, complogPath + Path.DirectorySeparatorChar + Path.GetFileName(path) + "_complog.txt");
                }
            }
            catch { }

            return cmlResult;
        }

        /// <summary>
        /// Decides what happens to one file, in this order: optimise when the mode allows it and
        /// the format is enabled; ignore packaging formats; copy for zipping in the zip modes;
        /// otherwise ignore. Examples: "scan.jpg", enabled, in OptimiseAndZip mode gives
        /// OptimisedAndZipped; "archive.zip" gives Ignored and stays attached; "notes.txt" in
        /// ZipOnly mode gives Zipped. Any unexpected exception copies the original in the zip
        /// modes, or returns Ignored otherwise.
        /// </summary>
        private FileHandled HandleFile(string path, string cpath, out CMLResultArgs result)
        {
            result = new CMLResultArgs();

            try
            {
                string extension = Path.GetExtension(path);
                if (extension.StartsWith("."))
                {
                    extension = extension.Substring(1);
                }

                // Is it an optimisable format?
                if (App.CompressionMode == CompressionMode.OptimiseAndZip || App.CompressionMode == CompressionMode.OptimiseOnly)
                {
                    if (OptionPage.IsFormatToCompress(extension))
                    {
                        // Optimise it
                        result = this.OptimiseFile(path, cpath);

                        // Cancelled?

                        if (this.canceled || result.IsCanceled)
                        {
                            return FileHandled.Cancelled;
                        }

                        // Did it optimise ok?
                        if (result.FatalException == null)
                        {
                            // Add the file to the zip directory
                            if (App.CompressionMode == CompressionMode.OptimiseAndZip)
                            {
                                return FileHandled.OptimisedAndZipped;
                            }
                            else
                            {
                                return FileHandled.Optimised;
                            }
                        }
                        else
                        {
                            // Log failure
                            CommonUtil.LogError(result.FatalException, "Failed to compress attachment: " + Path.GetFileName(path));
                            App.WriteCompLog("Exception during compression: " + result.FatalException.Message);

                            // Just add the file original file for zipping
                            try
                            {
                                if (App.CompressionMode == CompressionMode.OptimiseAndZip)
                                {
                                    File.Copy(path, cpath, true);
                                }
                            }
                            catch { }
                            // When optimisation fails, the original is still zipped in
                            // OptimiseAndZip mode. In OptimiseOnly mode nothing goes to the output
                            // folder, and the original stays attached, unmarked.
                            return App.CompressionMode == CompressionMode.OptimiseAndZip ? FileHandled.Zipped : FileHandled.Ignored;
                        }
                    }
                }

                // Does the file extension just package multiple files into another (e.g. zip, jar, docx)
                if (App.IsZipFormat(extension))
                {
                    // ignore it
                    return FileHandled.Ignored;
                }

                if (App.CompressionMode == CompressionMode.OptimiseAndZip || App.CompressionMode == CompressionMode.ZipOnly)
                {
                    // Last cancel check before the copy, so a cancelled run stops without staging
                    // more files.
                    if (this.canceled)
                    {
                        return FileHandled.Cancelled;
                    }

                    // Add the file for zipping as-is
                    try
                    {
                        File.Copy(path, cpath, true);
                    }
                    catch { }
                    return FileHandled.Zipped;
                }
                else
                {
                    return FileHandled.Ignored;
                }
            }
            catch (Exception e)
            {
                CommonUtil.LogError(e, "Failed to compress attachment: " + Path.GetFileName(path));
                App.WriteCompLog("Exception when compressing attachment: " + e.Message);

                // Just add the file original file for zipping

                if (App.CompressionMode == CompressionMode.OptimiseAndZip || App.CompressionMode == CompressionMode.ZipOnly)
                {
                    try
                    {
                        File.Copy(path, cpath, true);
                    }
                    catch { }
                    return FileHandled.Zipped;
                }
                else
                {
                    return FileHandled.Ignored;
                }
            }
        }

        /// <summary>
        /// Main processing pass. It creates CML only in the optimising modes. For each attachment
        /// it picks a destination, calls HandleFile, adds the sizes and queues removals. The
        /// finally block always disposes CML and resets the counters, even on cancel or error. It
        /// stops early on cancel, or when a zip mode has nothing staged. Otherwise it writes the
        /// summary, builds attachments.zip in the output folder and adds the placeholders.
        /// </summary>
        public void OptimiseFiles()
        {
            ResultsLog resultsLog = null;
            DateTime startTime = DateTime.Now;
            int oldSize = 0;
            int newSize = 0;

            try
            {
                resultsLog = new ResultsLog();

                // Do the image optimisation if we need to
                if (App.CompressionMode == CompressionMode.OptimiseAndZip || App.CompressionMode == CompressionMode.OptimiseOnly)
                {
                    this.InitialiseCML(this.cmlTempDir);
                }

                // Loop over all the files
                foreach (AttachmentFile attachment in this.attachmentFiles)
                {
                    try
                    {
                        if (this.canceled)
                        {
                            return;
                        }

                        if (App.CompressionMode != CompressionMode.ZipOnly)
                        {
                            // Shows a 1-based position, so the third of five files reads "3 of 5".
                            // ZipOnly mode skips the optimising caption.
                            App.CompressForm.Invoke(new EventHandler(SetGroupBoxString), new object[] { "Optimising Attachments: " + (this.itemNumber + 1) + " of " + this.attachmentFiles.Count, EventArgs.Empty });
                        }

                        // Add to the old size total
                        oldSize += attachment.Size;

                        // In OptimiseOnly mode, results go straight to the output folder to be
                        // attached as they are. Otherwise they go to the zip staging folder.
                        string zippedFilePath = String.Empty;
                        if (App.CompressionMode == CompressionMode.OptimiseOnly)
                        {
                            zippedFilePath = this.outputPath + Path.DirectorySeparatorChar + Path.GetFileName(attachment.LocalFilename);
                        }
                        else
                        {
                            zippedFilePath = this.zippath + Path.DirectorySeparatorChar + Path.GetFileName(attachment.LocalFilename);
                        }

                        // Handle the file and get the updated file path
                        CMLResultArgs cmlResult;
                        FileHandled handleResult = this.HandleFile(attachment.LocalFilename, zippedFilePath, out cmlResult);

                        switch (handleResult)
                        {
                            case FileHandled.OptimisedAndZipped:
                                // The file is logged as plain "Added" when CML failed, returned
                                // the original or left the size unchanged. Otherwise it gets a
                                // line with the reduction figures. In both cases newSize takes the
                                // length CML reported.
                                if (cmlResult.FatalException != null || cmlResult.IsOriginal || cmlResult.NewFileLength == cmlResult.OldFileLength)
                                {
                                    resultsLog.AddFile(cmlResult.OutputFileName);
                                }
                                else
                                {
                                    resultsLog.AddOptimisedFile(cmlResult.OutputFileName, cmlResult);
                                }
                                newSize += (int)cmlResult.NewFileLength;
                                this.markedToBeDeletedAttachments.Add(attachment.Index);
                                break;
                            // Zipped files are marked for removal from the message because their
                            // content now lives in attachments.zip. Ignored files stay attached
                            // and are never marked. Both keep their size in newSize.
                            case FileHandled.Zipped:
                                resultsLog.AddFile(zippedFilePath);
                                newSize += attachment.Size;
                                this.markedToBeDeletedAttachments.Add(attachment.Index);
                                break;
                            case FileHandled.Ignored:
                                App.WriteCompLog("Ignored file: " + Path.GetFileName(attachment.LocalFilename));
                                newSize += attachment.Size;
                                break;
                            case FileHandled.Optimised:
                                if (cmlResult.FatalException != null || cmlResult.IsOriginal || cmlResult.NewFileLength == cmlResult.OldFileLength)
                                {
                                    resultsLog.AddFile(cmlResult.OutputFileName);
                                }
                                else
                                {
                                    resultsLog.AddOptimisedFile(cmlResult.OutputFileName, cmlResult);
                                }
                                newSize += (int)cmlResult.NewFileLength;
                                this.markedToBeDeletedAttachments.Add(attachment.Index);
                                break;
                            case FileHandled.Cancelled:
                                return;
                        }

                        this.currentItemCount = 0;
                        this.itemNumber++;

                        // Each finished file moves the bar by 100, so after the second file the
                        // value is 200. cml_OnSectionCompressed fills in the fraction between
                        // those steps.
                        App.CompressForm.Invoke(new UpdateProgressBarDelegate(this.SetProgressBarValue), new object[] { this.itemNumber * 100, this.itemNumber, this.attachmentFiles.Count });
                    }
                    catch (Exception e)
                    {
                        CommonUtil.LogError(e, "Failed to compress attachment: " + attachment.LocalFilename);
                    }
                }
            }
            finally
            {
                // Runs on every exit from the loop, including the return on cancel, so a later
                // pass starts from zero and never reuses a disposed CML instance.
                this.currentItemCount = this.itemNumber = 0;
                try
                {
                    if (this.cml != null)
                    {
                        this.cml.Dispose();
                    }
                }
                catch
                { }
                finally
                {
                    this.cml = null;
                }
            }

            // In the zip modes an empty staging folder means no file was optimised or copied for
            // zipping, so there is no archive, summary or placeholder to make. This check runs
            // before the summary is written, so it sees only attachment copies.
            if ((App.CompressionMode == CompressionMode.OptimiseAndZip || App.CompressionMode == CompressionMode.ZipOnly) && Directory.GetFiles(this.zippath).Length == 0)
            {
                return;
            }

            if (this.canceled)
            {
                return;
            }

            // Reset the progress bar
            App.CompressForm.Invoke(new UpdateProgressBarDelegate(this.SetProgressBarValue), new object[] { 0, 0, 0 });

            // The zip folder holds at most one file per attachment plus the summary. During
            // zipping, OnFileZipped then counts up from 0 once per file added.
            App.CompressForm.Invoke(new EventHandler(SetProgressBarMaximum), new object[] { this.attachmentFiles.Count + 1, EventArgs.Empty });

            // Restarted so that OnFileZipped counts 1, 2, 3 and so on from zero.
            this.currentItemCount = this.itemNumber = 0;

            // Write the results log
            if (resultsLog != null)
            {
                TimeSpan processingTime = DateTime.Now - startTime;
                // In OptimiseAndZip mode the summary is written into the staging folder and ends
                // up inside the archive. Otherwise it goes to the output folder and is attached
                // directly. ZipOnly mode writes no summary anyway.
                string pathToUse = App.CompressionMode == CompressionMode.OptimiseAndZip ? this.zippath : this.outputPath;
                resultsLog.CreateFile(pathToUse, processingTime, oldSize, newSize);
            }

            // Zip the files if we need to
            if (App.CompressionMode == CompressionMode.OptimiseAndZip || App.CompressionMode == CompressionMode.ZipOnly)
            {
                App.CompressForm.Invoke(new EventHandler(SetGroupBoxString), new object[] { App.CompressFormZipTitle, EventArgs.Empty });

                // The archive is written into the output folder, so UploadAttachments picks it up
                // with the other output files.
                if (!this.CreateZip(this.outputPath + Path.DirectorySeparatorChar + "attachments.zip", this.zippath))
                {
                    // No archive holds the files, so none of them is removed from the message.
                    this.markedToBeDeletedAttachments.Clear();
                    return;
                }

                this.CreateTextFiles();
            }
        }

        /// <summary>
        /// Advances the bar by one for each file FastZip adds. Setting ContinueRunning to false,
        /// when the form is gone or has been cancelled, tells FastZip to stop scanning.
        /// </summary>
        private void OnFileZipped(object sender, ICSharpCode.SharpZipLib.Core.ScanEventArgs e)
        {
            App.CompressForm.Invoke(new UpdateProgressBarDelegate(this.SetProgressBarValue), new object[] { ++this.itemNumber, 0, 0 });
            e.ContinueRunning = App.CompressForm != null && !App.CompressForm.Cancelled;
        }

        #endregion

        #region Form Interaction

        /// <summary>
        /// The caption travels in the sender argument so it can be passed through Invoke using the
        /// standard EventHandler type.
        /// </summary>
        private void SetGroupBoxString(object sender, EventArgs e)
        {
            App.CompressForm.GroupString = (string)sender;
        }

        /// <summary>
        /// The maximum is boxed into the sender argument for the same reason and unboxed here.
        /// </summary>
        private void SetProgressBarMaximum(object sender, EventArgs e)
        {
            App.CompressForm.SetProgressBarMaximum((int)sender);
        }

        /// <summary>
        /// Only progressBarValue is passed on; the count arguments are not used.
        /// </summary>
        private void SetProgressBarValue(int progressBarValue, int attachmentCount, int totalAttachments)
        {
            App.CompressForm.SetProgressBarValue(progressBarValue);
        }

        /// <summary>
        /// Shows the string carried in sender as a message box, with the email window as its owner.
        /// </summary>
        private void DisplayMessageBox(object sender, EventArgs e)
        {
            MessageBox.Show(App.FindEmailWindow(App.emailSubject), (string)sender);
        }

        #endregion

        #region CML

        /// <summary>
        /// Stores the section total for the current file. It is used as the divisor in
        /// cml_OnSectionCompressed.
        /// </summary>
        private void cml_OnSectionCounted(int myInt)
        {
            currentItemCount = myInt;
        }

        /// <summary>
        /// Example: with itemNumber 2, a section total of 4 and cmlCount 1, the value is 200 +
        /// (1/4)*100 = 225. The bar is updated only when both progressValue and cmlCount are above
        /// zero.
        /// </summary>
        private void cml_OnSectionCompressed(int cmlCount)
        {
            int progressValue = itemNumber * 100;
            if (this.currentItemCount > 0 && cmlCount > 0)
            {
                progressValue += (int)(((float)cmlCount / (float)this.currentItemCount) * 100F);
            }

            if (progressValue > 0 && cmlCount > 0)
            {
                App.CompressForm.Invoke(new UpdateProgressBarDelegate(this.SetProgressBarValue), new object[] { progressValue, 0, 0 });
            }
        }

        #endregion

        #region Disposing/Cancelling/Finalising Methods

        /// <summary>
        /// Releases any CML instance still held and clears the field, so calling this again does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (cml != null)
            {
                cml.Dispose();
            }
            cml = null;
        }


        /// <summary>
        /// Only the first call has any effect. It asks a running CML instance to stop and raises
        /// the flag that the saving and optimising loops check between files.
        /// </summary>
        public void Cancel()
        {
            if (!this.canceled)
            {
                if (this.cml != null)
                {
                    this.cml.StopCompression = true;
                }
                this.canceled = true;
            }
        }

        #endregion
    }
}
