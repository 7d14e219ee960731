/*
 * Result of one compression run: old and new file lengths, the output file name, the reduction,
 * any new temp folder, any fatal exception, and whether the run was cancelled.
 */
using System;

namespace JaltaTia.PPTCompLibrary
{
    public struct PPTCompLibraryResultArgs
    {
        public bool IsOriginal;
        public bool IsAlreadyCompressed;
        public long NewFileLength;
        public long OldFileLength;
        public string OutputFileName;
        public float Reduction;
        public bool IsNewTempFolder;
        public string NewTempFolderLocation;
        public Exception FatalException;
        public bool IsCanceled;
    }
}
