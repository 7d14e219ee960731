/*
 * Static helpers shared by the compression tools. They cover product-specific names and
 * registration markers, path, size and string formatting, saving and restoring file dates, shell
 * icons for image lists, error and debug logging, late-bound COM property access, and a
 * non-blocking HTTP stats post. Most methods work alone and keep no state. The only shared state
 * is the compression debug writer, its start time and its on/off flag, guarded by one lock and
 * written to by many file-level methods. StopOptimisation reads back what
 * WriteCompressionStructToStream stores, and GetFileTimeStampInfo and SetFileTimeStampInfo capture
 * and put back a file's three dates. Registration state lives in three places: a registry key, a
 * hidden file in the system directory, and userconfig.xml beside the assembly, which LoadConfigXML
 * creates with defaults on first read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml;
using JaltaTia.CommonLibrary.GUI.Components;
using System.ComponentModel;
using System.Xml.XPath;
using System.Net;
using System.Collections;
using JaltaTia.CommonLibrary.WinAPI;
using JaltaTia.CommonLibrary.WinAPI.NTFS;
using System.Text;
using System.Collections.Generic;
using System.Security.Permissions;
using JaltaTia.CommonLibrary;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Security.Policy;
using JaltaTia.CommonLibrary.GUI.Controls.ProcessList;
using JaltaTia.CommonLibrary.GUI.Util;
using System.Configuration.Install;
using JaltaTia.ICL;
using Microsoft.Win32;

namespace JaltaTia.CommonLibrary
{
    /// <summary>
    /// Common utility methods.
    /// </summary>
    /// 
    [StrongNameIdentityPermission(System.Security.Permissions.SecurityAction.LinkDemand, PublicKey = "00240000048000009400000006020000002400005253413100040000010001002709CE6F2693CF0ACA86EBA8D7F92DF55F94923BBC620BCB365F8478CCA38305A65B21B9ECE9FA023D6746C0829C13F2F3623F5B15AC3473D71FD3518BBC6A2A69F1FE69A35C1CF643D50C575B51CF965C247566D6E3A7654F4901BFF8CE5139EC4BA0DC2DE772E5C0342E27A8B576633455B5D20F13FB9EA63A2E4D30C3F7CB")]
    public partial class CommonUtil
    {
        /// <summary>
        /// Master switch for debug tracing. StartCompressionDebugging, WriteCompressionMsg and
        /// EndCompressionDebugging each do nothing while it is false, so it must be set through
        /// PerformCompressionDebugging before StartCompressionDebugging is called.
        /// </summary>
        private static bool blDoCompressionDebugging = false;
        /// <summary>
        /// Single lock object that serialises every open, write and close on the debug writer
        /// across threads.
        /// </summary>
        private static object myStreamLock = new object();

        /// <summary>
        /// Shared trace writer. It is null until StartCompressionDebugging opens it, and stays null
        /// if that open fails, in which case WriteCompressionMsg skips writing.
        /// </summary>
        private static StreamWriter myCompDebugWriter;
        /// <summary>
        /// Time of day recorded by StartCompressionDebugging; each trace message shows the time
        /// elapsed since then.
        /// </summary>
        private static TimeSpan dtStartTime;

        /// <summary>
        /// Plain holder for a file's three timestamps, filled and applied by the instance methods
        /// GetFileModificationDates and SetFileModificationDates.
        /// </summary>
        public struct FileModificationDates
        {
            public DateTime Created;
            public DateTime Modified;
            public DateTime Accessed;
        }

        /// <summary>
        /// Resolves the display name for the product type the running application was configured
        /// with in AppBase.
        /// </summary>
        public static String GetApplicationName()
        {
            return GetApplicationName(AppBase.AppProductType);
        }
        /// <summary>
        /// Maps each product type to the display name used in log file names and in the document
        /// comment stamp; a type with no case yields an empty string.
        /// </summary>
        public static String GetApplicationName(ProductType ptype)
        {
            switch (ptype)
            {
                case ProductType.ImagePackIT:
                    // The doubled ampersand shows as one '&' in WinForms text that treats '&' as a
                    // mnemonic marker; in other text, such as log file names, it stays doubled.
                    return "Easy Image Compressor && Resizer";
                case ProductType.WordPackIT:
                    return "WordPackIT";
                case ProductType.PointPackIT:
                    return "PointPackIT";
                case ProductType.MailPackIT_MO:
                    return "MailPackIT MO";
                case ProductType.MailPackIT_PST:
                    return "MailPackIT PST";
                case ProductType.MailPackIT_EX:
                    return "MailPackIT EX";
                case ProductType.PackITSuite:
                    return "PackITSuite";
                case ProductType.PackITSuiteAnalyser:
                    return "PackITSuite Analyser"; 
                case ProductType.FSO_Pro:
                    return "File Server Optimiser";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Looks under HKEY_CLASSES_ROOT for the given subkey and counts it as present only if it
        /// also holds a value named "sskey". A missing key, a missing value or any exception such
        /// as denied access all give false.
        /// </summary>
        static bool DoesRegistryKeyExist(string regKeyPath)
        {
            try
            {
                RegistryKey reg = Registry.ClassesRoot.OpenSubKey(regKeyPath);

                if (reg == null)
                {
                    return false;
                }
                // A key left behind without the value is treated the same as no key at all.
                if (reg.GetValue("sskey") == null)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if the program has been run before.
        /// </summary>
        /// <returns></returns>
        public static bool IsFirstRun()
        {
            // First run means neither registration marker exists: the registry key at
            // AppBase.KeyPath and the hidden file for the current product. Either one alone is
            // enough to report an earlier run.
            return (!DoesRegistryKeyExist(AppBase.KeyPath) && !File.Exists(GetHiddenFilename()));
        }

        public static string GetHiddenFilename()
        {
            return GetHiddenFilename(AppBase.AppProductType);
        }

        /// <summary>
        /// Returns the full path of the per-product marker file: the system directory, a fixed
        /// short name per product, and a .dll extension. Product types without a case throw
        /// NotSupportedException, which RemoveHiddenFileAndRegistryKey swallows.
        /// </summary>
        public static string GetHiddenFilename(ProductType pt)
        {
            string name = null;
            switch (pt)
            {
                case ProductType.ImagePackIT: name = "ilkipt"; break;
                case ProductType.WordPackIT: name = "ilkwpt"; break;
                case ProductType.PointPackIT: name = "ilkppt"; break;
                case ProductType.MailPackIT_MO: name = "ilkmptmo"; break;
                case ProductType.MailPackIT_PST: name = "ilkmptpst"; break;
                case ProductType.MailPackIT_EX: name = "ilkmptex"; break;
                case ProductType.PackITSuite: name = "ilkpks"; break;
                case ProductType.PackITSuiteAnalyser: name = "ilkpksa"; break;
                case ProductType.FSO_Pro: name = "ilkfsop"; break;

                default: throw new NotSupportedException();
            }

            return Environment.SystemDirectory + Path.DirectorySeparatorChar + name + ".dll";
        }

        public static string GetKeyPath()
        {
            return GetKeyPath(AppBase.AppProductType);
        }

        /// <summary>
        /// Builds a CLSID-shaped registry path under HKEY_CLASSES_ROOT whose only varying part is a
        /// two-digit index per product; RemoveHiddenFileAndRegistryKey deletes this path. Types
        /// without a case throw NotSupportedException.
        /// </summary>
        public static string GetKeyPath(ProductType pt)
        { 
            string idx = String.Empty;
            switch (pt)
            {
                case ProductType.ImagePackIT: idx = "09"; break;
                case ProductType.WordPackIT: idx = "10"; break;
                case ProductType.PointPackIT: idx = "08"; break;
                case ProductType.MailPackIT_MO: idx = "13"; break;
                case ProductType.MailPackIT_PST: idx = "14"; break;
                case ProductType.FSO_Pro: idx = "15"; break;
                case ProductType.PackITSuite: idx = "11"; break;
                case ProductType.PackITSuiteAnalyser: idx = "12"; break;

                default: throw new NotSupportedException();
            }
            // The index is spliced into the first group, so every product shares the rest of the
            // text inside the braces.
            return "CLSID\\{9F3B7A" +  idx + "-513E-410f-B8F3-6B3350894720}";
        }

        /// <summary>
        /// Reads a whole page into a string. Forward slashes become backslashes first. When the
        /// path is missing, the same path with an "l" appended is tried, so "help.htm" falls back
        /// to "help.html". If neither exists, a plain Exception names the second path.
        /// </summary>
        public static string ReadHTMLFile(string strPathToFile)
        {
            strPathToFile = strPathToFile.Replace("/", "\\");

            if (!File.Exists(strPathToFile))
            {
                strPathToFile = strPathToFile + "l";

                if (!File.Exists(strPathToFile))
                    throw new Exception("Couldnt find file :" + strPathToFile);
            }

            StreamReader myFileStream = File.OpenText(strPathToFile);
            string strBodyText = myFileStream.ReadToEnd();
            myFileStream.Close();

            return strBodyText;
        }


        /// <summary>
        /// Reads the XML file from the string path parameter into a string.
        /// </summary>
        /// <param name="strPathToFile">The file path to the file to read de-serialize</param>
        /// <returns></returns>
        public static string ReadXMLFile(string strPathToFile)
        {
            // Same slash normalisation as ReadHTMLFile but with no fallback name; a missing file
            // throws a plain Exception rather than FileNotFoundException.
            strPathToFile = strPathToFile.Replace("/", "\\");

            if (!File.Exists(strPathToFile))
                throw new Exception("Couldnt find file :" + strPathToFile);

            StreamReader myFileStream = File.OpenText(strPathToFile);
            string strBodyText = myFileStream.ReadToEnd();
            myFileStream.Close();

            return strBodyText;
        }

        /// <summary>
        /// Deletes the file contianed within the the string path parameter
        /// </summary>
        /// <param name="strFilePath">The file path to the files that must be deleted</param>
        public static void DeleteFile(string strFilePath)
        {
            // Deletes only when present. File.Delete throws on a read-only file, so
            // CopyLicenseFileFromMsiPathToInstallPath calls MakeNotReadOnly before deleting.
            if (File.Exists(strFilePath))
                File.Delete(strFilePath);
        }

        /// <summary>
        /// Creates and Deletes a specified temp dir in the windows temp folder.
        /// The temp dir path is contianed within the string parameter "strTempDir"
        /// </summary>
        /// <param name="strTempDir">Temp directory path</param>
        public static void CreateTempDir(string strTempDir)
        {
            // Deleting first means the directory always ends up empty, discarding anything left
            // from an earlier run.
            DeleteTempDir(strTempDir);
            Directory.CreateDirectory(strTempDir);
        }

        /// <summary>
        /// Creates and Deletes a specified temp dir in the windows temp folder.
        /// The temp dir path is contianed within the string parameter "strTempDir"
        /// </summary>
        /// <param name="strTempDir">Temp directory path</param>
        public static void DeleteTempDir(string strTempDir)
        {
            // The recursive delete removes all contents; a missing directory is not an error.
            if (Directory.Exists(strTempDir))
                Directory.Delete(strTempDir, true);
        }

        /// <summary>
        /// Deletes every immediate subfolder of strParentFolder whose name contains strIdent,
        /// compared case-insensitively. Deeper subfolders go only along with a matching parent. An
        /// empty strIdent matches every subfolder.
        /// </summary>
        public static void DeleteAllSubFoldersContainingIdent(string strParentFolder, string strIdent)
        {
            DirectoryInfo di = new DirectoryInfo(strParentFolder);
            DirectoryInfo[] subDirs = di.GetDirectories();

            ArrayList myList = new ArrayList();
            // The loop walks this copy of the GetDirectories result while matching folders are
            // deleted.
            myList.AddRange(subDirs);

            foreach (DirectoryInfo subDir in myList)
            {
                // For example, ident "tmp" matches "Tmp_01" and "oldTMP", and each match is
                // deleted with everything inside it.
                if (subDir.Name.ToLower().IndexOf(strIdent.ToLower()) != -1)
                    subDir.Delete(true);
            }
        }

        /// <summary>
        /// Converts a structure to a byte array
        /// </summary>
        /// <param name="anything">the structure to convert</param>
        /// <returns>a byte array holding the data of the structure</returns>
        public static byte[] RawSerialize(object anything)
        {
            // Marshals a structure into a byte array sized by Marshal.SizeOf, going through a
            // temporary unmanaged buffer that is freed before returning. The byte layout follows
            // the type's marshalling attributes, and RawDeserialize reads the same layout back.
            int rawsize = System.Runtime.InteropServices.Marshal.SizeOf(anything);
            IntPtr rawbuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawsize);
            // fDeleteOld is false because the freshly allocated buffer holds no earlier structure
            // whose references would need releasing.
            System.Runtime.InteropServices.Marshal.StructureToPtr(anything, rawbuffer, false);
            byte[] rawdatas = new byte[rawsize];
            System.Runtime.InteropServices.Marshal.Copy(rawbuffer, rawdatas, 0, rawsize);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(rawbuffer);
            return rawdatas;
        }

        /// <summary>
        /// Converts a byte array to a structure
        /// </summary>
        /// <param name="rawdatas">Raw Data byte array</param>
        /// <param name="anytype">the strucure to convert to</param>
        /// <returns></returns>
        public static object RawDeserialize(byte[] rawdatas, Type anytype)
        {
            // Reverses RawSerialize: it copies exactly SizeOf(anytype) bytes into unmanaged memory
            // and marshals them into a new boxed instance. Shorter input returns null instead of
            // throwing, and any bytes beyond the struct size are ignored.
            int rawsize = System.Runtime.InteropServices.Marshal.SizeOf(anytype);
            if (rawsize > rawdatas.Length) return null;
            IntPtr rawbuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawsize);
            System.Runtime.InteropServices.Marshal.Copy(rawdatas, 0, rawbuffer, rawsize);
            object retobj = System.Runtime.InteropServices.Marshal.PtrToStructure(rawbuffer, anytype);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(rawbuffer);
            return retobj;
        }

        public static long GetFileSizeBytes(string strFilePath)
        {
            // Size in bytes; FileInfo.Length throws FileNotFoundException if the file is absent.
            FileInfo myFileInfo = new FileInfo(strFilePath);
            return myFileInfo.Length;
        }

        /// <summary>
        /// Gets the size of a file specified in the string path returning the size in KB
        /// </summary>
        /// <param name="strFilePath">File path</param>
        /// <returns></returns>
        public static float GetFileSizeKB(string strFilePath)
        {
            FileInfo myFileInfo = new FileInfo(strFilePath);

            // Bytes divided by 1024, rounded to two places only above 1 KB. For example, 2560
            // bytes give 2.5, while 100 bytes keep the unrounded 0.09765625.
            float fltFileSizeKB = ((float)myFileInfo.Length / 1024);

            if (fltFileSizeKB > 1)
                fltFileSizeKB = (float)System.Math.Round(fltFileSizeKB, 2);
            
            return fltFileSizeKB;
        }

        /// <summary>
        /// Gets the size of a file specified in the string path returning the size in MB
        /// </summary>
        /// <param name="strFilePath">File path</param>
        /// <returns></returns>
        public static float GetFileSizeMB(string strFilePath)
        {
            FileInfo myFileInfo = new FileInfo(strFilePath);

            // Bytes divided by 1,048,576 and rounded to two places. Anything that rounds to zero
            // is reported as 0.01, so 1000 bytes (about 0.00095 MB) and an empty file both show
            // 0.01.
            float fltFileSizeMB = ((float)myFileInfo.Length / (1024 * 1024));

            fltFileSizeMB = (float)System.Math.Round(fltFileSizeMB, 2);
            
            if (fltFileSizeMB == 0)
                fltFileSizeMB = 0.01F;

            return fltFileSizeMB;
        }

        /// <summary>
        /// Gets the compression ratio as a percentage
        /// </summary>
        /// <param name="initalSize"></param>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        public static float GetCompressionRatio(float initalSize, float finalSize)
        {
            // Percentage saved. Sizes 200 and 50 give (1 - 0.25) * 100 = 75, and a file that grew
            // from 100 to 120 gives -20. A final size of zero returns the sentinel -1 instead of
            // 100. The units only need to match between the two arguments.
            if (finalSize != 0)
            {
                double dbRatio = (1 - (finalSize / initalSize)) * 100;
                dbRatio = System.Math.Round(dbRatio, 2);

                return (float)dbRatio;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Gets the file path of the application assembly currently running
        /// </summary>
        /// <returns></returns>
        public static string GetApplicationPath()
        {
            // Directory of the executing assembly's code base, converted from a file URI to a
            // local path and ending with a separator, so LoadConfigXML and LogError append file
            // names directly.
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) + Path.DirectorySeparatorChar;
        }

        public static string GetFolderFromFilePath(string strFilePath)
        {
            // Strips the name returned by GetFileNameFromPath from the path, leaving the folder
            // with its trailing separator: "C:\docs\a.doc" gives "C:\docs\".
            string strFileName = GetFileNameFromPath(strFilePath);
            strFilePath = strFilePath.Replace(strFileName, "");

            return strFilePath;
        }

        /// <summary>
        /// Gets the filename from a file path.
        /// </summary>
        /// <param name="strFilePath">File path</param>
        /// <returns></returns>
        public static string GetFileNameFromPath(string strFilePath)
        {
            // Forward slashes count as separators too, and the text after the last backslash is
            // returned. "C:/docs/a.doc" gives "a.doc", and a path ending in a separator gives an
            // empty string.
            strFilePath = strFilePath.Replace("/", "\\");

            string[] aryString = strFilePath.Split("\\".ToCharArray());

            return aryString[aryString.Length - 1];
        }
        /// <summary>
        /// Gets the file extenstion from the file name contained in the string path "strFilePath" 
        /// </summary>
        /// <param name="strFilePath">File path</param>
        /// <returns></returns>
        public static string GetFileExt(string strFilePath)
        {
            // Returns the text after the last dot of the file name, without the dot. "a.tar.gz"
            // gives "gz", and a name with no dot comes back whole. The image list index lookups
            // take extensions in this dot-less form.
            string strFileName = GetFileNameFromPath(strFilePath);

            string[] aryString = strFileName.Split(new Char[] { '.' });

            return aryString[aryString.Length - 1];
        }
        /// <summary>
        /// Returns the name of the file or folder referenced in the string contianed
        /// within the string parameter
        /// </summary>
        /// <param name="strFullPath">file path of file to get name of</param>
        /// <returns></returns>
        public static string GetFileOrFolderName(string strFullPath)
        {
            // Splits on backslashes only, unlike GetFileNameFromPath, so a path written with
            // forward slashes comes back unchanged.
            string[] aryString = strFullPath.Split(new Char[] { '\\' });

            return aryString[aryString.Length - 1];
        }
        /// <summary>
        /// Checks if file a is smaller than file b
        /// </summary>
        /// <param name="strFileA">file a path</param>
        /// <param name="strFileB">file b path</param>
        /// <returns></returns>
        public static bool IsFileSmaller(string strFileA, string strFileB)
        {
            // An empty second path counts as "A is smaller" without touching the disk. Otherwise
            // only a strictly smaller size returns true, so equal sizes give false and a missing
            // file throws from FileInfo.Length.
            if (strFileB.Length == 0)
                return true;

            FileInfo myFileA = new FileInfo(strFileA);
            FileInfo myFileB = new FileInfo(strFileB);

            if (myFileA.Length < myFileB.Length)
                return true;
            else
                return false;
        }

        public static bool HTMLFileExists(string strFilePath)
        {
            // Existence test matching ReadHTMLFile's fallback: true if the path exists or if the
            // path with "l" appended exists.
            if (!File.Exists(strFilePath))
            {
                strFilePath = strFilePath + "l";

                if (!File.Exists(strFilePath))
                    return false;
                else
                    return true;
            }
            else
            {
                return true;
            }
        }

        public static float ConvertKBToMB(float fltKBSize)
        {
            // Same rounding and 0.01 floor as GetFileSizeMB, applied to a KB value: 5 KB gives
            // 0.0049, which rounds to 0 and is reported as 0.01.
            fltKBSize = (fltKBSize / 1024);

            fltKBSize = (float)System.Math.Round(fltKBSize, 2);

            if (fltKBSize == 0)
                fltKBSize = 0.01F;

            return fltKBSize;
        }

        public static float ConvertBytesToMB(long lByteSize)
        {
            // Bytes to MB with two decimals and the same 0.01 floor: 3,670,016 bytes give 3.5.
            float fltKBSize = ((float)lByteSize / (1024 * 1024));

            fltKBSize = (float)System.Math.Round(fltKBSize, 2);

            if (fltKBSize == 0)
                fltKBSize = 0.01F;

            return fltKBSize;
        }

        /// <summary>
        /// Converts a FILETIME structure to a long value
        /// </summary>
        /// <param name="ftTime">FILETIME to convert</param>
        /// <returns></returns>
        public static long ConvertFILETIMEToLong(System.Runtime.InteropServices.ComTypes.FILETIME ftTime)
        {
            // Combines the two 32-bit halves into one 64-bit tick count. The low half is cast to
            // uint so its top bit is not sign-extended: a low part of -1 adds 4294967295 instead
            // of subtracting 1.
            return ((long)ftTime.dwHighDateTime << 32) + (uint)ftTime.dwLowDateTime;
        }

        /// <summary>
        /// Removes the read only attribute of a file, if it is set.
        /// </summary>
        /// <param name="strFilePath">file path</param>
        public static void MakeNotReadOnly(string strFilePath)
        {
            if (File.Exists(strFilePath))
            {
                // Setting Normal replaces every attribute, so hidden, system or archive flags are
                // cleared along with read-only.
                if ((File.GetAttributes(strFilePath) & FileAttributes.ReadOnly) != 0)
                    File.SetAttributes(strFilePath, FileAttributes.Normal);
            }
        }

        /// <summary>
        /// Gets an MachineInfo struct based on the computer and currently logged in user
        /// </summary>
        /// <returns></returns>
        public static MachineInfo GetMachineInfo()
        {
            MachineInfo myMachineInfo = new MachineInfo();

            myMachineInfo.strCompName = Environment.MachineName;
            myMachineInfo.strUser = Environment.UserName;

            // The DNS lookup for the machine's own name can throw when resolution fails, and only
            // the first address returned is kept, which may belong to either address family.
            System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(myMachineInfo.strCompName);
            myMachineInfo.strIPAddress = host.AddressList[0].ToString();

            return myMachineInfo;

        }

        /// <summary>
        /// Gets a struct containing info about the passed in assembly
        /// </summary>
        /// <param name="assemCurrent">assembly to get info from</param>
        /// <returns></returns>
        public static AssemInfo GetAssemblyInfo(Assembly assemCurrent)
        {
            AssemInfo myAssemblyInfo = new AssemInfo();

            myAssemblyInfo.strFullName = assemCurrent.FullName;
            myAssemblyInfo.strName = assemCurrent.GetName().Name;
            myAssemblyInfo.strVersion = assemCurrent.GetName().Version.ToString();
            // EscapedCodeBase is a URI, so it is turned into a local file path before the file
            // system is queried for the date.
            myAssemblyInfo.strLocation = new Uri(assemCurrent.EscapedCodeBase).LocalPath;

            // The build date shown is the assembly file's last write time, so copying or replacing
            // the file changes it.
            DateTime buildDate = File.GetLastWriteTime(myAssemblyInfo.strLocation);
            myAssemblyInfo.strBuildDate = buildDate.ToLongDateString() + " " + File.GetLastWriteTime(myAssemblyInfo.strLocation).ToLongTimeString();

            return myAssemblyInfo;
        }

        /// <summary>
        /// Finds the top level window with the specified caption
        /// </summary>
        /// <param name="strWindowCaption">Caption of the window to find</param>
        /// <returns>The window handle, or IntPtr.Zero if not found</returns>
        public static IntPtr FindWindowFromCaption(string strWindowCaption)
        {
            // A zero parent makes FindWindowEx search top-level windows. Passing the previous hit
            // as the child-after handle walks them one by one until it returns zero.
            IntPtr hWndParent = IntPtr.Zero;
            IntPtr hWnd = IntPtr.Zero;

            do
            {
                hWnd = NativeWIN32.FindWindowEx(hWndParent, hWnd, null, strWindowCaption);

                if (hWnd != IntPtr.Zero)
                {
                    NativeWIN32.STRINGBUFFER sbText;
                    // Re-reads the title into a 256-character buffer and requires an exact match
                    // before returning the handle.
                    NativeWIN32.GetWindowText(hWnd, out sbText, 256);

                    if (sbText.szText == strWindowCaption)
                        return hWnd;
                }
            } while (hWnd != IntPtr.Zero);

            return IntPtr.Zero;
        }

        /// <summary>
        /// Finds all top level windows of the specified window class
        /// </summary>
        /// <param name="strClassName">Window class name</param>
        /// <returns>List of window handles</returns>
        public static ArrayList FindWindowsFromClassName(string strClassName)
        {
            // Collects every top-level window of the class by the same FindWindowEx walk as
            // FindWindowFromCaption. The handles are boxed IntPtr values, and the list is empty
            // when none exist.
            ArrayList aryWindows = new ArrayList();
            IntPtr hWndParent = IntPtr.Zero;
            IntPtr hWnd = IntPtr.Zero;

            do
            {
                hWnd = NativeWIN32.FindWindowEx(hWndParent, hWnd, strClassName, null);

                if (hWnd != IntPtr.Zero)
                    aryWindows.Add(hWnd);
            } while (hWnd != IntPtr.Zero);

            return aryWindows;
        }

        /// <summary>
        /// Asks the user to close Word if it is running, before compression continues
        /// </summary>
        /// <param name="pWindow">Owner window</param>
        /// <param name="strAppName">Caption of the message box</param>
        /// <returns>false if the user chose not to continue</returns>
        public static bool WRDCheckContinueCompression(Form pWindow, string strAppName)
        {
            // Only the first running instance is asked to close, and the user is prompted once.
            // The method returns false only when they answer No; with no instance running it
            // returns true at once.
            Process[] aryProcesses = Process.GetProcessesByName("winword");

            if (aryProcesses.Length > 0)
            {
                DialogResult result = MessageBox.Show(pWindow, "Word is currently running on your system and needs to be closed.  Would you like to close Word and continue compression?", strAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                if (result == DialogResult.Yes)
                {
                    // CloseMainWindow returns false when the process has no main window or the
                    // close message could not be sent; that case falls back to killing the
                    // process.
                    if (!aryProcesses[0].CloseMainWindow())
                        aryProcesses[0].Kill();
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the user to close PowerPoint if it is running, before compression continues
        /// </summary>
        /// <param name="pWindow">Owner window</param>
        /// <param name="strAppName">Caption of the message box</param>
        /// <returns>false if the user chose not to continue</returns>
        public static bool PPTCheckContinueCompression(Form pWindow, string strAppName)
        {
            // Same flow as WRDCheckContinueCompression, applied to PowerPoint processes.
            Process[] aryProcesses = Process.GetProcessesByName("powerpnt");

            if (aryProcesses.Length > 0)
            {
                DialogResult result = MessageBox.Show(pWindow, "PowerPoint is currently running on your system and needs to be closed.  Would you like to close PowerPoint and continue compression?", strAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

                if (result == DialogResult.Yes)
                {
                    if (!aryProcesses[0].CloseMainWindow())
                    {
                        aryProcesses[0].CloseMainWindow();
                        aryProcesses[0].Kill();
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the compression statistics of a file to an alternate data stream of that file
        /// </summary>
        /// <param name="strFilePath">File path</param>
        /// <param name="myFileCompStat">Compression statistics to store</param>
        public static void WriteCompressionStructToStream(string strFilePath, FileCompStat myFileCompStat)
        {
            // Serialises the statistics struct with RawSerialize and writes it into the file's
            // named compression-info stream, creating the stream if needed. StopOptimisation reads
            // it back with the same struct layout. Any failure is only noted in the debug trace.
            try
            {
                FileStreams myFileStreams = new FileStreams(strFilePath);
                // Add returns the stream's position in the collection, which is then used to open
                // it.
                int intStreamIndex = myFileStreams.Add("JaltaTia_CompressionInfo");

                FileStream myStream = myFileStreams[intStreamIndex].Open(FileMode.OpenOrCreate, FileAccess.Write);
                byte[] aryData = RawSerialize(myFileCompStat);

                BinaryWriter myWriter = new BinaryWriter(myStream, Encoding.Default);
                myWriter.Write(aryData);
                myWriter.Close();
                myStream.Close();

                WriteCompressionMsg("\tWriten");
            }
            catch
            {
                WriteCompressionMsg("\tFAILED");
            }
        }

        /// <summary>
        /// Removes the compression statistics stream from a file
        /// </summary>
        /// <param name="strFilePath">File path</param>
        public static void DeleteCompressionInfo(string strFilePath)
        {
            // Removes the compression-info stream so StopOptimisation no longer finds earlier
            // statistics for the file. It deletes by name whenever the file has any streams at
            // all.
            FileStreams myFileStreams = new FileStreams(strFilePath);

            if (myFileStreams.Count > 0)
                myFileStreams["JaltaTia_CompressionInfo"].Delete();
        }

        /// <summary>
        /// Checks whether a file has already been optimised and doesnt need compressing again
        /// </summary>
        /// <param name="strFilePath">File path</param>
        /// <param name="retVal">Receives the stored compression statistics</param>
        /// <param name="strCurrentLibVersion">Version of the currently installed library</param>
        /// <returns>true if the file should be left as it is</returns>
        public static bool StopOptimisation(string strFilePath, ref FileCompStat retVal, string strCurrentLibVersion)
        {
            // Decides whether a file can be skipped. It returns true only if stored statistics
            // exist, the file has not been written since the stored CompressionTime, and the
            // stored library version is not older than strCurrentLibVersion. A missing stream,
            // unreadable data or any exception gives false, meaning compress again. retVal is
            // replaced with the stored statistics once they are read.
            try
            {
                FileStreams myFileStreams = new FileStreams(strFilePath);

                if (myFileStreams.Count > 0)
                {
                    FileStream myStream = myFileStreams["JaltaTia_CompressionInfo"].Open(FileMode.Open, FileAccess.Read);

                    if (myStream != null)
                    {
                        WriteCompressionMsg("\r\n\r\nFile already optimised...");

                        BinaryReader myReader = new BinaryReader(myStream, Encoding.Default);
                        // The incoming retVal is used only for its size here and its type below,
                        // so the caller must pass an instance of the struct type.
                        byte[] aryData = myReader.ReadBytes(Marshal.SizeOf(retVal));
                        myReader.Close();

                        retVal = (FileCompStat)RawDeserialize(aryData, retVal.GetType());
                        myStream.Close();

                        // OLE Automation dates make both times comparable as plain doubles; any
                        // write after the stored compression time forces recompression.
                        double dbCompressionTime = retVal.CompressionTime.ToOADate();
                        double dbLastWriteTime = File.GetLastWriteTime(strFilePath).ToOADate();
                        // Versions are compared part by part as numbers. An empty current version
                        // ranks below any stored one.
                        int intVersionCompare = new Version(retVal.LibVersion).CompareTo(strCurrentLibVersion == "" ? null : new Version(strCurrentLibVersion));

                        if (dbLastWriteTime > dbCompressionTime)
                        {
                            WriteCompressionMsg("\tReCompressing - Modified Since last Optimisation.");
                            return false;
                        }

                        if (intVersionCompare < 0)
                        {
                            WriteCompressionMsg("\tReCompressing - New Library Installed");
                            return false;
                        }

                        WriteCompressionMsg("\tLeaving");
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static FileTimeStampInfo GetFileTimeStampInfo(string strFileName)
        {
            try
            {
                // Captures creation, last access and last write times so SetFileTimeStampInfo can
                // put them back after the file is rewritten. On failure a default struct is
                // returned and the failure is traced.
                FileTimeStampInfo myFileTimeStampInfo = new FileTimeStampInfo();

                FileInfo myInfo = new FileInfo(strFileName);
                myFileTimeStampInfo.dtCreation = myInfo.CreationTime;

                myFileTimeStampInfo.dtLastAccess = myInfo.LastAccessTime;

                myFileTimeStampInfo.dtLastWrite = myInfo.LastWriteTime;

                return myFileTimeStampInfo;
            }
            catch
            {
                WriteCompressionMsg("\tFAILED - GetFileInfo");
                return new FileTimeStampInfo();
            }
        }
        public static void SetFileTimeStampInfo(string strFileName, FileTimeStampInfo fileTimeStampInfo)
        {
            try
            {
                // Creation, access and write times are restored in that order. Any failure is
                // traced and swallowed, so the caller is not told.
                File.SetCreationTime(strFileName, fileTimeStampInfo.dtCreation);
                File.SetLastAccessTime(strFileName, fileTimeStampInfo.dtLastAccess);
                File.SetLastWriteTime(strFileName, fileTimeStampInfo.dtLastWrite);
                
                WriteCompressionMsg("\tSet");
            }
            catch
            {
                WriteCompressionMsg("\tFAILED");
            }
        }

        public static void SetCommentsAndFileTimeStampInfo(string strFileName)
        {
            try
            {
                // Opens the file's OLE document properties through the DSOFile COM component and
                // stamps the summary comment with the product name and current time. The outer
                // catch covers failure to create or open the component. The inner catch covers
                // property access and saving, after which the document is still closed.
                DSOFile.OleDocumentPropertiesClass myOleDoc = new DSOFile.OleDocumentPropertiesClass();
                myOleDoc.Open(strFileName, false, 0);

                try
                {
                    // A comment that already contains "Compressed by" is left as it is, so the
                    // stamp is written at most once per file.
                    if (myOleDoc.SummaryProperties.Comments == null || myOleDoc.SummaryProperties.Comments.IndexOf("Compressed by") == -1)
                    {
                        string strNewComment = "Compressed by " + GetApplicationName() + " on " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                        // When an existing comment longer than one character is present, the new
                        // text starts with a line break.
                        if (myOleDoc.SummaryProperties.Comments != null && myOleDoc.SummaryProperties.Comments.Length > 1)
                            strNewComment = "\r\n" + strNewComment;

                        myOleDoc.SummaryProperties.Comments = strNewComment;

                        myOleDoc.Save();
                        WriteCompressionMsg("\tSet");
                    }
                }
                catch
                {
                    WriteCompressionMsg("\tFAILED - Couldnt Access Comments");
                }
                // Close(false) does not save again; the explicit Save above is what stores the
                // change.
                myOleDoc.Close(false);
            }
            catch
            {
                WriteCompressionMsg("\tFAILED - Not Registered");
            }
        }

        public static string GetAssemblyVersion(Assembly myAssem)
        {
            return myAssem.GetName().Version.ToString();
        }

        public static void SetProcessPriorityLevel(string strProcessName, ProcessPriorityClass enPriorityLevel)
        {
            // Only the first process with the name is changed. With no such process, the index
            // access throws and is traced as a failure. The success message says Idle whatever
            // level was requested.
            Process[] aryCompEngineProcesses = Process.GetProcessesByName(strProcessName);

            try
            {
                if (aryCompEngineProcesses[0].PriorityClass != enPriorityLevel)
                {
                    aryCompEngineProcesses[0].PriorityClass = enPriorityLevel;
                    WriteCompressionMsg("\r\nSet To Idle: " + strProcessName);
                }
            }
            catch
            {
                WriteCompressionMsg("\r\nFailed to set To Idle : " + strProcessName);
            }
        }

        public static string GetProcessPriorityLevel(string strProcessName)
        {
            Process[] aryCompEngineProcesses = Process.GetProcessesByName(strProcessName);
            // Throws IndexOutOfRangeException when no process with that name is running.
            return aryCompEngineProcesses[0].PriorityClass.ToString();
        }

        /// <summary>
        /// Builds an image list with all the graphical image types (jpg, png, tiff, gif, bmp)
        /// </summary>
        /// <param name="myImageList"></param>
        public static void BuildGraphicalImageList(ImageList myImageList)
        {
            // The folder icon goes in first at index 0, followed by the file types in a fixed
            // order, so indexes 1 to 5 match what GetSystemImageListIndex returns for jpg, png,
            // tiff, gif and bmp.
            AddFolderToImageList(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), myImageList);
            AddFileTypeToImageList(".jpg", myImageList);
            AddFileTypeToImageList(".png", myImageList);
            AddFileTypeToImageList(".tiff", myImageList);
            AddFileTypeToImageList(".gif", myImageList);
            AddFileTypeToImageList(".bmp", myImageList);
            AddFileTypeToImageList(".tiff", myImageList);
        }

        public static int GetSystemImageListIndex(string strFileExt)
        {
            // Takes an extension without the dot in any case, so "JPEG" and "jpg" both map to the
            // jpg icon at 1. Unknown extensions return 0, the folder icon.
            switch (strFileExt.ToLower())
            {
                case "jpg":
                case "jpeg":
                    return 1;
                case "png":
                    return 2;
                case "tif":
                case "tiff":
                    return 3;
                case "gif":
                    return 4;
                case "bmp":
                    return 5;
                case "nef":
                    return 6;
            }
            return 0;
        }

        /// <summary>
        /// Counterpart of GetSystemImageListIndex for lists built by BuildPackITSuiteImageList,
        /// which adds the folder icon and then jpg, ppt, doc, pst, pptx and docx, giving positions
        /// 0 to 6. Unknown extensions map to the folder icon at 0.
        /// </summary>
        public static int GetPackITSuiteImageListIndex(string strFileExt)
        {
            switch (strFileExt.ToLower())
            {
                case "jpg":
                case "jpeg":
                    return 1;
                case "ppt":
                    return 2;
                case "doc":
                    return 3;
                case "pst":
                    return 4;
                case "pptx":
                    return 5;
                case "docx":
                    return 6;
            }
            return 0;
        }

        /// <summary>
        /// Builds a PPT only image list
        /// </summary>
        /// <param name="myImageList"></param>
        public static void BuildPPTImageList(ImageList myImageList)
        {
            // Leaves the folder icon at index 0 and the single file-type icon at index 1.
            AddFolderToImageList(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), myImageList);
            AddFileTypeToImageList(".ppt", myImageList);
        }
        /// <summary>
        /// Builds a word only image list
        /// </summary>
        /// <param name="myImageList"></param>
        public static void BuildWordImageList(ImageList myImageList)
        {
            // Same two-entry layout as BuildPPTImageList: folder icon at index 0, document icon at
            // index 1.
            AddFolderToImageList(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), myImageList);
            AddFileTypeToImageList(".doc", myImageList);
        }

        /// <summary>
        /// Builds an image list with the file types of the suite (jpg, ppt, doc, pst, pptx and docx)
        /// </summary>
        /// <param name="myImageList"></param>
        public static void BuildPackITSuiteImageList(ImageList myImageList)
        {
            AddFolderToImageList(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), myImageList);
            AddFileTypeToImageList(".jpg", myImageList);
            AddFileTypeToImageList(".ppt", myImageList);
            AddFileTypeToImageList(".doc", myImageList);
            AddFileTypeToImageList(".pst", myImageList);
            AddFileTypeToImageList(".pptx", myImageList);
            AddFileTypeToImageList(".docx", myImageList);
        }

        /// <summary>
        /// Adds the specified image found in the file path string, to the
        /// specified image list
        /// </summary>
        /// <param name="strFilePath">System Path to image to add to the list</param>
        /// <param name="aryImageList">Image list to add image to</param>
        public static void AddFileTypeToImageList(string strFilePath, ImageList aryImageList)
        {
            // SHGFI_USEFILEATTRIBUTES lets the shell return the icon for a bare extension such as
            // ".jpg" without a real file existing. The icon handle is destroyed only after the
            // image list has been given the icon.
            SHFILEINFO info = new SHFILEINFO();

            try
            {
                Win32.SHGetFileInfo(strFilePath, 0, ref info, (uint)Marshal.SizeOf(info), (uint)(SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON | SHGFI.SHGFI_USEFILEATTRIBUTES));
                Icon myIcon = System.Drawing.Icon.FromHandle(info.hIcon);
                aryImageList.Images.Add(myIcon);
                Win32.DestroyIcon(info.hIcon);
            }
            catch (DllNotFoundException)
            {
                // No shell here: a stock icon keeps the list's indexes in step.
                aryImageList.Images.Add(SystemIcons.Application);
            }
            catch (Exception error)
            {
                string strError = error.StackTrace;
            }
        }
        /// <summary>
        /// Adds the specified folder to the image list found in the file path string, to the
        /// specified image list
        /// </summary>
        /// <param name="strFilePath">System Path to folder to add to the list</param>
        /// <param name="aryImageList">Image list to add image to</param>
        public static void AddFolderToImageList(string strFilePath, ImageList aryImageList)
        {
            // Without SHGFI_USEFILEATTRIBUTES the shell reads the real path, so strFilePath must
            // exist; the Build methods pass the desktop directory.
            SHFILEINFO info = new SHFILEINFO();

            try
            {
                Win32.SHGetFileInfo(strFilePath, 0, ref info, (uint)Marshal.SizeOf(info), (uint)(SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON));
                Icon myIcon = System.Drawing.Icon.FromHandle(info.hIcon);
                aryImageList.Images.Add(myIcon);
                Win32.DestroyIcon(info.hIcon);
            }
            catch (DllNotFoundException)
            {
                // No shell here: a stock icon keeps the list's indexes in step.
                aryImageList.Images.Add(SystemIcons.Application);
            }
            catch (Exception error)
            {
                string strError = error.StackTrace;
            }
        }

        /// <summary>
        /// Adds the icon of the file specified by the strFilePath parameter to the
        /// specified listviewitem
        /// </summary>
        /// <param name="myLVItem">ListView Item to have file added</param>
        /// <param name="strFilePath">System Path to image to add to the listview item</param>
        /// <param name="aryImageList">Image list attached to the listview</param>
        public static void AddLVItemIcon(ListViewItem myLVItem, string strFilePath, ImageList aryImageList)
        {
            // Appends the icon for a real path to the list and points the item at the last image
            // in the list. The shell call sits outside the try block, so only icon creation and
            // the add are guarded.
            SHFILEINFO info = new SHFILEINFO();

            Win32.SHGetFileInfo(strFilePath, 0, ref info, (uint)Marshal.SizeOf(info), (uint)(SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON));

            try
            {
                Icon myIcon = System.Drawing.Icon.FromHandle(info.hIcon);
                aryImageList.Images.Add(myIcon);
                Win32.DestroyIcon(info.hIcon);
            }
            catch (Exception error)
            {
                string strError = error.StackTrace;
            }

            myLVItem.ImageIndex = aryImageList.Images.Count - 1;
        }

        /// <summary>
        /// Adds a treenode icon to an image list based on the string path you pass in
        /// </summary>
        /// <param name="myNode"></param>
        /// <param name="strObjectPath"></param>
        /// <param name="aryImageList"></param>
        public static void AddTVNodeIcon(TreeNode myNode, string strObjectPath, ImageList aryImageList)
        {
            // Tree-node version with no try block, so any failure propagates to the caller. The
            // node uses the new icon both when selected and when not.
            SHFILEINFO info = new SHFILEINFO();

            Win32.SHGetFileInfo(strObjectPath, 0, ref info, (uint)Marshal.SizeOf(info), (uint)(SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON));

            Icon myIcon = System.Drawing.Icon.FromHandle(info.hIcon);
            aryImageList.Images.Add(myIcon);
            Win32.DestroyIcon(info.hIcon);
            myNode.ImageIndex = aryImageList.Images.Count - 1;
            myNode.SelectedImageIndex = myNode.ImageIndex;
        }


        /// <summary>
        /// Adds a custom identifer on the end of the source string.  
        /// You would use this with the remove custom identifier method.
        /// </summary>
        /// <param name="strTargetString">String to add to</param>
        /// <param name="strIdentifer">Identifer to Add</param>
        /// <returns></returns>
        public static string AddCustomIdentiferToString(string strTargetString, string strIdentifer)
        {
            // For example, "report.doc" with "42" gives "report.doc????42!!!!", which
            // RemoveCustomIdentiderFromString turns back into "report.doc".
            strTargetString = strTargetString + "????" + strIdentifer + "!!!!";
            return strTargetString;

        }
        /// <summary>
        /// Removes any idenitifer on the end of the stringf following the convention
        /// "String" + "????" + "Identifer" + "!!!!"
        /// </summary>
        /// <param name="strTargetString">String to get Identifier from</param>
        /// <returns></returns>
        public static string RemoveCustomIdentiderFromString(string strTargetString)
        {
            // Cuts at the first "????", dropping the identifier and the closing "!!!!". A string
            // without the marker is returned unchanged, and a "????" already in the original text
            // is also cut at.
            int intIndexOfIdentifier = strTargetString.IndexOf("????");

            if (intIndexOfIdentifier != -1)
            {
                strTargetString = strTargetString.Substring(0, intIndexOfIdentifier);
            }

            return strTargetString;
        }


        /// <summary>
        /// Formats a ticks string using colons, rather than ticks
        /// </summary>
        /// <param name="time">TimeSpan time to convert to a format string</param>
        /// <returns></returns>
        public static string FormatTimeSpan(TimeSpan time)
        {
            // Only the hours, minutes and seconds components are shown, so days are dropped: 1 day
            // 2 h 3 min 4 s gives "02:03:04".
            return time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
        }

        /// <summary>
        /// Capitalises the first letter of a sr=tring
        /// </summary>
        /// <param name="str">String to capitalise first letter</param>
        /// <returns></returns>
        public static string CapitaliseFirstLetter(string str)
        {
            // Lower-cases the whole string, then upper-cases the first character, so "hELLO wORLD"
            // gives "Hello world". An empty string throws because str[0] does not exist.
            str = str.ToLower();

            string strOne = str[0].ToString();
            strOne = strOne.ToUpper();

            str = str.Remove(0, 1);
            str = str.Insert(0, strOne);

            return str;
        }

        /// <summary>
        /// Gets the number of characters of an input string, specified by the number of chars argument, 
        /// given starting from the right and working left
        /// </summary>
        /// <param name="str">Input string</param>
        /// <param name="intNumberOfChars">Number of characters to take from the input string</param>
        /// <returns></returns>
        public static string GetLastCharactersFromString(string str, int intNumberOfChars)
        {
            string strResult = "";
            // Keeps the last intNumberOfChars characters and prefixes "..." when the string is
            // longer: "abcdefgh" with 3 gives "...fgh", six characters in all. Shorter or
            // equal-length strings come back unchanged.
            if (str.Length > intNumberOfChars)
            {
                strResult = "..." + str.Substring(str.Length - intNumberOfChars, intNumberOfChars);
            }
            else
            {
                strResult = str;
            }

            return strResult;
        }

        /// <summary>
        /// Convert bytes format to string
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string ConvertBytesToString(uint size)
        {
            // The convenience overloads all funnel into the ulong version. Those without a format
            // use two decimals, and the int and Int64 ones among them clamp negatives to zero
            // first.
            return ConvertBytesToString((ulong)size, "0.00");
        }
        public static string ConvertBytesToString(int size)
        {
            if (size < 0)
                size = 0;

            return ConvertBytesToString((ulong)size, "0.00");
        }
        public static string ConvertBytesToString(Int64 size)
        {
            if (size < 0)
                size = 0;

            return ConvertBytesToString((ulong)size, "0.00");
        }
        public static string ConvertBytesToString(ulong size)
        {
            return ConvertBytesToString(size, "0.00");
        }
        public static string ConvertBytesToString(uint size, string format)
        {
            return ConvertBytesToString((ulong)size, format);
        }
        public static string ConvertBytesToString(int size, string format)
        {
            return ConvertBytesToString((ulong)size, format);
        }
        public static string ConvertBytesToString(Int64 size, string format)
        {
            return ConvertBytesToString((ulong)size, format);
        }
        public static string ConvertBytesToString(ulong size, string format)
        {
            // Chooses the largest unit the size reaches, in 1024-based steps: 500 bytes give "0.49
            // KB", 1536 give "1.50 KB" and 1,048,576 give "1.00 MB". GB is 1,073,741,824, which
            // still fits in a uint. Sizes below 1 KB are still shown in KB.
            uint KB = 1024, MB = 1024 * KB, GB = 1024 * MB;
            if (size >= GB)
            {
                float fGbSize = (float)size / GB;
                return fGbSize.ToString(format) + " GB";
            }
            else if (size >= MB)
            {
                float fMbSize = (float)size / MB;
                return fMbSize.ToString(format) + " MB";
            }
            else
            {
                float fKbSize = (float)size / KB;
                return fKbSize.ToString(format) + " KB";
            }
        }

        /// <summary>
        /// Convert DateTime to string (return string with DateTimePicker's format)
        /// </summary>
        /// <param name="myDt"></param>
        /// <returns></returns>
        public static string ConvertDateTimeToString(DateTime myDt)
        {
            // DateTime.MinValue marks a missing date and is shown as "N/A"; other values show the
            // short time before the short date.
            if (myDt == DateTime.MinValue)
                return "N/A";

            return myDt.ToShortTimeString() + " " + myDt.ToShortDateString();
        }

        public static string BuildOutString(string strImageOutFolder, ImageType myImageType, int ImageCount)
        {
            // Builds a numbered output path in the folder, with a marker for each JPEG variant and
            // a matching extension. Folder "C:\out" with JPEG and 3 gives
            // "C:\out\ImageOut_Orig3.Jpg"; with BMP and 3 it gives "C:\out\ImageOut3.Bmp". Any
            // other image type returns the template with its {0} and {1} placeholders unfilled.
            string strPath = strImageOutFolder + "\\ImageOut{0}.{1}";
            switch (myImageType)
            {
                case ImageType.BMP:
                    strPath = String.Format(strPath, ImageCount.ToString(), "Bmp");
                    break;
                case ImageType.JPEG:
                    strPath = String.Format(strPath, "_Orig" + ImageCount.ToString(), "Jpg");
                    break;
                case ImageType.CompressedJPEG:
                    strPath = String.Format(strPath, "_Comp" + ImageCount.ToString(), "Jpg");
                    break;
                case ImageType.MaxCompJPEG:
                    strPath = String.Format(strPath, "_MaxComp" + ImageCount.ToString(), "Jpg");
                    break;
                case ImageType.PNG:
                    strPath = String.Format(strPath, ImageCount.ToString(), "Png");
                    break;
                case ImageType.GIF:
                    strPath = String.Format(strPath, ImageCount.ToString(), "Gif");
                    break;
            }

            return strPath;
        }

        public static string BuildOutBackGroundString(string strImageOutFolder, ImageType myImageType, int ImageCount)
        {
            // Same scheme as BuildOutString with a "BackOut" prefix, so background and foreground
            // images with the same count get different names.
            string strPath = strImageOutFolder + "\\BackOut{0}.{1}";
            switch (myImageType)
            {
                case ImageType.BMP:
                    strPath = String.Format(strPath, ImageCount.ToString(), "Bmp");
                    break;
                case ImageType.JPEG:
                    strPath = String.Format(strPath, "_Orig" + ImageCount.ToString(), "Jpg");
                    break;
                case ImageType.CompressedJPEG:
                    strPath = String.Format(strPath, "_Comp" + ImageCount.ToString(), "Jpg");
                    break;
                case ImageType.MaxCompJPEG:
                    strPath = String.Format(strPath, "_MaxComp" + ImageCount.ToString(), "Jpg");
                    break;
                case ImageType.PNG:
                    strPath = String.Format(strPath, ImageCount.ToString(), "Png");
                    break;
                case ImageType.GIF:
                    strPath = String.Format(strPath, ImageCount.ToString(), "Gif");
                    break;
            }

            return strPath;
        }

        /// <summary>
        /// Returns the path to use for compression logging.  This @ will always
        /// return the same path, and will also check the path exists, if it doesnt
        /// the directory structure will be build.
        /// </summary>
        /// <returns></returns>
        public static string GetCompressionLogPath()
        {
            // Creates the log folder under the application directory if it is missing. The file is
            // then named after the product with a yyyyMMdd stamp, so each calendar day gets its
            // own log and repeated calls on one day return the same path.
            string strPath = GetApplicationPath() + "\\log\\Compression\\";

            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }

            strPath = strPath + GetApplicationName() + "_complog_" + DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".log";

            return strPath;
        }

        /// <summary>
        /// Writes an entry to strLogDir + strLogFileName, so strLogDir must end with a separator.
        /// The folder is created and the file created or appended as needed. With an exception the
        /// entry is a framed block; with null only a timestamped details line is written. Any
        /// failure while logging shows a message box instead of throwing.
        /// </summary>
        public static void LogError(Exception Exp, string strDetails, string strLogDir, string strLogFileName)
        {
            try
            {
                string strTimeStamp = DateTime.UtcNow.ToLocalTime().ToString();

                StreamWriter fileWriter = null;

                if (!Directory.Exists(strLogDir))
                    Directory.CreateDirectory(strLogDir);

                string strPath = strLogDir + strLogFileName;

                if (!File.Exists(strPath))
                {
                    fileWriter = File.CreateText(strPath);
                }
                else
                {
                    fileWriter = File.AppendText(strPath);
                }

                if (Exp != null)
                {
                    //Save Errors Using the innner exception, as these are the ones that have the detailed information about the error.

                    string exceptionName = Exp.GetType().Name;
                    string exceptionMessage = Exp.Message;
                    string exceptionStackTrace = "";
                    string strErrorCode = "";
                    // When an inner exception exists, its type name is reported, its message is
                    // appended after the outer one, and its stack trace is written before the
                    // outer stack trace.
                    if (Exp.InnerException != null)
                    {
                        exceptionName = Exp.InnerException.GetType().Name;
                        exceptionStackTrace += Exp.InnerException.StackTrace + "\r\n";
                        exceptionMessage += "\r\nError : " + Exp.InnerException.Message;
                    }
                    // Engine exceptions add " - Error#" and their error code right after the
                    // timestamp.
                    if (Exp is CompEngineUtil.CEngineException)
                    {
                        strErrorCode = " - Error#" + ((CompEngineUtil.CEngineException)Exp).ErrorCode;
                    }
                    exceptionStackTrace += Exp.StackTrace;

                    // A non-empty detail string is joined to the message with " : "; an empty one
                    // leaves just the message.
                    if (strDetails != "")
                        strDetails += " : ";

                    string strExpText = strDetails + exceptionMessage;

                    fileWriter.WriteLine("----------------------------------------------------");
                    fileWriter.WriteLine(strTimeStamp + strErrorCode + " - " + exceptionName);
                    fileWriter.WriteLine(strExpText);
                    fileWriter.WriteLine("-----------------------");
                    fileWriter.WriteLine(exceptionStackTrace);
                    fileWriter.WriteLine();


                }
                else
                {
                    fileWriter.WriteLine(strTimeStamp + " - " + strDetails);
                }

                fileWriter.Close();
            }
            catch
            {
                MessageBox.Show(null,"An error has occured when attempting to write to the log.","Error");
            }
        }

        /// <summary>
        /// Logs an error to the error log specified in the Exception object EXP.
        /// Also takes the string parameter "strDetails", for details about the error or what was doing at the time.
        /// </summary>
        /// <param name="Exp">Exception to log</param>
        /// <param name="strDetails">Error detail string.  If blank then only the error will be logged</param>
        public static void LogError(Exception Exp, string strDetails)
        {
            // Default target is a "Log" folder beside the assembly, file ErrorLog.txt.
            string strLogDir = GetApplicationPath() + "Log" + Path.DirectorySeparatorChar;

            string strLogFileName = "ErrorLog.txt";

            LogError(Exp, strDetails, strLogDir, strLogFileName);
        }

        public static void LogError(Exception Exp, string strLogDir, string strLogFileName)
        {
            // Logs the exception with empty detail text to the given folder and file.
            LogError(Exp, "", strLogDir, strLogFileName);
        }

        /// <summary>
        /// Returns the registration data object containing the current registration information for the user.
        /// </summary>
        /// <returns></returns>
        public static RegData GetRegistrationData()
        {
            // Reads the regdata element of userconfig.xml via LoadConfigXML, which creates the
            // file if it does not exist, so a first call writes to disk. A document missing any of
            // the expected nodes throws NullReferenceException.
            RegData myRegData = new RegData();

            XmlDocument xd = LoadConfigXML();
            XmlNode regdataNode = xd.SelectSingleNode("/userconfig/regdata");

            string sent = regdataNode.Attributes["sent"].Value;
            // Only the exact lower-case text "true" counts as sent; SetRegistrationData writes
            // lower-case, so the value round-trips.
            myRegData.blSent = (sent == "true");

            myRegData.strCompany = xd.SelectSingleNode("/userconfig/regdata/company").InnerText;
            myRegData.strName = xd.SelectSingleNode("/userconfig/regdata/name").InnerText;
            myRegData.strEmail = xd.SelectSingleNode("/userconfig/regdata/email").InnerText;

            return myRegData;
        }

        /// <summary>
        /// Sets the registration data object containing the current registration information for the user.
        /// </summary>
        /// <param name="myRegData"></param>
        public static void SetRegistrationData(RegData myRegData)
        {
            // Loads or creates the document, overwrites the sent attribute and the three text
            // nodes, then saves the whole file; other content in the document is kept.
            XmlDocument xd = LoadConfigXML();

            XmlNode regdataNode = xd.SelectSingleNode("/userconfig/regdata");
            regdataNode.Attributes["sent"].Value = myRegData.blSent.ToString().ToLower();

            XmlNode regdataCompanyNode = xd.SelectSingleNode("/userconfig/regdata/company");
            regdataCompanyNode.InnerText = myRegData.strCompany;
            XmlNode regdataNameNode = xd.SelectSingleNode("/userconfig/regdata/name");
            regdataNameNode.InnerText = myRegData.strName;
            XmlNode regdataEmailNode = xd.SelectSingleNode("/userconfig/regdata/email");
            regdataEmailNode.InnerText = myRegData.strEmail;

            SaveConfigXML(xd);
        }

        /// <summary>
        /// Removes the Hidden File and Registry Key that stores registration information
        /// </summary>
        public static void RemoveHiddenFileAndRegistryKey()
        {
            RemoveHiddenFileAndRegistryKey(AppBase.AppProductType);
        }

        /// <summary>
        /// Removes both registration markers for the given product. Each removal has its own empty
        /// catch, so a failure in one does not stop the other. That includes NotSupportedException
        /// for a product without a case.
        /// </summary>
        public static void RemoveHiddenFileAndRegistryKey(ProductType pt)
        {
            try
            {
                File.Delete(GetHiddenFilename(pt));
            }
            catch
            {
            }

            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(GetKeyPath(pt));
            }
            catch
            {
            }
        }
        #region Boost Stats

        /// <summary>
        /// Posts key/value pairs to a fixed stats endpoint without blocking. It starts the request
        /// stream asynchronously, then chains OnGetRequestStreamCallback,
        /// OnRequestStreamWriteCallback and OnAsyncCallback. finishedDelegate receives true with
        /// state when a response arrives and false when any async step fails; it may run on a
        /// thread-pool thread rather than the caller's.
        /// </summary>
        public static void SendHTTPRequestToBeast(Dictionary<string, string> keys, myBoolObjectDel finishedDelegate, object state)
        {
            try
            {
                string postData = "data=";
                foreach (string key in keys.Keys)
                {
                    // Each key and value is ASCII-encoded and then Base64-encoded, joined by "-"
                    // and ended with ";", so key "a" with value "b" adds "YQ==-Yg==;". ASCII
                    // encoding turns non-ASCII characters into '?'.
                    postData += Convert.ToBase64String(Encoding.ASCII.GetBytes(key)) + "-" + Convert.ToBase64String(Encoding.ASCII.GetBytes(keys[key])) + ";";
                }

                byte[] byte1 = System.Text.Encoding.ASCII.GetBytes(postData);

                // Prepare web request...
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create("http://stats.example:8080/submit.php");
                myHttpWebRequest.Method = "POST";
                myHttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                myHttpWebRequest.ContentLength = byte1.Length;
                System.Net.HttpWebRequest request = myHttpWebRequest;

                // The async state is an array holding the body bytes and a nested array of
                // request, delegate and caller state. Every callback unpacks it by position, so
                // that order must stay fixed.
                request.BeginGetRequestStream(new AsyncCallback(OnGetRequestStreamCallback), new object[] { byte1, new object[] { request, finishedDelegate, state } });

            }
            catch (Exception ex)
            {
                // Errors raised before the first async step are only logged, and finishedDelegate
                // is not called in that case.
                LogError(ex, "Error attempting to sent HTTP request");
            }
        }

        private static void OnGetRequestStreamCallback(IAsyncResult ar)
        {
            byte[] byte1 = (byte[])((object[])ar.AsyncState)[0];
            object[] parms = (object[])((object[])ar.AsyncState)[1];
            HttpWebRequest r = (HttpWebRequest)parms[0];
            myBoolObjectDel finishedDelegate  = (myBoolObjectDel)parms[1];
            object state = parms[2];

            try
            {
                // Ends the stream request and starts writing the whole body; the nested parameter
                // array is passed on unchanged.
                Stream requestStream = r.EndGetRequestStream(ar);
                requestStream.BeginWrite(byte1, 0, byte1.Length, new AsyncCallback(OnRequestStreamWriteCallback), new object[] { requestStream, parms });
            }
            catch
            {
                finishedDelegate(false, state);
            }
        }

        private static void OnRequestStreamWriteCallback(IAsyncResult ar)
        {
            Stream s = (Stream)((object[])ar.AsyncState)[0];
            object[] parms = (object[])((object[])ar.AsyncState)[1];
            HttpWebRequest r = (HttpWebRequest)parms[0];
            myBoolObjectDel finishedDelegate = (myBoolObjectDel)parms[1];
            object state = parms[2];

            try
            {
                // Completes the write, then asks for the response, passing only the nested array
                // that OnAsyncCallback unpacks directly.
                s.EndWrite(ar);
                r.BeginGetResponse(new AsyncCallback(OnAsyncCallback), parms);
            }
            catch
            {
                finishedDelegate(false, state);
            }
        }

        private static void OnAsyncCallback(IAsyncResult ar)
        {
            HttpWebRequest r = (HttpWebRequest)((object[])ar.AsyncState)[0];
            myBoolObjectDel finishedDelegate = (myBoolObjectDel)((object[])ar.AsyncState)[1];
            object state = ((object[])ar.AsyncState)[2];

            try
            {
                // The response body is never read; getting a response without an exception counts
                // as success. A non-success HTTP status makes EndGetResponse throw a WebException,
                // which reports false.
                WebResponse res = r.EndGetResponse(ar);
                
                res.Close();
                finishedDelegate(true, state);
            }
            catch
            {
                finishedDelegate(false, state);
            }
        }
        #endregion


        #region User Configuration for Registration

        /// <summary>
        /// Loads userconfig.xml from the application directory. If the file is missing, a default
        /// document is built and written to disk before being returned. It holds a Windows-1252
        /// declaration and a userconfig root with a regdata element, which has sent="true" and
        /// empty company, name and email.
        /// </summary>
        private static XmlDocument LoadConfigXML()
        {
            string strPath = CommonUtil.GetApplicationPath() + "userconfig.xml";
            XmlDocument xd = new XmlDocument();

            if (File.Exists(strPath))
            {
                XmlTextReader textReader = new XmlTextReader(strPath); //Create an xmltextreader instance
                // A null resolver stops the reader from fetching external DTDs or entities while
                // loading.
                textReader.XmlResolver = null;

                // Format the XML document to make all the elements seperate lines
                xd.Load(textReader);
                textReader.Close();
            }
            else
            {
                XmlDeclaration xmldecl = xd.CreateXmlDeclaration("1.0", "Windows-1252", "yes");
                xd.AppendChild(xmldecl);

                XmlNode AnonymousNode = xd.CreateNode(XmlNodeType.Element, "userconfig", null);
                XmlNode mydata = xd.CreateNode(XmlNodeType.Element, "regdata", null);

                XmlAttribute issent = xd.CreateAttribute("sent");
                issent.Value = "true";
                mydata.Attributes.Append(issent);

                XmlNode mycompanydata = xd.CreateNode(XmlNodeType.Element, "company", null);
                mycompanydata.InnerText = "";
                mydata.AppendChild(mycompanydata);

                XmlNode mynamedata = xd.CreateNode(XmlNodeType.Element, "name", null);
                mynamedata.InnerText = "";
                mydata.AppendChild(mynamedata);

                XmlNode myemaildata = xd.CreateNode(XmlNodeType.Element, "email", null);
                myemaildata.InnerText = "";
                mydata.AppendChild(myemaildata);

                AnonymousNode.AppendChild(mydata);

                xd.AppendChild(AnonymousNode);

                // Written with the system default code page, the same encoding SaveConfigXML uses.
                XmlTextWriter xmlw = new XmlTextWriter(strPath, System.Text.Encoding.Default);
                xd.Save(xmlw); //Save the document to a file.
                xmlw.Close();
            }

            return xd;
        }

        private static void SaveConfigXML(XmlDocument myDoc)
        {
            // Overwrites userconfig.xml with the whole document, using the same encoding as
            // LoadConfigXML.
            string strPath = CommonUtil.GetApplicationPath() + "userconfig.xml";

            XmlTextWriter xmlw = new XmlTextWriter(strPath, System.Text.Encoding.Default);
            myDoc.Save(xmlw); //Save the document to a file.
            xmlw.Close();
        }
        #endregion

        #region Compression Debugging
        /// <summary>
        /// Set this before StartCompressionDebugging. Turning it on later leaves no writer open,
        /// and turning it off before EndCompressionDebugging makes that method skip closing the
        /// writer.
        /// </summary>
        public static bool PerformCompressionDebugging
        {
            get { return blDoCompressionDebugging; }
            set { blDoCompressionDebugging = value; }
        }

        public static void StartCompressionDebugging(string strCompDebugPath)
        {
            if (blDoCompressionDebugging)
            {
                lock (myStreamLock)
                {
                    try
                    {
                        // The start time is reset under the lock so later timings are measured
                        // from this call.
                        dtStartTime = DateTime.Now.TimeOfDay;
                        // Cleared first so that, if creating the file fails, WriteCompressionMsg
                        // sees null and writes nothing.
                        myCompDebugWriter = null;

                        if (!Directory.Exists(Path.GetDirectoryName(strCompDebugPath)))
                            Directory.CreateDirectory(Path.GetDirectoryName(strCompDebugPath));

                        // CreateText overwrites any existing trace file at this path.
                        myCompDebugWriter = File.CreateText(strCompDebugPath);
                    }
                    catch (Exception error)
                    {
                        LogError(error, "Error Opening Writer");
                    }
                }
            }
        }

        public static void WriteCompressionMsg(string strMessage)
        {
            if (blDoCompressionDebugging && (myCompDebugWriter != null))
            {
                // Messages are written without a trailing newline; callers put "\r\n" or "\t" in
                // the text to lay out the trace.
                StreamWriter sw = myCompDebugWriter;
                lock (myStreamLock)
                {
                    try
                    {
                        TimeSpan ts = DateTime.Now.TimeOfDay.Subtract(dtStartTime);

                        // Elapsed time is shown unpadded as minutes:seconds:milliseconds, so 1 min
                        // 5 s 30 ms prints " (1:5:30)". Hours are dropped.
                        string strTimeFormat = string.Format(" ({0}:{1}:{2})", ts.Minutes, ts.Seconds, ts.Milliseconds);
                        sw.Write(strMessage + strTimeFormat);
                        // Flushing each message keeps the trace on disk up to the last call, even
                        // if EndCompressionDebugging is never reached.
                        sw.Flush();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public static void EndCompressionDebugging()
        {
            if (blDoCompressionDebugging)
            {
                lock (myStreamLock)
                {
                    try
                    {
                        // Closing leaves the field assigned, and WriteCompressionMsg's empty catch
                        // absorbs any later writes to the closed writer.
                        if (myCompDebugWriter != null)
                            myCompDebugWriter.Close();
                    }
                    catch (Exception error)
                    {
                        LogError(error, "Error CLosing Writer");
                    }
                }
            }
        }
        #endregion

        #region COM Object Property Access (PPT)
        public static void AddCustomProperty(object pptCustomProps, object objType, string strIndex, string strValue)
        {
            // Adds a custom document property by late binding on a DocumentProperties-style COM
            // collection. The arguments go in the order name, link-to-content (false), property
            // type, value.
            object[] CArgs ={ strIndex, false, objType, strValue };

            pptCustomProps.GetType().InvokeMember("Add",
                                                   BindingFlags.InvokeMethod,
                                                   null, pptCustomProps, CArgs);
        }

        public static string GetCustomProperty(object pptCustomProps, string strIndex)
        {
            object objCustomProp;
            string strCustomValue;

            try
            {
                // Reads Item(name) and then its Value by reflection; a missing name surfaces as
                // TargetInvocationException from InvokeMember.
                objCustomProp = pptCustomProps.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, pptCustomProps, new[] { strIndex });
                strCustomValue = objCustomProp.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, objCustomProp, new object[] { }).ToString();
            }
            catch (TargetInvocationException)
            {
                // No property with this name found, it has never been set.
                strCustomValue = "";
            }
            return strCustomValue;
        }

        public static void SetCustomProperty(object pptCustomProps, string strIndex, string strValue)
        {
            object objCustomProp;
            // Unlike GetCustomProperty there is no catch here, so a name that does not exist
            // throws TargetInvocationException; AddCustomProperty creates the property first.
            objCustomProp = pptCustomProps.GetType().InvokeMember(
                "Item", BindingFlags.GetProperty,
                null, pptCustomProps, new[] { strIndex });

            objCustomProp.GetType().InvokeMember(
                "Value", BindingFlags.SetProperty,
                null, objCustomProp, new object[] { strValue });
        }
        #endregion


        public static object GetPropertyFromObject(object objToInvokeMemberOf, string strMemberName)
        {
            try
            {
                // Any failure, including a missing member, returns null, so callers cannot tell
                // that apart from a property whose value is null.
                return objToInvokeMemberOf.GetType().InvokeMember(strMemberName, BindingFlags.GetProperty,
                   null, objToInvokeMemberOf, null);
            }
            catch
            {
                return null;
            }
        }

        public static object InvokeMethodOnObject(object objToInvokeMethodOf, string strMethodName)
        {
            // Calls a parameterless method by name; exceptions thrown by that method propagate
            // wrapped in TargetInvocationException.
            return objToInvokeMethodOf.GetType().InvokeMember(strMethodName, BindingFlags.InvokeMethod,
               null, objToInvokeMethodOf, null);
        }

        /// <summary>
        /// Displays a dialog box prompting the user to close the applications specified.
        /// </summary>
        /// <param name="compTypes">The applications to check if open.</param>
        public static DialogResult PromptUserToCloseApplications(CompressionTypeEnum[] compTypes)
        {
            // Shows the ProcessList dialog only when AreApplicationsOpen finds windowed instances;
            // otherwise it returns OK without showing anything. Instances without a window are
            // killed during that check.
            List<string> retVal = AreApplicationsOpen(compTypes);
            DialogResult result = DialogResult.OK;

            if (retVal.Count > 0)
            {
                ProcessList processList = new ProcessList(compTypes);
                result = processList.ShowDialog();
            }
            return result;
        }
        
        /// <summary>
        /// Checks if the selected applications are open.
        /// </summary>
        /// <param name="compTypes">Applications to check for</param>
        /// <returns></returns>
        public static List<string> AreApplicationsOpen(CompressionTypeEnum[] compTypes)
        {
            // For each requested type, running processes with an empty main window title are
            // killed and the titles of the others are collected. Per-process errors, such as
            // denied access or a process that has already exited, are ignored. An empty list means
            // nothing visible is open.
            List<string> openfiles = new List<string>();

            foreach (CompressionTypeEnum ct in compTypes)
            {
                if (ct == CompressionTypeEnum.PowerPoint)
                {
                    Process[] processes = Process.GetProcessesByName("powerpnt");
                    foreach (Process process in processes)
                    {  
                        try
                        {
                            string title = process.MainWindowTitle.Trim();
                            if (title == string.Empty)
                            {
                                process.Kill();
                            }
                            else
                            {
                                openfiles.Add(title);
                            }
                        }
                        catch { }
                    }
                }
                else if (ct == CompressionTypeEnum.Word)
                {
                    Process[] processes = Process.GetProcessesByName("winword");
                    foreach (Process process in processes)
                    {
                        try
                        {
                            string title = process.MainWindowTitle.Trim();
                            if (title == string.Empty)
                            {
                                process.Kill();
                            }
                            else
                            {
                                openfiles.Add(title);
                            }
                        }
                        catch { }
                    }
                }
            }
            return openfiles;
        }

        public FileModificationDates GetFileModificationDates(string filename)
        {
            // Instance method, unlike the rest of the class, so it needs a CommonUtil object.
            // Missing files or denied access throw straight to the caller instead of being traced.
            FileModificationDates dates;
            dates.Created = File.GetCreationTime(filename);
            dates.Modified = File.GetLastWriteTime(filename);
            dates.Accessed = File.GetLastAccessTime(filename);
            return dates;
        }

        public void SetFileModificationDates(string filename, FileModificationDates dates)
        {
            // Sets creation, access and then write time, the same order SetFileTimeStampInfo uses.
            File.SetCreationTime(filename, dates.Created);
            File.SetLastAccessTime(filename, dates.Accessed);
            File.SetLastWriteTime(filename, dates.Modified);
        }

        #region HTML
        private static void EmbedStyleSheet(StreamWriter sw)
        {
            // Writes a fixed inline CSS block inside an HTML comment; WriteHtmlHeader calls it so
            // generated reports carry their own styles.
            sw.WriteLine("<STYLE TYPE=\"text/css\">");
            sw.WriteLine("<!--");
            sw.WriteLine("body { background-color: #FFFFFF; }");
            sw.WriteLine("h1{font-family: Verdana, Arial, Helvetica, sans-serif;font-size:18px;font-weight:bold;color:#265784; }");
            sw.WriteLine("h2{font-family: Verdana, Arial, Helvetica, sans-serif;font-size:11px;font-weight:bold;color:#3F8CFF;}");
            sw.WriteLine("h3{font-family: Verdana, Arial, Helvetica, sans-serif;font-size:10px;font-weight:bold;color:#747474; }");
            sw.WriteLine("h4{font-family: Verdana, Arial, Helvetica, sans-serif;font-size:12px;font-weight:bold;color:#747474; }");
            sw.WriteLine("h5{font-family: Verdana, Arial, Helvetica, sans-serif;font-size:12px;font-weight:bold;color:#005BE6; }");
            sw.WriteLine("td{font-family: Verdana, Arial, Helvetica, sans-serif;font-size:10px;font-weight:normal;color:#000000; }");
            sw.WriteLine("p{font-family: Verdana, Arial, Helvetica, sans-serif;font-size:11px;color:#000000;text-align: justify; }");
            sw.WriteLine(".defaulttext{font-family: Verdana, Arial, Helvetica, sans-serif;font-size:11px;color:#000000;text-align: justify; }");
            sw.WriteLine(".standardLink {font-family: Verdana, Arial, Helvetica, sans-serif;font-size:10px;font-weight:normal;color: #005BE6;text-align:left; }");
            sw.WriteLine(".standardLink:a:hover {color: #747474; }");
            sw.WriteLine(".rowheader{font-family: Verdana, Arial, Helvetica, sans-serif;font-size:10px;font-weight:bold;color:#747474; }");
            sw.WriteLine("-->");
            sw.WriteLine("</STYLE>");
        }
        #endregion HTML

        #region HTML

        public static void WriteHtmlHeader(StreamWriter sw, string title)
        {
            // Starts a report page. Call this first, write the body to the same writer, then call
            // WriteHtmlFooter to close the body and html elements.
            sw.WriteLine("<html><head><title>" + title + "</title>");
            EmbedStyleSheet(sw);
            sw.WriteLine("</head><body>");
        }

        public static void WriteHtmlFooter(StreamWriter sw)
        {
            sw.WriteLine("</body></html>");
        }

        #endregion HTML

        public static bool CheckPowerPointIsInstalled(params int[] aryVersions)
        {
            // Returns true as soon as any listed major version has a registered ProgID such as
            // "PowerPoint.Application.12". With no versions passed it returns false.
            foreach (int version in aryVersions)
            {
                Type typePPT = GetTypeFromProgID("PowerPoint.Application." + version);
                if (typePPT != null)
                    return true;
            }
            return false;
        }

        public static bool IsPowerPoint2007Installed()
        {
            // Checks only the version-12 ProgID.
            Type typePPT = GetTypeFromProgID("PowerPoint.Application.12");
            return (typePPT != null);
        }

        public static bool CheckWordIsInstalled(params int[] aryVersions)
        {
            // Same check as CheckPowerPointIsInstalled, using Word ProgIDs.
            foreach (int version in aryVersions)
            {
                Type typeWord = GetTypeFromProgID("Word.Application." + version);
                if (typeWord != null)
                    return true;
            }
            return false;
        }

        public static bool IsWord2007Installed()
        {
            Type typeWord = GetTypeFromProgID("Word.Application.12");
            return (typeWord != null);
        }

        public static bool CheckOutlookIsInstalled(int version)
        {
            // Single-version check for an Outlook ProgID; a non-null type counts as installed.
            Type typeOutlook = GetTypeFromProgID("Outlook.Application." + version);
            return (typeOutlook != null);
           
        }

        public static void CopyLicenseFileFromMsiPathToInstallPath(string msipath, string installpath)
        {
            // Copies a licence file from the installer's folder into the install folder as
            // license.lic. A path with one leading backslash gets a second one so it reads as a
            // UNC path: "\server\share\setup.msi" becomes "\\server\share\setup.msi".
            if (msipath.StartsWith(Path.DirectorySeparatorChar.ToString()) && !msipath.StartsWith(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString()))
                msipath = Path.DirectorySeparatorChar.ToString() + msipath;

            // Only the top level of the installer's folder is searched. If several .lic files
            // exist, the first one GetFiles returns is used; with none, nothing is copied.
            string[] licenseFiles = Directory.GetFiles(Path.GetDirectoryName(msipath), "*.lic", SearchOption.TopDirectoryOnly);

            if (licenseFiles.Length > 0)
            {
                // installpath goes through GetDirectoryName, so it should be a file path or end
                // with a separator: "C:\App\" gives "C:\App".
                string file = Path.GetDirectoryName(installpath) + Path.DirectorySeparatorChar + "license.lic";

                if (File.Exists(file))
                {
                    // An existing read-only licence file would make File.Delete throw, so the
                    // attribute is cleared first.
                    CommonUtil.MakeNotReadOnly(file);
                    File.Delete(file);
                }

                File.Copy(licenseFiles[0], file, true);
            }
        }
    }
}
