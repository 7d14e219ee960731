/*
 * Decides where a compressed file should be read from and written to, based on an output setting,
 * the current input path and a folder the user picked. The single static method builds a new
 * InputOutputPath, copies the input path into it, then sets the output path for the chosen
 * setting. Some settings first change the disk by creating folders or moving or copying the
 * original. When the original is moved aside, the returned input path points at the moved file and
 * the output takes its old place.
 */
using System.IO;
using DSOFile;
using System.Management;

namespace JaltaTia.CommonLibrary.Compression
{
    public class CompressionUtil
    {
        public static InputOutputPath CalcOutputPaths(OutputSettings enOutSettings, InputOutputPath objPaths, string strSelectedFolderPath)
        {
            InputOutputPath objFinalPaths = new InputOutputPath();

            objFinalPaths.strInputPath = objPaths.strInputPath;

            string strFileName = CommonUtil.GetFileNameFromPath(objFinalPaths.strInputPath);
            // The subfolder cases append names straight onto this value with no separator, so they
            // rely on it ending with one.
            string strCurrentFolderPath = CommonUtil.GetFolderFromFilePath(objFinalPaths.strInputPath);
            string strNewFolderPath = "";
            string strFileNewPath = "";

            switch (enOutSettings)
            {
                case OutputSettings.Folder:
                    {
                        // For example, the folder "D:\Out" and the file "a.pdf" give
                        // "D:\Out\a.pdf".
                        objFinalPaths.strOutputPath = strSelectedFolderPath + @"\" + strFileName;
                        break;
                    }
                case OutputSettings.Overwrite:
                    {
                        objFinalPaths.strOutputPath = objFinalPaths.strInputPath;
                        break;
                    }
                case OutputSettings.Subfolder:
                    {
                        strNewFolderPath = strCurrentFolderPath + @"Compressed\";
                        // This does nothing if the folder already exists.
                        Directory.CreateDirectory(strNewFolderPath);
                        objFinalPaths.strOutputPath = strNewFolderPath + strFileName;
                        break;
                    }
                case OutputSettings.OriginalSubFolder:
                    {
                        strNewFolderPath = strCurrentFolderPath + @"Original\";
                        strFileNewPath = strNewFolderPath + strFileName;

                        Directory.CreateDirectory(strNewFolderPath);
                        // This clears any earlier copy, because File.Move fails when the target
                        // already exists.
                        File.Delete(strFileNewPath);
                        File.Move(objFinalPaths.strInputPath, strFileNewPath);
                        objFinalPaths.strOutputPath = objFinalPaths.strInputPath;
                        // The input now points at the moved original, and the output reuses its
                        // former path.
                        objFinalPaths.strInputPath = strFileNewPath;
                        break;
                    }
                case OutputSettings.OriginalFolder:
                    {
                        strFileNewPath = strSelectedFolderPath + @"\" + strFileName;

                        // Passing true overwrites an existing copy; the compressed output then
                        // replaces the source in place.
                        File.Copy(objFinalPaths.strInputPath, strFileNewPath, true);

                        objFinalPaths.strOutputPath = objFinalPaths.strInputPath;
                        break;
                    }
            }
            return objFinalPaths;
        }
    }
}
