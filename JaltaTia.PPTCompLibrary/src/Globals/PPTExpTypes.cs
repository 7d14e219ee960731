using System.Windows.Forms;
using Microsoft.Office.Core;
using System.Xml.Serialization;
using JaltaTia.CommonLibrary;

namespace JaltaTia.PPTCompLibrary.Globals
{
    #region enum PPTFatalExpType
    /// <summary>
    /// Errors after which the presentation cannot be processed any further.
    /// </summary>
    internal enum PPTFatalExpType
    {
        /// <summary>
        /// Presentation is not opened yet or Presentation is open read-only; presentation or collection/object is readonly
        /// </summary>
        PresentationCantBeModified,
        MasterLinkMismatch,
    }
    #endregion

    #region enum PPTRecoverableExpType
    /// <summary>
    /// Errors that affect only one slide or one shape, so work can go on with the rest.
    /// </summary>
    internal enum PPTRecoverableExpType
    {
        FailedToOpenSlideHTML,

        FailedToParseSlideHTML,

        FailedToAddShapeToHashTable,

        ShapeNotFoundInCollection,

        FailedToRegroupShape,

        FailedToCompressSlide
    }
    #endregion
}
