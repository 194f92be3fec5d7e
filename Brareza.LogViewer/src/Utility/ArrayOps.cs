using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Brareza.Diagnostics.Utility;
// ReSharper disable once CheckNamespace - can't rename: Legacy compatibility, external dependencies rely on it's existence
namespace Brareza.LogViewer.Utility
{
    /// <summary> Utility to help popular operations on collections. </summary>
    public static class ArrayOps
    {
        /// <summary> Empty object array to use </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Security: Purpose of property")]
        public static object[] EmptyObjectArray = new object[0];
        /// <summary> Empty array list to use </summary>
        public static ArrayList EmptyArrayList = new ArrayList();

        #region Presence in collection
        /// <summary> Verifies a specific value exists in the given array of strings </summary>
        /// <param name="arValues">The array to scan</param>
        /// <param name="sValue">The value to locate in the array</param>
        /// <returns>True if the value is present in the array, false otherwise. </returns>
        public static bool Contains(string [] arValues, string sValue)
        {
            // Case-sensitive by default.
            return Contains(arValues, sValue, false);
        }
        /// <summary> Verifies a specific value exists in the given array of strings </summary>
        /// <param name="arValues">The array to scan</param>
        /// <param name="sValue">The value to locate in the array</param>
        /// <param name="bIgnoreCase">if true, performs case-insensitive comparison</param>
        /// <returns>True if the value is present in the array, false otherwise. </returns>
        public static bool Contains(string [] arValues, string sValue, bool bIgnoreCase) 
        {
            return ContainsEx(arValues, sValue, bIgnoreCase);
        }
        /// <summary> Verifies a specific value exists in the given list of strings </summary>
        /// <param name="arValues">The collection to scan</param>
        /// <param name="sValue">The value to locate in the collection</param>
        /// <returns>True if the value is present in the collection, false otherwise. </returns>
        public static bool Contains(List<string> arValues, string sValue) 
        {
            return Contains(arValues, sValue, false);
        }
        /// <summary> Verifies a specific value exists in the given collection of strings </summary>
        /// <param name="arValues">The collection to scan</param>
        /// <param name="sValue">The value to locate in the collection</param>
        /// <param name="bIgnoreCase">if true, performs case-insensitive comparison</param>
        /// <returns>True if the value is present in the collection, false otherwise. </returns>
        public static bool Contains(List<string> arValues, string sValue, bool bIgnoreCase) 
        {
            return ContainsEx(arValues, sValue, bIgnoreCase);
        }
        /// <summary> Verifies a specific value exists in the given collection of strings </summary>
        /// <param name="iArray">An enumerable collection to scan</param>
        /// <param name="sValue">The value to locate</param>
        /// <param name="bIgnoreCase">if true, performs case-insensitive comparison</param>
        /// <returns>True if the value is present in the collection, false otherwise. </returns>
        public static bool ContainsEx(System.Collections.IEnumerable iArray, string sValue, bool bIgnoreCase) 
        {
            // Null collections give false. Elements must be strings, as IndexOf casts each one.
            return (IndexOf(iArray, sValue, bIgnoreCase) >= 0);
        }
        /// <summary> Verifies a specific value exists in the given collection of objects </summary>
        /// <param name="iArray">An enumerable collection to scan</param>
        /// <param name="oValue">The value to locate</param>
        /// <returns>True if the value is present in the collection, false otherwise. </returns>
        public static bool ContainsEx(IEnumerable iArray, object oValue)
        {
            // A null value matches a null element. Otherwise the element's own Equals decides. A
            // null collection throws here, unlike the string overloads.
            foreach(object o in iArray)
            {
                if(o == null && oValue == null)
                    return true;
                if(o != null && o.Equals(oValue))
                    return true;
            }
            return false;
        }
        /// <summary> Verifies a specific value exists in the given collection </summary>
        /// <param name="iCol">An enumerable collection to scan</param>
        /// <param name="v">The value to locate</param>
        /// <returns>True if the value is present in the collection, false otherwise. </returns>
        public static bool Contains(IEnumerable iCol, object v)
        {
            // Same matching rules as ContainsEx(IEnumerable, object).
            foreach(object o in iCol)
            {
                if(o == null && v == null)
                    return true;
                if(o != null && o.Equals(v))
                    return true;
            }
            return false;
        }
        /// <summary> Finds the index of a specified string in an collection </summary>
        /// <param name="iArray">An enumerable collection to scan</param>
        /// <param name="sValue">What to search for</param>
        /// <param name="bIgnoreCase">if true, performs case-insensitive comparison</param>
        public static int IndexOf(System.Collections.IEnumerable iArray, string sValue, bool bIgnoreCase)
        {
            // A null collection yields -1. Every element is cast to string, so a non-string
            // element throws InvalidCastException. string.Compare treats two nulls as equal, so a
            // null sValue finds the first null element. Comparison uses the current culture.
            if(iArray != null)
            {
                int nIndex = 0;
                foreach(string sElement in iArray)
                {
                    if(string.Compare(sElement, sValue, bIgnoreCase) == 0)
                        return nIndex;
                    // The index counts every element, not just matches.
                    ++nIndex;
                }
            }
            return -1;
        }
        #endregion


