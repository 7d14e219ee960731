using System;

namespace JaltaTia.CML
{
    /// <summary>
    /// Holds initialisation settings for the CML
    /// </summary>
    public struct CMLInitArgs
    {
        /// <summary>
        /// A null value means all formats are loaded; an empty array means none are.
        /// </summary>
        public JaltaTia.CommonLibrary.CompressionTypeEnum[] CompressionFormats;
        public string TempDirectory;
        public bool PerformCompressionDebugging;

        /// <summary>
        /// This is a plain integer passed to the image format, while Word and PowerPoint take a
        /// CompressionQuality value.
        /// </summary>
        public int ImageCompressionQuality;
        public CompressionQuality WordCompressionQuality;
        public CompressionQuality PowerPointCompressionQuality;

        public bool AllowRecompression;
        public bool EmbedCompressionSummaryInCustomFileStream;
        public bool AllowKillOfOfficeApps;
    }
    /// <summary>
    /// Holds relevant result information for a compression process
    /// </summary>
    public struct CMLResultArgs
    {
        /// <summary>
        /// True when the file was passed through unchanged, in which case Reduction is 0 and both
        /// lengths are equal.
        /// </summary>
        public bool IsOriginal;
        public long NewFileLength;
        public long OldFileLength;
        public String OutputFileName;
        public float Reduction;
        public System.TimeSpan ProcessingTime;        
        public Exception FatalException;
        /// <summary>
        /// Set whenever embedded stats were found, even if the file was compressed again.
        /// </summary>
        public bool PreviouslyCompressed;
        public JaltaTia.CommonLibrary.FileCompStat PreviouslyCompressedInfo;
        public bool IsCanceled;
    }
    /// <summary>
    /// Enum of all possible compression level settings. Not all of these levels will 
    /// be used. Used to set use totally arbatary settings for each file format. 
    /// </summary>    
    public enum CompressionQuality
    { 
        Low,
        Medium,
        High
    }
}
