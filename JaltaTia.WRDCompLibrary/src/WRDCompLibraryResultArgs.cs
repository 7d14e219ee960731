using System;

namespace JaltaTia.WRDCompLibrary
{
    #region WRDCompLibraryResultEvents

    /// <summary>
    /// Results and args passed back from documents being compressed.
    /// </summary>
    public struct WRDCompLibraryResultArgs
    {
        /// <summary>
        /// True if original wasn't compressable
        /// </summary>
        public bool IsOriginal;

        /// <summary>
        /// True if the original wasn't compressed because it
        /// was already compressed. A good indication of this is when
        /// the orginal filesize equals the new filesize
        /// and the reduction is a 0%
        /// </summary>
        public bool IsAlreadyCompressed;

        /// <summary>
        /// New length of the compressed file
        /// </summary>
        public long NewFileLength;

        /// <summary>
        /// Original length of the file
        /// </summary>
        public long OldFileLength;

        /// <summary>
        /// Location of the output file
        /// </summary>
        public string OutputFileName;

        /// <summary>
        /// Reduction percentage of the new document compared
        /// to the original.
        /// </summary>
        public float Reduction;

        /// <summary>
        /// The exception thrown during processing
        /// of the document.
        /// </summary>
        public Exception FatalException;

        /// <summary>
        /// True if a new temporary folder had to be used because the
        /// default temp directory wasn't big enough to handle the conversion.
        /// </summary>
        public bool IsNewTempFolder;

        /// <summary>
        /// The location of the new temporary folder if it had to be used.
        /// </summary>
        public string NewTempFolderLocation;

        /// <summary>
        /// True if the document compression was canceled.
        /// </summary>
        public bool IsCanceled;
    }

    #endregion
}
