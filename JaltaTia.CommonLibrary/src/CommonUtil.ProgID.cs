using System;

namespace JaltaTia.CommonLibrary
{
    public partial class CommonUtil
    {
        /// <summary>
        /// Type.GetTypeFromProgID, null when the ProgID's class can't be had. Where the runtime has
        /// no COM class registry (Mono throws NotImplementedException), the class of an Office
        /// ProgID such as "Word.Application" or "Word.Application.12" is looked up by name in its
        /// interop assembly: Microsoft.Office.Interop.Word.Application.
        /// </summary>
        public static Type GetTypeFromProgID(string strProgID)
        {
            try
            {
                return Type.GetTypeFromProgID(strProgID);
            }
            catch (NotImplementedException)
            {
                string[] aryParts = strProgID.Split('.');
                string strInterop = "Microsoft.Office.Interop." + aryParts[0];
                return Type.GetType(strInterop + "." + aryParts[1] + ", " + strInterop);
            }
        }
    }
}
