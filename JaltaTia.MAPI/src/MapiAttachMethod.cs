namespace JaltaTia.MAPI
{
    /// <summary>
    /// Values must match the ATTACH_* constants named in each summary, since the numeric value is
    /// what gets stored. Declaration order does not matter.
    /// </summary>
    public enum MapiAttachMethod : uint
    {
        /// <summary>
        /// ATTACH_BY_VALUE
        /// </summary>
        ByValue = 1,
        /// <summary>
        /// ATTACH_BY_REF_RESOLVE
        /// </summary>
        ByReferenceResolve = 3,
        /// <summary>
        /// ATTACH_BY_REF_ONLY
        /// </summary>
        ByRefOnly = 4,
        /// <summary>
        /// ATTACH_BY_REFERENCE
        /// </summary>
        ByReference = 2,
        /// <summary>
        /// ATTACH_EMBEDDED_MSG
        /// </summary>
        EmbeddedMsg = 5,
        /// <summary>
        /// ATTACH_OLE
        /// </summary>
        Ole = 6,
        /// <summary>
        /// ATTACH_NONE
        /// </summary>
        None = 0
    }
}
