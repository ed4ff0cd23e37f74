/*
 * Checks a URL with an HTTP HEAD request; IsAvailable reports true only for status 200 and false
 * when the request throws.
 */
using System.Net;

namespace RENLEREN.Common.WebHelpers
{
    public class WebResource
    {
        public static bool IsAvailable(string url)
        {
            try
            {
                return CheckStatus(url) == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }

        public static HttpStatusCode CheckStatus(string url)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "HEAD";

            // GetResponse throws WebException for error statuses such as 404 or 500, so those end
            // in IsAvailable's catch instead of being returned.
            HttpWebResponse response = request.GetResponse() as HttpWebResponse;
            response.Close();

            return response.StatusCode;
        }
    }
}
