using System;
using System.Web;
using Brareza.Common.Collections.Generic;

namespace Brareza.AssetContractCommon.Utilities
{
    /// <summary>
    /// Reads Guid values from a request by key, looking in the query string, form, cookies and
    /// server variables through the request indexer.
    /// </summary>
    public class HttpRequestDataUtils
    {
        private const string POSTDATA_KEY = "PostData";


        public static Guid GetGuid(HttpRequest httpRequest, string key)
        {
            return GetGuid(httpRequest, key, false);
        }

        public static Guid GetItemGuid(HttpRequest httpRequest, string key)
        {
            return GetGuid(httpRequest, key, true);
        }

        /// <summary>
        /// When checkPostData is true and the key yields nothing, the form field "PostData" is used
        /// instead; any other empty result throws.
        /// </summary>
        private static Guid GetGuid(HttpRequest httpRequest, string key, bool checkPostData)
        {
            // get the value associated with the key from httpRequest; may contains one or multiple entries separated by ','
            string resultFromRequest = httpRequest[key];

            // we check the http form data in case the value is from a nav menu
            if (string.IsNullOrEmpty(resultFromRequest))
            {
                if (checkPostData) 
                {
                    resultFromRequest = httpRequest.Form[POSTDATA_KEY];
                }
            }

            if (!string.IsNullOrEmpty(resultFromRequest))
            {
                // A repeated key comes back joined with commas, so "a,a" passes while "a,b"
                // throws; a value that is not a Guid makes the Guid constructor throw.
                string[] values = resultFromRequest.Split(new char[] { ',' });

                // check to see whether there are different matches for the given key
                foreach (string value in values)
                {
                    if (string.Compare(value, values[0]) != 0)
                        throw new Exception(
                            string.Format(@"Bad format: Expecting the http request contains one or multiple entries with same value for key: {0}. but found different matches.",
                                key));
                }

                return new Guid(values[0]);
            }
            else
            {
                throw new Exception(
                    string.Format(@"Bad format: No entry for key: {0} found from the http request.",
                        key));
            }
        }

        public Set<Guid> GetGuids(HttpRequest httpRequest, string key)
        {
            return GetGuids(httpRequest, key, false);
        }
        
        public Set<Guid> GetItemGuids(HttpRequest httpRequest, string key)
        {
            return GetGuids(httpRequest, key, true);
        }

        /// <summary>
        /// Unlike GetGuid, differing entries are all kept; the set drops duplicates, so "a,b,a"
        /// gives two Guids.
        /// </summary>
        private Set<Guid> GetGuids(HttpRequest httpRequest, string key, bool checkPostData)
        {
            Set<Guid> toReturn = new Set<Guid>();
            // get the value associated with the key from httpRequest; may contains one or multiple entries separated by ','
            string resultFromRequest = httpRequest[key];

            // we check the http form data in case the value is from a nav menu
            if (string.IsNullOrEmpty(resultFromRequest))
            {
                if (checkPostData)
                {
                    resultFromRequest = httpRequest.Form[POSTDATA_KEY];
                }
            }

            if (!string.IsNullOrEmpty(resultFromRequest))
            {
                string[] values = resultFromRequest.Split(new char[] { ',' });

                foreach (string value in values)
                {
                    toReturn.Add(new Guid(value));
                }
                return toReturn;
            }
            else
            {
                throw new Exception(
                    string.Format(@"Bad format: No entry for key: {0} found from the http request.",
                        key));
            }
        }
    }
}