        #region Joining elements of a collection

        /// <summary>
        /// Appends one formatted, quoted value to sList. The delimiter goes in only when sList
        /// already has text, so leading values that come out empty add no delimiter. Each call
        /// builds a new string, so long lists cost quadratic time.
        /// </summary>
        private static string AddValue(string sList, object oValue, string sDelimiter, 
            string sFormat, bool bSkipEmpty, QuoteType e)
        {
            string sValue = string.IsNullOrEmpty(sFormat) ? StringOps.ToString(oValue) : string.Format(sFormat, oValue);
            if(!bSkipEmpty || StringOps.IsNotEmpty(sValue))
            {
                if(StringOps.IsNotEmpty(sList))
                    sList += sDelimiter;
                sList += QuoteOps.Quote(sValue, e);
            }
            return sList; 
        }

        /// <summary> Joins collection elements and converts it to a string </summary>
        /// <param name="col">The target collection to scan.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <param name="bSkipEmpty">Whether to filter out empty entries.</param>
        /// <remarks> 
        /// Instead of using += operator, this method will produce a large string using StringBuilder.
        /// </remarks>
        public static string JoinLarge( System.Collections.ICollection col, string sDelimiter, bool bSkipEmpty ) 
        {
            // more effective growing, faster
            System.Text.StringBuilder sb = new System.Text.StringBuilder(100 * col.Count); // ICollection permits count determination in ctor
            // The delimiter goes only between kept items. Example: "a", "b" with "," give "a,b".
            // A null collection throws at col.Count above.
            bool bFirst = true;
            foreach( object o in col ) 
            {
                string sv = StringOps.ToString( o );
                if( !string.IsNullOrEmpty( sv ) || !bSkipEmpty )
                {
                    if( !bFirst )
                        sb.Append( sDelimiter );
                    sb.Append( sv );
                    bFirst = false;
                }
            }

            return sb.ToString();
        }
        public static string ToSqlList(IList<Guid> li) {
            // Each item is a 36-char GUID plus two quotes, so 38 chars, with commas between them.
            // Example: 3 GUIDs come to 116 chars against a capacity of 123.
            StringBuilder sb = new StringBuilder(41 * li.Count); // 'GUID AS STRING'\0,
            for (var i = 0; i < li.Count; i++) {
                if (sb.Length > 0)
                    sb.Append(',');
                // Guid's default format is hex digits and hyphens only, so nothing inside the
                // quotes needs escaping.
                sb.AppendFormat("'{0}'", li[i]);
            }
            return sb.ToString();
        }

        /// <summary> Joins collection elements and converts it to a string </summary>
        /// <param name="iEnum">The target collection to scan.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <param name="sFormat">A format string to apply before quoting.</param>
        /// <param name="bSkipEmpty">Whether to filter out empty entries.</param>
        /// <param name="e">Whether to add quotation characters around a list item.</param>
        public static string Join(System.Collections.IEnumerable iEnum, string sDelimiter, string sFormat,
            bool bSkipEmpty, QuoteType e) 
        {
            string sList = string.Empty;
            // A null collection yields an empty string.
            if(iEnum != null)
            {
                foreach( object oVal in iEnum )
                    sList = AddValue(sList, oVal, sDelimiter, sFormat, bSkipEmpty, e);
            }
            return sList;
        }
        /// <summary> Joins collection elements and converts it to a string </summary>
        /// <param name="iEnum">The target collection to scan.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <param name="sFormat">A format string to apply before quoting.</param>
        /// <param name="bSkipEmpty">Whether to filter out empty entries.</param>
        /// <remarks>The items in collection will not be quoted.</remarks>
        public static string Join(System.Collections.IEnumerable iEnum, string sDelimiter, string sFormat, bool bSkipEmpty) 
        {
            return Join(iEnum, sDelimiter, sFormat, bSkipEmpty, QuoteType.No);
        }
        /// <summary> Joins collection elements and converts it to a string </summary>
        /// <param name="iEnum">The target collection to scan.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <param name="sFormat">A format string to apply before quoting.</param>
        /// <remarks>The items in collection will not be quoted and no empty entries removed.</remarks>
        public static string Join(System.Collections.IEnumerable iEnum, string sDelimiter, string sFormat) 
        {
            return Join(iEnum, sDelimiter, sFormat, false);
        }

