using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RENLEREN.Common.Helpers
{
    public class UriHelper
    {
        public static string Combine(params string[] urlpart)
        {
            string url = "";

            for (int idx = 0; idx < urlpart.Length; idx++)
            {
                if(urlpart[idx] != null)
                {
                    if (idx == 0 && !Regex.IsMatch(urlpart[idx], @"^(https?|ftp|svn)://", RegexOptions.IgnoreCase))
                        url += "http://";

                    urlpart[idx] = urlpart[idx].Trim();
                    if (urlpart[idx].StartsWith("/"))
                        urlpart[idx] = urlpart[idx].Remove(0, 1);

                    if (urlpart[idx].EndsWith("/"))
                        urlpart[idx] = urlpart[idx].Remove(urlpart[idx].Length - 1, 1);

                    if (idx > 0)
                        url += "/";

                    url += urlpart[idx];
                }
            }

            return url;
        }

    }
}
