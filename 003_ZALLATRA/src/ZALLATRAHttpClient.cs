using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZALLATRA
{
    /// <summary>
    /// Sends one HTTP request to the server (or to a full download URL) and turns the outcome into
    /// a ZALLATRAResponse. The body is multipart when files were added, URL-encoded when only
    /// form fields were added, otherwise rawData. Statuses HttpClientController retries on:
    /// "Send failure due to no network", "tokenUnauthorized" (HTTP 401) and "timedOut".
    /// </summary>
    class ZALLATRAHttpClient
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "ZALLATRAHttpClient";

        private const string TOKEN_UNAUTHORIZED = "tokenUnauthorized";
        private const string TIMED_OUT = "timedOut";
        private const string INTERNAL_SERVER_ERROR = "Operation failed due to an internal server error. Please try again. If the issue persists, please contact support";

        /// <summary>
        /// Request id written in the logs: the time the request was built, in Unix milliseconds.
        /// </summary>
        public string startTime;
        /// <summary>
        /// The dmsUniqueId parameter of the request, if one was added, for the logs.
        /// </summary>
        public string dms_unique_id;
        public StringContent rawData;

        private string url;
        private string endUrl;
        private bool encryptResponse;
        private List<KeyValuePair<string, string>> formData = new List<KeyValuePair<string, string>>();
        private List<(Stream stream, string param, string fileName)> streamFormData = new List<(Stream stream, string param, string fileName)>();
        private List<KeyValuePair<string, string>> urlParams = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// url is the server base URL, or a full URL when endUrl is null (a file download).
        /// </summary>
        public ZALLATRAHttpClient(string url, string endUrl)
        {
            this.url = url;
            this.endUrl = endUrl;
            startTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
        }

        public void AddFormData(string key, string value)
        {
            if (key == AgentConstants.DMS_UNIQUE_ID_PARAM)
            {
                dms_unique_id = value;
            }
            formData.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>
        /// Adds a file part; the content comes from fileStream, or from memoryStream when
        /// fileStream is null. The stream is closed once the request has been sent.
        /// </summary>
        public void AddStreamFormData(FileStream fileStream, string param, string fileName, MemoryStream memoryStream)
        {
            Stream stream = fileStream != null ? (Stream)fileStream : memoryStream;
            streamFormData.Add((stream, param, fileName));
        }

        /// <summary>
        /// Adds a parameter to the query string of the request URL.
        /// </summary>
        public void AddPostUrlParam(string key, string value)
        {
            if (key == AgentConstants.DMS_UNIQUE_ID_PARAM)
            {
                dms_unique_id = value;
            }
            urlParams.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>
        /// When set, the response body is written to the log encrypted with the master key (the
        /// register response carries the agent key).
        /// </summary>
        public void EncryptResponse(bool encrypt)
        {
            encryptResponse = encrypt;
        }

        public async Task<ZALLATRAResponse> MakeConnectionAndGetResponse(HttpRequestConfig requestConfig, int retry)
        {
            string methodName = className + ".MakeConnectionAndGetResponse";
            logger.Entry(methodName);
            string requestUrl = GetRequestUrl();
            logger.Info(methodName, string.Format("Request ID : {0}, {1} {2}, retry count : {3}", startTime, requestConfig.requestType, endUrl ?? requestUrl, retry));
            try
            {
                // API calls carry the server headers; a full URL (update download) does not.
                using (HttpClient client = ProxyDetails.GetInstance().CreateHttpClientInstance(endUrl != null))
                using (HttpRequestMessage request = new HttpRequestMessage(GetHttpMethod(requestConfig.requestType), requestUrl))
                {
                    if (requestConfig.requestType != RequestType.get)
                    {
                        request.Content = BuildContent();
                    }
                    HttpCompletionOption completionOption = requestConfig.readAsStream ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead;
                    using (HttpResponseMessage httpResponse = await client.SendAsync(request, completionOption).ConfigureAwait(false))
                    {
                        logger.Info(methodName, string.Format("Request ID : {0}, HTTP status : {1} ({2})", startTime, (int)httpResponse.StatusCode, httpResponse.StatusCode));
                        if (requestConfig.readAsStream && httpResponse.IsSuccessStatusCode)
                        {
                            using (Stream responseStream = await httpResponse.Content.ReadAsStreamAsync().ConfigureAwait(false))
                            using (FileStream fileStream = new FileStream(requestConfig.desFilePath, FileMode.Create, FileAccess.Write))
                            {
                                await responseStream.CopyToAsync(fileStream).ConfigureAwait(false);
                            }
                            logger.Info(methodName, "Response saved to " + requestConfig.desFilePath);
                            return new ZALLATRAResponse() { status = AgentConstants.SUCCESS };
                        }

                        string body = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                        LogResponse(methodName, body);
                        return BuildResponse(httpResponse, body);
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient reports its 120 s timeout as a cancelled task.
                logger.Error(methodName, string.Format("Request ID : {0} timed out. {1}", startTime, ex.Message));
                return ErrorResponse(TIMED_OUT, ex.Message);
            }
            catch (HttpRequestException ex)
            {
                logger.Error(methodName, string.Format("Request ID : {0} failed to send. {1} {2}", startTime, ex.Message, ex.InnerException?.Message));
                return ErrorResponse(AgentConstants.NO_NETWORK, ex.InnerException?.Message ?? ex.Message);
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                return ErrorResponse(AgentConstants.ERROR, ex.Message);
            }
            finally
            {
                // The request closes the parts it sent; parts never sent (a GET) are closed here.
                foreach (var part in streamFormData)
                {
                    part.stream?.Dispose();
                }
            }
        }

        private string GetRequestUrl()
        {
            string requestUrl = endUrl == null ? url : url.TrimEnd(AgentConstants.FORWARD_SLASH) + endUrl;
            if (!requestUrl.Contains("://"))
            {
                requestUrl = AgentConstants.HTTPS_URL_SCHEME + requestUrl;
            }
            if (urlParams.Count > 0)
            {
                string query = string.Join("&", urlParams.Select(param => Uri.EscapeDataString(param.Key) + "=" + Uri.EscapeDataString(param.Value ?? "")));
                requestUrl += (requestUrl.Contains("?") ? "&" : "?") + query;
            }
            return requestUrl;
        }

        private static HttpMethod GetHttpMethod(RequestType requestType)
        {
            switch (requestType)
            {
                case RequestType.post:
                    return HttpMethod.Post;
                case RequestType.put:
                    return HttpMethod.Put;
                default:
                    return HttpMethod.Get;
            }
        }

        private HttpContent BuildContent()
        {
            if (streamFormData.Count > 0)
            {
                MultipartFormDataContent multipartContent = new MultipartFormDataContent();
                foreach (KeyValuePair<string, string> entry in formData)
                {
                    multipartContent.Add(new StringContent(entry.Value ?? ""), entry.Key);
                }
                foreach (var part in streamFormData)
                {
                    multipartContent.Add(new StreamContent(part.stream), part.param, part.fileName);
                }
                return multipartContent;
            }
            if (formData.Count > 0)
            {
                return new FormUrlEncodedContent(formData);
            }
            return rawData;
        }

        /// <summary>
        /// 2xx gives "Success" with the body. Otherwise the status is tokenUnauthorized (401),
        /// pageNotFound (404), the internal-server-error text (500) or "error"; a JSON body gives
        /// code (the server's code, if any) and info (its "info" object, or its "message"), any
        /// other body gives the HTTP status name as code (e.g. "NotFound") and the reason phrase
        /// as info message.
        /// </summary>
        private ZALLATRAResponse BuildResponse(HttpResponseMessage httpResponse, string body)
        {
            ZALLATRAResponse response = new ZALLATRAResponse();
            response.response = body;
            if (httpResponse.IsSuccessStatusCode)
            {
                response.status = AgentConstants.SUCCESS;
                return response;
            }

            switch (httpResponse.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    response.status = TOKEN_UNAUTHORIZED;
                    break;
                case HttpStatusCode.NotFound:
                    response.status = AgentConstants.PAGE_NOT_FOUND;
                    break;
                case HttpStatusCode.InternalServerError:
                    response.status = INTERNAL_SERVER_ERROR;
                    break;
                default:
                    response.status = AgentConstants.ERROR;
                    break;
            }

            JObject json = null;
            try
            {
                json = JObject.Parse(body);
            }
            catch (JsonReaderException)
            {
            }

            if (json != null)
            {
                response.type = json["type"]?.ToString();
                response.code = json["code"]?.ToString();
                if (json["info"] is JObject info)
                {
                    response.info = info.ToObject<Dictionary<string, object>>();
                }
                else
                {
                    response.info = new Dictionary<string, object>() { { AgentConstants.MESSAGE, json[AgentConstants.MESSAGE]?.ToString() ?? httpResponse.ReasonPhrase } };
                }
            }
            else
            {
                response.code = httpResponse.StatusCode.ToString();
                response.info = new Dictionary<string, object>() { { AgentConstants.MESSAGE, httpResponse.ReasonPhrase } };
            }
            return response;
        }

        private static ZALLATRAResponse ErrorResponse(string status, string message)
        {
            return new ZALLATRAResponse()
            {
                status = status,
                info = new Dictionary<string, object>() { { AgentConstants.MESSAGE, message } }
            };
        }

        private void LogResponse(string methodName, string body)
        {
            if (encryptResponse && body.Length > 0)
            {
                body = CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1).encrypt(body);
            }
            logger.Info(methodName, string.Format("Request ID : {0}, response : {1}", startTime, body));
        }
    }
}
