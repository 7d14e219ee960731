using System;

namespace JaltaTia.MAPI
{
    /// <summary>
    /// These are the low 16 bits of a property tag. Any multi-valued type is its single-valued type
    /// with 0x1000 set. For example, Int32Array 0x1003 = 0x1000 | Int32 0x0003.
    /// </summary>
    public enum MapiPropertyType : uint
    {
        UnicodeString = 0x001f, /*Unicode string*/
        /// <summary>
        /// 0x1102 = 0x1000 | Binary 0x0102.
        /// </summary>
        BinaryArray = 0x1102, /*Multi valued array of structures containing a counted byte array*/
        Binary = 0x0102, /*Uncounted byte array*/
        CLSID = 0x0048, /*OLE GUID*/
        Error = 0x000a, /*32 bit error value*/
        Int64 = 0x0014, /*8 byte signed integer (LARGE_INTEGER)*/
        /// <summary>
        /// The stored integer is scaled, so it must be descaled before use as a decimal amount.
        /// </summary>
        Currency = 0x0006, /*8 byte signed integer (CURRENCY. Descaling required, see Kb)*/
        Double = 0x0005, /*8 byte real (double)*/
        Int32 = 0x0003, /*32 bit signed integer (long)*/
        Int16 = 0x0002, /*16 bit signed integer (short)*/
        /// <summary>
        /// Only the 16-bit width is stored. Any non-zero value reads as true.
        /// </summary>
        Boolean = 0x000b, /*16 bit boolean (non-zero true)*/
        Int64Array = 0x1014, /*Multi-valued PT_I8*/
        CLSIDArray = 0x1048, /*Multi-valued PT_CLSID*/
        UnicodeStringArray = 0x101f, /*Multi-valued PT_UNICODE*/
        AsciiStringArray = 0x101e, /*Multi-valued PT_STRING8*/
        SysTimeArray = 0x1040, /*Multi-valued PT_SYSTIME*/
        AppTimeArray = 0x1007, /*Multi-valued PT_APPTIME*/
        CurrencyArray = 0x1006, /*Multi-valued PT_CU*/
        DoubleArray = 0x1005, /*multi-valued PT_DOUBLE*/
        FloatArray = 0x1004, /*Multi-valued PT_FLOAT*/
        Int32Array = 0x1003, /*multi-valued PT_LONG*/
        Int16Array = 0x1002, /*Multi-valued PT_SHORT*/
        SysTime = 0x0040, /*8 byte signed integer (Filetime in all respects)*/
        AsciiString = 0x001e, /*Null-terminated ASCII string*/
        EmbeddedObject = 0x000d,/*Embedded object in a property*/
        AppTime = 0x0007,/*Application time*/
        Float = 0x0004,/*32 bit real*/
        Null = 0x0001,/*place holder*/
        /// <summary>
        /// 0 tells the provider to use the property's existing type. It is for requests only and
        /// never describes a stored value.
        /// </summary>
        Unspecified = 0x0000/*For use when the type is implicit. Basically means use whatever the original type was*/
    }
}
