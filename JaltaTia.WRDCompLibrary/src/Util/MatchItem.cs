    /*
     * Wraps a regex Match so that a collection of matches can be sorted by where each one starts
     * in the input text, in ascending order.
     */
    using System;
    using System.Text.RegularExpressions;

    namespace JaltaTia.WRDCompLibrary.Util
    {
        //Used for Sorting Match objects
       internal class MatchItem : IComparable
        {
           public Match match;

           public MatchItem(Match aMatch)
           {
              match = aMatch;
           }

           #region IComparable Members

           /// <summary>
           /// Compares only start indexes: matches at 5 and 12 give -1, and equal starts give 0
           /// whatever their lengths. A non-MatchItem argument throws InvalidCastException, and a
           /// null one throws NullReferenceException.
           /// </summary>
           public int CompareTo(object y)
           {
              Match x = ((MatchItem)y).match;

              int returnVal = 0;
              if (match.Index < x.Index)
                 returnVal = -1;
              else if (match.Index == x.Index)
                 returnVal = 0;
              else if (match.Index > x.Index)
                 returnVal = 1;

              return returnVal;
           }

           #endregion
        }
    }
