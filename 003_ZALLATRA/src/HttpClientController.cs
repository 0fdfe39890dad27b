/*
 * Sends one configured HTTP request through ZALLATRAHttpClient and retries it when it fails with
 * certain statuses. HttpRequestHandler loops, and on every attempt BuildAndGetHttpClient makes a
 * new client. That client gets the raw body, form fields, file or decrypted-PDF streams, URL
 * parameters and the response-encryption flag from the HttpRequestConfig given to the constructor.
 * A PDF marked for decryption is opened with its password through PdfPig and rebuilt page by page
 * into an in-memory stream before it is attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Writer;

namespace ZALLATRA
{
    class HttpClientController
    {
        static RPALogger logger = RPALogger.GetLogger();
        static string classname = "HttpClientController";

        /// <summary>
        /// Attempt counter kept on the instance and only ever incremented. A second
        /// HttpRequestHandler call on the same controller continues from the count left by the
        /// first, and makes no attempt once the count has reached maxTry.
        /// </summary>
        int retry = 0;
        HttpRequestConfig requestConfig;
        public HttpClientController(HttpRequestConfig requestConfig)
        {
            this.requestConfig = requestConfig;
        }

        /// <summary>
        /// Only the three listed statuses are retried; any other response, including null, is
        /// returned at once. Trace with maxTry 10: failures at retry 0, 1 and 2 each add one and
        /// wait 3 seconds, and the failure at retry 3 is returned, so there are at most four
        /// attempts. With maxTry 2, the loop ends after attempts 0 and 1 and returns the last
        /// failed response; with maxTry 0, it returns null.
        /// </summary>
        public async Task<ZALLATRAResponse> HttpRequestHandler()
        {
            string loggerName = classname + ".HttpRequestHandler";
            logger.Entry(loggerName);
            try
            {
                ZALLATRAResponse response = null;
                while (retry < requestConfig.maxTry)
                {
                    ZALLATRAHttpClient zallatraHttpClient = BuildAndGetHttpClient();
                    response = await zallatraHttpClient.MakeConnectionAndGetResponse(requestConfig, retry);
                    if ((response?.status?.Equals("Send failure due to no network") ?? false) || (response?.status?.Equals("tokenUnauthorized") ?? false) || (response?.status?.Equals("timedOut") ?? false))
                    {
                        if (retry > 2)
                        {
                            logger.Info(loggerName,$"Http request failed after performing {retry} HTTP retries. Request ID : {zallatraHttpClient.startTime}, DMS Unique ID : {zallatraHttpClient.dms_unique_id}");
                            return response;
                        }
                        else
                        {
                            retry = retry + 1;
                            // Thread.Sleep holds the calling thread for the whole pause instead of
                            // awaiting.
                            System.Threading.Thread.Sleep(3000);
                            continue;
                        }
                    }
                    return response;
                }
                return response;
            }
            catch(Exception ex)
            {
                // Any exception from building the client, such as a missing file or a failed
                // decryption, or from the send, ends in a null result rather than reaching the
                // caller.
                logger.Exception(loggerName, ex);
                logger.Info(loggerName, $"Internal error occurred during the retry count : {retry}");
                return null;
            }
        }

        /// <summary>
        /// Opens the file streams again for each attempt and hands them to the client; they are not
        /// closed here.
        /// </summary>
        private ZALLATRAHttpClient BuildAndGetHttpClient()
        {
            string loggerName = classname + ".BuildAndGetHttpClient";
            logger.Entry(loggerName);

            ZALLATRAHttpClient zallatraClientObj = new ZALLATRAHttpClient(requestConfig.url, requestConfig.endUrl);
            zallatraClientObj.rawData = requestConfig.rawData;

            if (requestConfig.formData != null)
            {
                foreach (KeyValuePair<string, string> entry in requestConfig.formData)
                {
                    zallatraClientObj.AddFormData(entry.Key, entry.Value);
                }
            }

            if (requestConfig.streamData != null)
            {
                foreach (StreamData stData in requestConfig.streamData)
                {
                    if (stData.getDecryptedStrm)
                    {
                        //If the stream Data contains pdf, getting the decrypted pdf file
                        MemoryStream decryptedFileStream = GetDecryptedPdfStream(stData.filePath, stData.password);
                        zallatraClientObj.AddStreamFormData(null, stData.param, stData.fileName, decryptedFileStream);
                    }
                    else
                    {
                        // FileShare.ReadWrite lets the file be read while another process still
                        // has it open for writing.
                        FileStream fileStream = new FileStream(stData.filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        zallatraClientObj.AddStreamFormData(fileStream, stData.param, stData.fileName, null);
                    }
                }
            }

            if (requestConfig.urlParamDict != null)
            {
                foreach (KeyValuePair<string, string> entry in requestConfig.urlParamDict)
                {
                    zallatraClientObj.AddPostUrlParam(entry.Key, entry.Value);
                }
            }

            if (requestConfig.encryptResponse)
            {
                zallatraClientObj.EncryptResponse(true);
            }

            return zallatraClientObj;
        }

        /// <summary>
        /// Opens the PDF with the password, copies every page into a new PdfDocumentBuilder
        /// document, and returns the built bytes in a MemoryStream positioned at the start. Any
        /// failure is logged and replaced by a generic exception that does not carry the original
        /// as its inner exception.
        /// </summary>
        public MemoryStream GetDecryptedPdfStream(string pdfFilePath, string password)
        {
            string loggerName = classname + $".{nameof(GetDecryptedPdfStream)}";
            logger.Entry(loggerName);
            try
            {
                var options = new ParsingOptions()
                {
                    Password = password
                };
                using (var document = PdfDocument.Open(pdfFilePath, options))
                {
                    using (var builder = new PdfDocumentBuilder())
                    {
                        foreach (Page page in document.GetPages())
                        {
                            builder.AddPage(document, page.Number);
                        }
                        return new MemoryStream(builder.Build());
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(loggerName, ex);
                throw new Exception("Unable to get the decrypted file stream");
            }
        }
    }
}
