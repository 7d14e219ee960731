/*
 * Turns the HTML export of one slide into two tables keyed by shape ID, one for plain VML shapes
 * and one for group shapes, and does so as soon as the parser is built. Callers then look up a
 * PowerPoint shape by its Id. SetPictureShapePath finds the image src in the stored tag and adds
 * the HTML folder path to the shape's Tags. IsGroupedShapeCompressable reports whether a group tag
 * holds image data or a picture fill. Two static helpers read a design ID and a master file name
 * from a master element in presentation XML.
 */
using System;
using JaltaTia.PPTCompLibrary.Compression;
using System.Text.RegularExpressions;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.CompEngineUtil;
using System.Collections;

namespace JaltaTia.PPTCompLibrary.Globals 
{
    class PPTHTMLParser : CommonHTMLParser
    {
        private string strSlideNumber;
        /// <summary>
        /// Maps an ID string to the lower-cased tag text for shape, rect, roundrect, oval and
        /// shapetype elements, so an ID must be unique across all five kinds.
        /// </summary>
        private Hashtable htShapeMatches;
        /// <summary>
        /// Maps an ID string to the lower-cased tag text of v:group elements only. Group IDs are
        /// checked apart from plain shapes.
        /// </summary>
        private Hashtable htGroupedShapeMatches;

        public PPTHTMLParser(string strPage, string strHTMLF, string strSlideNumber) : base (strPage, strHTMLF)
        {
            
            try
            {
                this.strSlideNumber = strSlideNumber;
                // Both tables must exist before ParseHTMLForAllShapes runs, because it fills them
                // during construction.
                htShapeMatches = new Hashtable();
                htGroupedShapeMatches = new Hashtable();
                ParseHTMLForAllShapes();
            }
            catch (Exception ex)
            {
                // Any failure during parsing surfaces as FailedToParseSlideHTML, with the first
                // exception kept as the inner one. This includes an exception raised by
                // ThrowAndLogIfRequired over a duplicate ID.
                throw new PPTException (PPTRecoverableExpType.FailedToParseSlideHTML,ex );
            }
        }

