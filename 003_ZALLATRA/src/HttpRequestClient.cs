/*
 * Settings for a single HTTP request, the files to stream with it, and an exception raised when
 * output data is too large.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using CompressionMode = System.IO.Compression.CompressionMode;
using GZipStream = System.IO.Compression.GZipStream;


namespace ZALLATRA
{
    public class HttpRequestConfig
    {
        /// <summary>
        /// The default base URL is read from GetInstance() each time a config is constructed.
        /// Creating one fails unless that instance and its httpReqConfig are non-null.
        /// </summary>
        public string url = ZALLATRAAutomation.GetInstance().httpReqConfig.https_url;
        public string endUrl; //endpoint part of api url
        public int maxTry = 4;
        public RequestType requestType;
        public Dictionary<string, string> formData;
        public Dictionary<string, string> urlParamDict;
        public List<StreamData> streamData;
        public bool encryptResponse;
        public bool maskResponse;
        public bool readAsStream;
        public string desFilePath;
        public StringContent rawData;
    }

    public class StreamData
    {
        public string filePath;
        public string param;
        public string fileName;
        public string password;
        public bool getDecryptedStrm;
    }

    public class OutputDataLimitReachedException : System.Exception
    {
        public OutputDataLimitReachedException(string message) : base(message) { }
    }
}
