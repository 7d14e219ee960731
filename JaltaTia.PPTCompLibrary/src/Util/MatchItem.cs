/*
 * Wraps a regex Match so that a list of them sorts by where each match starts in its source text,
 * using IComparable.
 */
using System;
using System.Text.RegularExpressions;

namespace JaltaTia.PPTCompLibrary.Util
{
    class MatchItem : IComparable
    {
        public Match match1;
    
    public MatchItem(Match aMatch)
    {
        match1 = aMatch;

    }

    /// <summary>
    /// Orders by Match.Index: indexes 10 and 42 give -1, equal indexes give 0. A non-MatchItem
    /// argument throws InvalidCastException, and null throws NullReferenceException.
    /// </summary>
    public int CompareTo(object y)
    {
       
        Match match2 = ((MatchItem)y).match1;
        int retval = 0;

        if (match1.Index < match2.Index)
        {
            retval = -1;
        }
        else if (match1.Index == match2.Index)
        {
            retval = 0;
        }
        else if (match1.Index > match2.Index)
        {
            retval = 1;
        }
        return retval;
        }
}
}