        private void ParseHTMLForAllShapes()
        {
            //***************************Main shapes******************************************
             
            string strPatternStart = @"<v:shapeid=""";
            // Each start pattern stops at the quote that opens the id value, so kinds sharing a
            // prefix stay apart. For example, "<v:shapeid=" cannot match "<v:shapetypeid=",
            // because after "<v:shape" the next characters are "i" and "t".
            string strPatternEnd = "</v:shape>";
            ParseWithPattern(strPatternStart,strPatternEnd,htShapeMatches,false);

            //****************************Rect**************************************************
            string strRectPatternStart = @"<v:rectid=""";
            string strRectPatternEnd = "</v:rect>";
            ParseWithPattern(strRectPatternStart, strRectPatternEnd, htShapeMatches,false);

            //****************************RoundRect***********************************************
            string strRoundPatternStart = @"<v:roundrectid=""";
            string strRoundPatternEnd = "</v:roundrect>";
            ParseWithPattern(strRoundPatternStart, strRoundPatternEnd, htShapeMatches,false);

            //*****************************Oval****************************************************
            
            string strOvalPatternStart = @"<v:ovalid=""";
            string strOvalPatternEnd = "</v:oval>";
            ParseWithPattern(strOvalPatternStart, strOvalPatternEnd, htShapeMatches,false);

            //*******************************Shape Type*******************************************
            string strShapeTypePatterStart = @"<v:shapetypeid=""";
            string strShapeTypePatternEnd = "</v:shapetype>";
            ParseWithPattern(strShapeTypePatterStart, strShapeTypePatternEnd, htShapeMatches,false);

            //********************************Grouped Shape*****************************************
            
            string strGroupShapePatternStart = @"<v:groupid=""";
            string strGroupShapePatternEnd = "</v:group>";
            // Groups go to their own table with blIsGrouped set, so for version 12 the ID is read
            // from the group-specific attribute instead of the standard one.
            ParseWithPattern(strGroupShapePatternStart, strGroupShapePatternEnd, htGroupedShapeMatches, true);

        }
        /// <summary>
        /// Runs the start pattern as a regex over the page as written, so the match is
        /// case-sensitive; only the tag cut from the page is lower-cased afterwards. None of the
        /// patterns passed in hold regex metacharacters, so each one matches literally. Tags with
        /// no ID are skipped. For a duplicate ID, the first tag is kept and the later one is
        /// reported.
        /// </summary>
        private void ParseWithPattern(string strPatternStart, string strPatternEnd, Hashtable htObjectMatches,bool blIsGrouped)
        {
            MatchCollection theMatches;
            theMatches = Regex.Matches(strHTMLPage, strPatternStart);
            foreach (Match theMatch in theMatches)
            {
                // GetObjectTagFromMatch cuts the element text that starts at the match and runs to
                // strPatternEnd. An empty result means no tag was found, and that match is
                // skipped.
                string tag = GetObjectTagFromMatch(theMatch.Index, strPatternEnd).ToLower();
                if (tag != "")
                {
                    string id = "";
                    // For version 12 the ID comes from a custom attribute, which differs between
                    // standard shapes and groups. Any other version uses GetObjectIDFromTag.
                    if (CompressionConfig.fltPPTVersionNumber == 12)
                    {
                        if(!blIsGrouped)
                        id = GetObjectIDFromTag2007(tag, "jaltatia_id_standard");
                        else
                        id = GetObjectIDFromTag2007(tag, "jaltatia_id_group");
                    }
                    else
                    {
                        id = GetObjectIDFromTag(tag);
                        
                    }
                    if (id != "")  // Sometimes don't have, got to try and miss
                    {
                        // Hashtable.Add would throw on a repeated key. The check lets a duplicate
                        // be logged with the slide number instead, and ThrowAndLogIfRequired
                        // decides whether it is raised.
                        if (!htObjectMatches.Contains(id))
                        {
                            if (CompressionConfig.fltPPTVersionNumber == 12)
                            {
                                htObjectMatches.Add(id, tag);
                            }
                            else
                            {
                                htObjectMatches.Add(id, tag);
                            }

                        }
                        else
                        {
                            // This should not happen, but has in documents where there are supposed to be OLE objects. None seem to exist anyway
                            CommonUtil.WriteCompressionMsg("\r\nFailed to add to HashTable-ID = " + id); 
                            PPTException excp = new PPTException(PPTRecoverableExpType.FailedToAddShapeToHashTable,"Slide Number : " + strSlideNumber + ". ID = " + id);
                            excp.ThrowAndLogIfRequired();
                        }
                    }
                }
            }
        }
            
