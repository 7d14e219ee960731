/*
 * Attachment bit flags; each value is a single bit, so they combine with OR.
 */
namespace JaltaTia.MAPI
{
    public enum MapiAttachFlags : uint
    {
        InvisibleInHtml = 0x00000001,
        MHtmlRef = 0x00000004,
        InvisibleInRtf = 0x00000002

    }
}