	    public static string Join<T>(IList<T> iEnum, char cDelimiter, string sFormat,
		    int from, int count)
	    {
		    var sb = new StringBuilder();
		    // Covers indexes from, from+1, up to from+count-1, clipped to the list length.
		    // Example: 5 items, from 3, count 10 give indexes 3 and 4. If from+count overflows,
		    // the bound goes negative and nothing is appended. A negative from throws.
		    for (int i = Math.Min(from+count, iEnum.Count), index = from; index < i && index < iEnum.Count; index++)
			    sb.Append(string.Format(sFormat, iEnum[index])+cDelimiter);
		    // TrimEnd removes every trailing delimiter char, including ones the last formatted
		    // item ends with. Example: items "a" and "b," with ',' give "a,b".
		    return sb.ToString().TrimEnd(cDelimiter);
	    }
        /// <summary> Joins collection elements and converts it to a string </summary>
        /// <param name="iEnum">The target collection to scan.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <param name="bSkipEmpty">Whether to filter out empty entries.</param>
        /// <remarks>The items in collection will not be quoted and will not be subject to format.</remarks>
        public static string Join(System.Collections.IEnumerable iEnum, string sDelimiter, bool bSkipEmpty) 
        {
            // Goes through string.Format, so a null element becomes an empty string.
            return Join(iEnum, sDelimiter, "{0}", bSkipEmpty);
        }
        /// <summary> Joins collection elements and converts it to a string </summary>
        /// <param name="iEnum">The target collection to scan.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <remarks>The items in collection will not be quoted and will not be subject to format; no empty 
        /// will be removed.</remarks>
        public static string Join(System.Collections.IEnumerable iEnum, string sDelimiter)
        {
            return Join(iEnum, sDelimiter, "{0}");
        }
        /// <summary> Joins collection elements and converts it to a string </summary>
        /// <param name="oList">The target collection to scan.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <remarks>The items in collection will not be quoted and will not be subject to format; no empty 
        /// will be removed.</remarks>
        public static string Join(ArrayList oList, string sDelimiter)
        {
            // Gives the same result as the IEnumerable overload with "{0}".
            return Join(oList, sDelimiter, "{0}", false);
        }

        /// <summary> Joins a list of properties of collection elements and converts it to a string </summary>
        /// <param name="iEnum">The target collection to scan.</param>
        /// <param name="sProperty">The property name to search for.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <param name="sFormat">A format string to apply before quoting.</param>
        /// <param name="bSkipEmpty">Whether to filter out empty entries.</param>
        /// <param name="eQuote">Whether to add quotation characters around a list item.</param>
        public static string JoinProps(System.Collections.IEnumerable iEnum, string sProperty,
            string sDelimiter, string sFormat, bool bSkipEmpty, QuoteType eQuote) 
        {
            string sList = string.Empty;
            // A null collection throws here, while Join returns an empty string.
            foreach( object oVal in iEnum )
                sList = AddValue( sList, PropertyHelper.Get( oVal, sProperty ), sDelimiter, sFormat, bSkipEmpty, eQuote );
            return sList;
        }
        /// <summary> Joins a list of properties of collection elements and converts it to a string </summary>
        /// <param name="iEnum">The target collection to scan.</param>
        /// <param name="sProperty">The property name to search for.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <param name="bSkipEmpty">Whether to filter out empty entries.</param>
        /// <param name="eQuote">Whether to add quotation characters around a list item.</param>
        public static string JoinProps(System.Collections.IEnumerable iEnum, string sProperty,
            string sDelimiter, bool bSkipEmpty, QuoteType eQuote) 
        {
            return JoinProps(iEnum, sProperty, sDelimiter, "{0}", bSkipEmpty, eQuote);
        }
        /// <summary> Joins a list of properties of collection elements and converts it to a string </summary>
        /// <param name="iEnum">The target collection to scan.</param>
        /// <param name="sProperty">The property name to search for.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <param name="bSkipEmpty">Whether to filter out empty entries.</param>
        /// <remarks>The item values will not be quoted.</remarks>
        public static string JoinProps(System.Collections.IEnumerable iEnum, string sProperty,
            string sDelimiter, bool bSkipEmpty) 
        {
            return JoinProps(iEnum, sProperty, sDelimiter, bSkipEmpty, QuoteType.No);
        }

        /// <summary> Joins a list of properties of collection elements and converts it to a string </summary>
        /// <param name="iEnum">The target collection to scan.</param>
        /// <param name="sProperty">The property name to search for.</param>
        /// <param name="sDelimiter">The delimiter string separating items in collection.</param>
        /// <remarks>The item values will not be quoted or filtered.</remarks>
        public static string JoinProps(System.Collections.IEnumerable iEnum, string sProperty, string sDelimiter) 
        {
            return JoinProps(iEnum, sProperty, sDelimiter, false);
        }

        #endregion


    }
}
