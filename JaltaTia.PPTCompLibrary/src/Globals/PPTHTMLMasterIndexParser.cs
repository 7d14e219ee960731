/*
 * Parser for an exported HTML page, built on CommonHTMLParser. Its private ParseForMasterSlides
 * uses a regex to find each literal, case-sensitive occurrence of "<p:master" in strHTMLPage and
 * reads where it starts.
 */
using System;
using JaltaTia.CommonLibrary.CompEngineUtil;
using System.Text.RegularExpressions;



namespace JaltaTia.PPTCompLibrary.Globals
{
    class PPTHTMLMasterIndexParser: CommonHTMLParser
    {
        
         internal PPTHTMLMasterIndexParser(string strPage, string strHTMLF)
            : base (strPage, strHTMLF ) { }
           
        private void ParseForMasterSlides() 
        {
                string strPatternStart = @"<p:master";
                MatchCollection theMatches;
                theMatches = Regex.Matches(strHTMLPage, strPatternStart);
                foreach (Match theMatch in theMatches)
                {
                    int intStartInt = theMatch.Index;
                }

        }
    }
}