        /// <summary>
        /// Looks the shape up by its Id rendered as a string, so shape Id 5 uses the key "5".
        /// Returns the result of SetShapeImagePath when the ID is found. For an unknown ID it logs
        /// a mismatch, raises FailedToMatchShape through ThrowAndLogIfRequired, and returns false
        /// if that call returns.
        /// </summary>
        public bool SetPictureShapePath(PowerPoint.Shape myShape)
        {
            string strShapeID = "";
            strShapeID = myShape.Id.ToString();  // the IDs set in PPT are not the HTML IDs in pptm files
            if (htShapeMatches.ContainsKey(strShapeID)) 
            {
                string strShapeTag = (string)htShapeMatches[strShapeID];
                return SetShapeImagePath(myShape, strShapeTag);
            }
            else
            {
                CommonUtil.WriteCompressionMsg("\tShape Mismatch ID = " + myShape.Id.ToString());
                PPTException excp = new PPTException (CEngineRecoverableExpType.FailedToMatchShape ,"Slide Number = " + strSlideNumber + ".  ID = " + myShape.Id.ToString());
                 excp.ThrowAndLogIfRequired();               
                return false;
            }
        }
        /// <summary>
        /// Returns true only when the group's ID is in the group table and its tag contains an
        /// imagedata element or a fill with src written right after it. A known group with neither
        /// element reaches the final return false. An unknown ID is logged and reported as
        /// FailedToMatchGroupedShape.
        /// </summary>
        public bool IsGroupedShapeCompressable(PowerPoint.Shape myShape)
        {
            string strShapeID = "";
            strShapeID = myShape.Id.ToString();  // the IDs set in PPT are not the HTML IDs in pptm files
            if (htGroupedShapeMatches.ContainsKey(strShapeID))
            {
                string strShapeTag = (string)htGroupedShapeMatches[strShapeID];
                // Tags were lower-cased while parsing, so these lower-case patterns match whatever
                // case the export used; like the page, they hold no spaces.
                string strPatternImageData = "<v:imagedata";
                string strPatternFill = "<v:fillsrc=";
                if (strShapeTag.IndexOf(strPatternImageData) != -1 || strShapeTag.IndexOf(strPatternFill) != -1)
                {
                    return true; 
                }
            }
            else
            {
                CommonUtil.WriteCompressionMsg("\tGrouped Shape Mismatch ID = " + myShape.Id.ToString());
                PPTException excp = new PPTException(CEngineRecoverableExpType.FailedToMatchGroupedShape, "Slide Number = " + strSlideNumber + ".  ID = " + myShape.Id.ToString());
                excp.ThrowAndLogIfRequired();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Prefers the first v:imagedata element and falls back to the first element starting with
        /// "&lt;v:fill". It reads that element's src and stores the folder-qualified path in the
        /// shape's Tags. Returns false, leaving Tags untouched, when neither element is present.
        /// </summary>
        private bool SetShapeImagePath(PowerPoint.Shape myShape, string strShapeTag)
        {
          
            string theHaystack = "";

                // Find the EMF or other image path of shape
                // Set the HTML path to the image.
                int intStartInt = strShapeTag.IndexOf("<v:imagedata");
                int intPathStart;
                int intPathEnd;

                if (intStartInt != -1)
                {
                    intPathStart = intStartInt;
                    // The element text runs from its start up to the next "/>". If there is no
                    // such "/>", IndexOf gives -1, the length passed to Substring is negative, and
                    // Substring throws.
                    intPathEnd = strShapeTag.IndexOf("/>", intStartInt);
                    string thePath = strShapeTag.Substring(intPathStart, intPathEnd - intPathStart);
                    theHaystack = thePath;
                }
                else
                {
                    // The "<v:fill" prefix also covers the "<v:fillsrc=" form checked in
                    // IsGroupedShapeCompressable, because the page holds no spaces.
                    int intMetaImageStart = strShapeTag.IndexOf("<v:fill");

                    if (intMetaImageStart != -1)
                    {
                        intPathStart = intMetaImageStart;
                        intPathEnd = strShapeTag.IndexOf("/>", intMetaImageStart);
                        string thePath = strShapeTag.Substring(intPathStart, intPathEnd - intPathStart);
                        theHaystack = thePath;
                    }
                    else
                    {
                        return false;
                    }
                }

                string theImageStringName = CommonHTMLParser.GetValueFromIdentifier(theHaystack, "src");
                // The folder and src are joined directly with no separator added, so any separator
                // must already be at the end of strHTMLFolder or at the start of the src value.
                ShapeFunctions.AddTagInfo(myShape.Tags, strHTMLFolder + theImageStringName);
                return true;
          
        }


        /// <summary>
        /// Reads from the match start up to the next "&gt;", so only the opening tag of the master
        /// element is searched. designid is read with a single quote as the delimiter and parsed by
        /// Int32.Parse, which throws on a missing or non-numeric value. xmlhref uses the default
        /// delimiter. Both results are returned through ref parameters.
        /// </summary>
        public static void FindDesignIDAndMasterFileNameFromMatch(string strPresXMLPage, Match aMasterMatch, ref int intDesignID, ref string strMasterFileName)
        {

                int intStartInt = aMasterMatch.Index;
                int intEndInt = strPresXMLPage.IndexOf(">", intStartInt);
                string theString = strPresXMLPage.Substring(intStartInt, intEndInt - intStartInt);

                string strTemp = CommonHTMLParser.GetValueFromIdentifier(theString, "designid", @"'");
                intDesignID = Int32.Parse(strTemp);
                strMasterFileName = CommonHTMLParser.GetValueFromIdentifier(theString, "xmlhref");
            
        }
        /// <summary>
        /// Cuts the same opening-tag slice as FindDesignIDAndMasterFileNameFromMatch but reads only
        /// xmlhref, so no design ID has to be present or numeric.
        /// </summary>
        public static string FindMasterFileNameFromMatch(string strPresXMLPage, Match aMasterMatch)
        {

            int intStartInt = aMasterMatch.Index;
            int intEndInt = strPresXMLPage.IndexOf(">", intStartInt);
            string theString = strPresXMLPage.Substring(intStartInt, intEndInt - intStartInt);

            return CommonHTMLParser.GetValueFromIdentifier(theString, "xmlhref");

        }
     }
}
