    /*
     * Holds the settings and the shared Word interop objects for a document compression run as
     * static fields, so every caller reads and writes one process-wide copy. The internal
     * properties pass values straight to and from their fields with no checks. Values such as
     * quality, DPI or paths are stored exactly as given and stay zero, null or false until
     * assigned. The class never resets them itself, so a later run sees what an earlier one left
     * unless each value is assigned again.
     */
    using System;
    using Word = Microsoft.Office.Interop.Word;
    using Microsoft.Office.Core;
    using JaltaTia.WRDCompLibrary.Globals;
    using JaltaTia.WRDCompLibrary.Util;
    using JaltaTia.WRDCompLibrary.Compression;
    using JaltaTia.CommonLibrary.CompEngineUtil;
    using JaltaTia.CommonLibrary.Security;
    using System.Xml.Serialization;
    using System.Security.Cryptography;
    using JaltaTia.CommonLibrary;
    using JaltaTia.WRDCompLibrary.Security;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using JaltaTia.ICL;

    namespace JaltaTia.WRDCompLibrary.Compression
    {
       /// <summary>
       /// LinkDemand makes the runtime check, at link time, that the immediate caller's assembly is
       /// signed with the strong name key in PublicKey.Key; a caller without it gets a
       /// SecurityException.
       /// </summary>
       [StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand, PublicKey = PublicKey.Key)]
       public class CompressionConfig
       {
          #region Internal Attributes

          static string strInputDocument;
          static string strOutputDocument;

          static float oSize;
          static int cQuality;
          static CompLevel cLevel;
          static string strTempFolder;
          static string strOutputHTMLFolder;
          static int intImageCount;
          static int intImageOutputDPI;
          static bool blIsTrialVersion;
          public static string strErrorLogDir;
          public static string strKnownErrorLogPath;
          public static string strUnknownErrorLogPath;
          /// <summary>
          /// Word documents are held separately for the active document and several temporary
          /// documents; all start null, so code using one must assign it before use.
          /// </summary>
          internal static Word.Document wrdActiveDocument = null;
          internal static Word.Document wrdTempDocument = null;
          internal static Word.Document wrdTempInlineScaleDoc = null;
          internal static Word.Document wrdTempDocumentShapeScale = null;
          internal static Word.Document wrdTempDocumentGroupedShapes = null;
          internal static Word.Application wrdApp = null;

          /// <summary>
          /// Public, unlike most settings here, so code outside the assembly can read and change it
          /// directly.
          /// </summary>
          public static float fltWRDVersionNumber;

          /// <summary>
          /// Defaults to false, so input counts as non-DOCX until something sets this.
          /// </summary>
          public static bool blInputIsDOCX = false;

          /// <summary>
          /// Typed as object, so readers must cast it to whatever type was stored.
          /// </summary>
          internal static object objParentSection = null;

          #endregion

          #region Attribute Accessors

          internal static string InputDocument
          {
             get { return CompressionConfig.strInputDocument; }
             set { CompressionConfig.strInputDocument = value; }
          }

          internal static string OutputDocument
          {
             get { return CompressionConfig.strOutputDocument; }
             set { CompressionConfig.strOutputDocument = value; }
          }

          internal static int ImageCount
          {
             get { return CompressionConfig.intImageCount; }
             set { CompressionConfig.intImageCount = value; }
          }

          internal static float OriginalSize
          {
             get { return CompressionConfig.oSize; }
             set { CompressionConfig.oSize = value; }
          }

          internal static int CompressionQuality
          {
             get { return CompressionConfig.cQuality; }
             set { CompressionConfig.cQuality = value; }
          }

          internal static CompLevel CompressionLevel
          {
             get { return CompressionConfig.cLevel; }
             set { CompressionConfig.cLevel = value; }
          }

          internal static string TempFolder
          {
             get { return CompressionConfig.strTempFolder; }
             set { CompressionConfig.strTempFolder = value; }
          }

          internal static string OutputHTMLFolder
          {
             get { return CompressionConfig.strOutputHTMLFolder; }
             set { CompressionConfig.strOutputHTMLFolder = value; }
          }


          /// <summary>
          /// Stored unchanged with no range check, so zero or negative values pass through to
          /// whatever reads them.
          /// </summary>
          internal static int OutputImageDPI
          {
             get { return CompressionConfig.intImageOutputDPI; }
             set { CompressionConfig.intImageOutputDPI = value; }
          }

          internal static bool IsTrialVersion
          {
             get { return CompressionConfig.blIsTrialVersion; }
             set { CompressionConfig.blIsTrialVersion = value; }
          }

          #endregion
       }
    }
