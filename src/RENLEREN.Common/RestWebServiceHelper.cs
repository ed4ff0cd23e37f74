/*
 * Calls an HTTP REST service through HttpWebRequest. The constructor fixes the base URL and log
 * file, and the caller sets method, content type, resource, method name, parameters and
 * credentials before calling Consume. Consume dispatches to a POST or GET builder, which appends
 * path segments, encodes Parameters and reads the response, normalising XML line breaks. Failures
 * come back as an Error result rather than an exception. Parameters persist across calls until
 * Clear, and steps are logged only when EnableLog is true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.IO;
using System.Text;
using System.Web;

namespace RENLEREN.Common
{
    public class RestWebServiceHelper
    {
        /***** Constructors *****/
        public RestWebServiceHelper(string url)
        {
            Url = url;
            DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
            // The name is stamped once at construction, so every write from this instance appends
            // to one file in the Ambiente.AppDirectoryInfo directory.
            _logFileName = Path.Combine(Ambiente.AppDirectoryInfo.FullName, String.Format("Raster-RestWebService__{0}.log", DateTime.Now.ToString("yyyyMMddmmss")));
            // Credential has no public setter; callers fill in this instance's user name and
            // password, and it is sent only when UseCredentials is true.
            Credential = new NetworkCredential();
        }

        /***** Private Fields *****/
        private Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private bool hasParameters { get { return _parameters.Count > 0; } }
        private string _logFileName;

        /***** Public Properties *****/
        public HttpMethodType HttpMethod { get; set; }
        public ContentTypes ContentType { get; set; }
        public string Url { get; private set; }
        public string ResourceName { get; set; }
        public string WebServiceMethodName { get; set; }
        public string DateTimeFormat { get; set; }
        public bool EnableLog { get; set; }
        public FileInfo LogFile { get; private set; }
        /// <summary>
        /// Only POST reads this; GET always sends parameters as a query string.
        /// </summary>
        public bool UsePathTemplate { get; set; }
        public Dictionary<string, object> Parameters { get { return _parameters; } }
        public bool UseCredentials { get; set; }
        public NetworkCredential Credential { get; private set; }

        /***** Public Methods *****/
        public RestWebServiceResult Consume()
        {
            RestWebServiceResult result = new RestWebServiceResult();

            try
            {
                validate();

                writeLog("Iniciando o consumo do Web Service: {0}/{1}", ResourceName, WebServiceMethodName);
                writeLog("Método HTTP: {0}", HttpMethod.ToString());
                // getContentType throws for an unsupported content type here, before any request,
                // so that case ends as an Error result.
                writeLog("Tipo de Conteúdo: {0}", getContentType());

                // Only POST and GET send a request; for any other value ContentData stays null.
                switch (HttpMethod)
                {
                    case HttpMethodType.POST: result.ContentData = consumeByPostMehod(); break;
                    case HttpMethodType.GET: result.ContentData = consumeByGetMehod(); break;
                }

                result.Status = ResquestStatus.Sucess;
                result.Message = "Consumo de WebService efetuado com sucesso.";
                writeLog(result.Message);
            }
            catch (Exception ex)
            {
                result.Status = ResquestStatus.Error;
                result.Message = ex.Message;

                // An inner exception's message is appended after a tab, giving "outer\tinner".
                if (ex.InnerException != null)
                    result.Message += "\t" + ex.InnerException.Message;

                writeLog("Erro ao consumir Web Service: {0}", result.Message);
            }

            return result;
        }

        /// <summary>
        /// Resets only the per-call parts; Url, HttpMethod, ContentType, credentials and log
        /// settings carry over to the next Consume.
        /// </summary>
        public void Clear()
        {
            ResourceName = null;
            WebServiceMethodName = null;
            Parameters.Clear();
        }

        /***** Private Methos *****/
        public void validate()
        {
            if (String.IsNullOrEmpty(Url))
                throw new Exception("Informe a URL do Web Service no construtor da classe");
        }

        /// <summary>
        /// Values follow dictionary enumeration order: null becomes empty, DateTime uses
        /// DateTimeFormat, and anything else uses ToString. Only the values are URL-encoded. With
        /// Parameters {id: 7, name: "a b"}, path mode gives "/7/a+b" and drops the keys, while
        /// query mode gives "?id=7&amp;name=a+b". An empty dictionary in query mode yields just
        /// "?".
        /// </summary>
        private string enlistParameters(bool usePathTemplate)
        {
            if (hasParameters)
                writeLog("Passando parâmetros. Quantidade {0}", Parameters.Count);

            StringBuilder sbParameters = new StringBuilder();
            foreach (KeyValuePair<string, object> item in Parameters)
            {
                string value = String.Empty;
                if (item.Value == null)
                    value = String.Empty;
                else if (item.Value is DateTime)
                    value = ((DateTime)item.Value).ToString(DateTimeFormat);
                else
                    value = item.Value.ToString();

                if (usePathTemplate)
                    sbParameters.AppendFormat("/{0}", HttpUtility.UrlEncode(value));
                else
                    sbParameters.AppendFormat("&{0}={1}", item.Key, HttpUtility.UrlEncode(value));
                    
                writeLog("   - {0}: {1}", item.Key, value);
            }

            if (usePathTemplate)
                return sbParameters.ToString();
            else
                return "?" + sbParameters.ToString().TrimStart('&');
        }

        private string getContentType()
        {
            switch (ContentType)
            {
                case ContentTypes.ApplicationXml: return "application/xml";
                case ContentTypes.ApplicationJson: return "application/json";
                default: throw new NotImplementedException("Tipo de mídia não implementado.");
            }
        }

        private string consumeByPostMehod()
        {
            string responseData = null;

            // Preparando o serviço
            string urlService = Url.TrimEnd('/');
            // After the trailing slash is trimmed, a base ending in "/api/" with ResourceName "r"
            // and WebServiceMethodName "m" becomes ".../api/r/m". An empty part adds no segment.
            if (!String.IsNullOrEmpty(ResourceName))
                urlService = urlService + "/" + ResourceName;

            if (!String.IsNullOrEmpty(WebServiceMethodName))
                urlService = urlService + "/" + WebServiceMethodName;

            if (UsePathTemplate)
                urlService += enlistParameters(true);

            writeLog("URL do serviço: {0}", urlService);
            HttpWebRequest request = WebRequest.Create(new Uri(urlService)) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = getContentType();
            // The same media type is sent as both ContentType and Accept.
            request.Accept = getContentType();
            if (UseCredentials)
            {
                request.PreAuthenticate = true;
                request.Credentials = this.Credential;
            }

            if (!UsePathTemplate && hasParameters)
            {
                // Without path templating, the pairs go in the body as key=value&... text encoded
                // in UTF-8. ContentLength must be set before the request stream is opened.
                byte[] byteArray = Encoding.UTF8.GetBytes(enlistParameters(false).TrimStart('?'));
                request.ContentLength = byteArray.Length;

                using (Stream postData = request.GetRequestStream())
                    postData.Write(byteArray, 0, byteArray.Length);
            }

            writeLog("Iniciando tentantiva de conexão com o Web Service");
            // GetResponse throws WebException for error status codes, which Consume catches and
            // reports.
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                responseData = prepareResponseData(reader.ReadToEnd());
                Console.WriteLine(responseData);
                Console.WriteLine();
            }

            // Newlines are removed so the response sits on one log line.
            writeLog("Resposta do Web Service: {0}", responseData.Replace("\n", ""));

            return responseData;
        }

        private string consumeByGetMehod()
        {
            string responseData = null;

            // Preparando o serviço
            string urlService = Url.TrimEnd('/');
            if (!String.IsNullOrEmpty(ResourceName))
                urlService = urlService + "/" + ResourceName;

            if (!String.IsNullOrEmpty(WebServiceMethodName))
                urlService = urlService + "/" + WebServiceMethodName;

            // GET ignores UsePathTemplate and always uses the query string.
            if (Parameters.Count > 0)
                urlService += enlistParameters(false);

            writeLog("URL do serviço: {0}", urlService);
            HttpWebRequest request = WebRequest.Create(new Uri(urlService)) as HttpWebRequest;
            request.Method = "GET";
            request.ContentType = getContentType();
            request.Accept = getContentType();
            if (UseCredentials)
            {
                request.PreAuthenticate = true;
                request.Credentials = this.Credential;
            }

            writeLog("Iniciando tentantiva de conexão com o Web Service");
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                responseData = prepareResponseData(reader.ReadToEnd());
            }

            writeLog("Resposta do Web Service: {0}", responseData.Replace("\n", ""));

            return responseData;
        }

        /// <summary>
        /// Only XML responses change. Encoded CR LF pairs are replaced before lone CRs, so a pair
        /// becomes a single break. If the text already has real newlines, the entities are removed;
        /// otherwise they become Environment.NewLine.
        /// </summary>
        private string prepareResponseData(string responseData)
        {
            if (responseData == null)
                return null;

            if (ContentType == Common.ContentTypes.ApplicationXml)
            {
                string lineBreakSymbol = responseData.Contains("\n") ? String.Empty : Environment.NewLine;
                responseData = responseData.Replace("&#xD;&#xA;", lineBreakSymbol).Replace("&#xD;", lineBreakSymbol);
            }

            return responseData;
        }

        /// <summary>
        /// The message is a format string, so callers pass data such as response text through args,
        /// where braces are harmless. Each call opens the log in append mode and writes one
        /// tab-separated, timestamped line.
        /// </summary>
        private void writeLog(string message, params object[] args)
        {
            if (!EnableLog)
                return;
            
            using (TextWriter sw = new StreamWriter(_logFileName, true))
            {
                sw.WriteLine("{0}\t{1}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), String.Format(message, args));
                sw.Close();
            }

            // LogFile stays null until the first log line has been written.
            if (LogFile == null)
                LogFile = new FileInfo(_logFileName);
        }
    }
}
