/*
 * Sends HTTP requests through one HttpClient and turns most outcomes into an APICallResult instead
 * of throwing: transport errors, timeouts, HTTP error statuses, body read failures and JSON parse
 * failures. The private GetApiCallResponseAsync builds and sends the request. It returns either
 * the raw response, for 2xx statuses, or an error result that is already filled in. The public
 * PerformAPICall* methods check for that error result first, then read and deserialize the body.
 * PerformWCFApiCallAsync is a separate POST-only path that deserializes the body before it checks
 * the status and maps numeric error codes to token flags. Instances built without a handler share
 * one static handler.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Evrovo.Standard
{
    public class API : IDisposable
    {
        /// <summary>
        /// Created per instance in the constructor and released by Dispose(bool).
        /// </summary>
        private HttpClient HttpClient { get; }

        /// <summary>
        /// Used by every instance constructed without a handler, so they all share one connection
        /// pool. Because each HttpClient is created with disposeHandler false, disposing one API
        /// instance leaves it usable by the others.
        /// </summary>
        static HttpMessageHandler _sharedHandler = new HttpClientHandler();
        public HttpMessageHandler Handler { get; }


        /// <summary>
        /// Success means a response arrived. It does not mean the status was 2xx, so callers must
        /// also check StatusCode and the token and two-factor flags.
        /// </summary>
        public enum CallStatusType
        {
            None,
            NoInternetConnection,
            HostNotReachable,
            OtherIssue,
            Success,
            DeserializationFailed,          
            Timeout,
            ContentDownloadInterrupted
        }


        /// <summary>
        /// Hidden from IntelliSense; chains to the main constructor with a null handler, which
        /// selects the shared handler and a 30-second timeout.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public API() : this(null)
        {
        }


        /// <param name="timeOut">The time out in seconds used for the calls</param>
        public API(HttpMessageHandler handler = null, int timeOut = 30)
        {
            this.Handler = handler ?? _sharedHandler;
            // Passing false keeps the HttpClient from disposing the handler, which is required
            // because the handler may be the static shared one.
            this.HttpClient = new HttpClient(this.Handler, false);

            this.HttpClient.MaxResponseContentBufferSize = 256000;
			// When this elapses, SendAsync throws TaskCanceledException, which the send paths
			// below map to CallStatusType.Timeout; for example, the default 30 becomes a 30-second
			// limit.
			this.HttpClient.Timeout = TimeSpan.FromSeconds(timeOut);           
        }

        /// <summary>
        /// Returns an ApiCallResponse with only Response set for a 2xx status, or only ErrorResult
        /// set for everything else. Callers test ErrorResult first and read the body only when it
        /// is null.
        /// </summary>
        private async Task<ApiCallResponse<OutputType>> GetApiCallResponseAsync<PostDataType, OutputType>(HttpMethod method, string url, IEnumerable<KeyValuePair<string, string>> headers, PostDataType data, Stream dataStream)
        {
            // A null URL, or one without a scheme separator such as "api/items", is rejected as
            // HostNotReachable without any request. Coalescing to "" keeps Contains from throwing
            // on null.
            if ((url ?? "").Contains("://") == false)
            {
                return new ApiCallResponse<OutputType>
                {
                    ErrorResult = new APICallResult<OutputType>() { CallStatus = CallStatusType.HostNotReachable }
                };
            }
            // A string that contains "://" but is still malformed makes the Uri constructor throw;
            // that exception is not caught in this method.
            var uri = new Uri(url);

            HttpResponseMessage httpResponse = null;
            HttpContent content = null;

            // With a stream, the body is multipart: the optional JSON payload goes in a part named
            // "data", and the stream goes in a part named "file" with the file name "filename".
            if (dataStream != null)
            {
                MultipartFormDataContent multiForm = new MultipartFormDataContent();
                multiForm.Headers.ContentType.MediaType = "multipart/form-data";

                if (data != null)
                {
                    var serializedPostData = Serialize(data);
                    multiForm.Add(new StringContent(serializedPostData, Encoding.UTF8, "application/json"), "data");
                }

                var streamContent = new StreamContent(dataStream);
                streamContent.Headers.Add("Content-Type", "application/octet-stream");
                multiForm.Add(streamContent, "file", "filename");
                content = multiForm;
            }
            else if (data != null)
            {
                // Without a stream, the body is plain JSON. If both data and dataStream are null,
                // the request carries no content at all.
                string serializedPostData = Serialize(data);
                content = new StringContent(serializedPostData, Encoding.UTF8, "application/json");
            }

            var httpRequestMessage = new HttpRequestMessage()
            {
                RequestUri = uri,
                Method = method,
                Content = content
            };

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // Values are added without format validation. Content headers such as
                    // Content-Type are rejected by the request-header collection and silently
                    // skipped, because the bool result is ignored.
                    httpRequestMessage.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            try
            {
                // ResponseHeadersRead lets this return once headers arrive, so the body is read
                // later by the caller; this is why the body reads in the public methods have their
                // own try/catch.
                httpResponse = await this.HttpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseHeadersRead);
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its timeout as a TaskCanceledException, so this case becomes
                // Timeout rather than OtherIssue.
                return new ApiCallResponse<OutputType>
                {
                    ErrorResult = new APICallResult<OutputType>()
                    {
                        CallStatus = CallStatusType.Timeout,
                        ErrorBody = ""
                    }
                };
            }
            catch (Exception ex)
            {
                // Covers failures such as DNS or connection errors; only the exception message is
                // kept.
                return new ApiCallResponse<OutputType>
                {
                    ErrorResult = new APICallResult<OutputType>()
                    {
                        CallStatus = CallStatusType.OtherIssue,
                        ReasonPhrase = ex.Message,
                        ErrorBody = ""
                    }
                };
            }


            // Only 2xx responses are returned unread; every branch below builds an error result
            // with CallStatus Success, meaning the server answered.
            if (httpResponse.IsSuccessStatusCode)
                return new ApiCallResponse<OutputType>
                {
                    Response = httpResponse
                };

            // Problem-details bodies are parsed into ProblemJsonObject, and their title selects a
            // flag. Content is null-checked so a response without content falls through to the
            // branches below.
            if (httpResponse.Content?.Headers.ContentType?.MediaType == "application/problem+json")
            {
                var errorResponse = new ApiCallResponse<OutputType>
                {
                    ErrorResult = new APICallResult<OutputType>()
                    {
                        CallStatus = CallStatusType.Success,
                        StatusCode = httpResponse.StatusCode,
                        ReasonPhrase = httpResponse.ReasonPhrase,
                        Problem = await GetProblemJsonAsync(httpResponse),
                    }
                };

                // If the problem body could not be read or parsed, the result carries the status
                // and reason but no Problem and no flags.
                if (errorResponse.ErrorResult.Problem == null)
                {
                    return errorResponse;
                }

                // Only these four titles set a flag; for example, title "token_expired" sets
                // TokenExpired. Any other title leaves all flags false, with Problem still
                // available.
                if (errorResponse.ErrorResult.Problem.title == "two_factor_code_required")
                {
                    errorResponse.ErrorResult.TwoFactorRequired = true;
                }
                else if (errorResponse.ErrorResult.Problem.title == "two_factor_code_invalid")
                {
                    errorResponse.ErrorResult.TwoFactorInvalid = true;
                }
                else if (errorResponse.ErrorResult.Problem.title == "token_expired")
                {
                    errorResponse.ErrorResult.TokenExpired = true;
                }
                else if (errorResponse.ErrorResult.Problem.title == "invalid_token")
                {
                    errorResponse.ErrorResult.InvalidToken = true;
                }

                return errorResponse;
            }

            // For responses that are not problem-details, the same four markers are recognized
            // only in a 401 reason phrase; for example, 401 with phrase "invalid_token" sets
            // InvalidToken. These results do not copy ReasonPhrase.
            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized && httpResponse.ReasonPhrase == "two_factor_code_required")
            {
                return new ApiCallResponse<OutputType>
                {
                    ErrorResult = new APICallResult<OutputType>()
                    {
                        CallStatus = CallStatusType.Success,
                        StatusCode = httpResponse.StatusCode,
                        TwoFactorRequired = true
                    }
                };
            }
            else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized && httpResponse.ReasonPhrase == "two_factor_code_invalid")
            {
                return new ApiCallResponse<OutputType>
                {
                    ErrorResult = new APICallResult<OutputType>()
                    {
                        CallStatus = CallStatusType.Success,
                        StatusCode = httpResponse.StatusCode,
                        TwoFactorInvalid = true
                    }
                };
            }
            else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized && httpResponse.ReasonPhrase == "token_expired")
            {
                return new ApiCallResponse<OutputType>
                {
                    ErrorResult = new APICallResult<OutputType>()
                    {
                        CallStatus = CallStatusType.Success,
                        StatusCode = httpResponse.StatusCode,
                        TokenExpired = true
                    }
                };
            }
            else if (httpResponse.StatusCode == HttpStatusCode.Unauthorized && httpResponse.ReasonPhrase == "invalid_token")
            {
                return new ApiCallResponse<OutputType>
                {
                    ErrorResult = new APICallResult<OutputType>()
                    {
                        CallStatus = CallStatusType.Success,
                        StatusCode = httpResponse.StatusCode,
                        InvalidToken = true
                    }
                };
            }
            // Any other non-2xx response keeps its status and reason, with the raw body text
            // stored as ErrorBody.
            return new ApiCallResponse<OutputType>
            {
                ErrorResult = new APICallResult<OutputType>()
                {
                    CallStatus = CallStatusType.Success,
                    StatusCode = httpResponse.StatusCode,
                    ReasonPhrase = httpResponse.ReasonPhrase,
                    ErrorBody = await httpResponse.Content?.ReadAsStringAsync()
                }
            };
        }

        private async Task<ProblemJsonObject> GetProblemJsonAsync(HttpResponseMessage response)
        {
            string dataFromServer = null;
            // Reads the whole body as a string. If the read fails or it is not valid JSON, null is
            // returned instead.
            try
            {
                dataFromServer = await response.Content.ReadAsStringAsync();

                // Json.NET returns null for an empty body rather than throwing, and the caller
                // handles that the same way as a parse failure.
                return Deserialize<ProblemJsonObject>(dataFromServer);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Property names match the lowercase members of a problem-details body. Other members in
        /// the body are ignored, and only title drives the flags above.
        /// </summary>
        public class ProblemJsonObject
        {
            public string type { get; set; }
            public string title { get; set; }
            public string detail { get; set; }
        }

        /// <summary>
        /// Variant for value-type results such as int or bool. It has no stream upload and no
        /// raw-string case, and its success result carries no headers.
        /// </summary>
        public async Task<APICallResult<OutputType>> PerformAPICallForNonClassAsync<PostDataType, OutputType>(HttpMethod method, string url, KeyValuePair<string, string>[] headers, PostDataType data) where OutputType : struct
        {
            var apiCallResponse = await GetApiCallResponseAsync<PostDataType, OutputType>(method, url, headers, data, null);
            if (apiCallResponse.ErrorResult != null)
            {
                return apiCallResponse.ErrorResult;
            }
 
            var response = apiCallResponse.Response;
            string responseData = null;
            try
            {
                responseData = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.ContentDownloadInterrupted,
                    StatusCode = response.StatusCode,
                    ResponseHeaders = response.Headers,
                    ContentHeaders = response.Content.Headers,
                    ReasonPhrase = ex.Message
                };
            }

            try
            {
                // This call only tests whether parsing fails. The value placed in the result comes
                // from the second Deserialize call below.
                Deserialize<OutputType>(responseData);
            }
            catch (Exception e)
            {
                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.DeserializationFailed,
                    StatusCode = response.StatusCode,
                    ResponseHeaders = response.Headers,
                    ContentHeaders = response.Content.Headers,
                    ReasonPhrase = e.Message
                };
            }

            return new APICallResult<OutputType>
            {
                CallStatus = CallStatusType.Success,
                StatusCode = response.StatusCode,
                Result = Deserialize<OutputType>(responseData)
            };
        }
      

        /// <summary>
        /// Convenience overload that sends no stream, so the request body is JSON only.
        /// </summary>
        public async Task<APICallResult<OutputType>> PerformAPICallAsync<PostDataType, OutputType>(HttpMethod method, string url, IEnumerable<KeyValuePair<string, string>> headers, PostDataType data) where OutputType : class
        {
            return await PerformAPICallAsync<PostDataType, OutputType>(method, url, headers, data, null);
        }

        public async Task<APICallResult<OutputType>> PerformAPICallAsync<PostDataType, OutputType>(HttpMethod method, string url, IEnumerable<KeyValuePair<string, string>> headers, PostDataType data, Stream dataStream) where OutputType : class
        {
            var apiCallResponse = await GetApiCallResponseAsync<PostDataType, OutputType>(method, url, headers, data, dataStream);
            if (apiCallResponse.ErrorResult != null)
            {
                return apiCallResponse.ErrorResult;
            }
            var response = apiCallResponse.Response;

            // For Stream results, the body is handed over unread. The response is not disposed
            // here, so the stream stays readable by the caller.
            if (typeof(OutputType) == typeof(Stream))
            {
                var value = await response.Content.ReadAsStreamAsync() as OutputType;
                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.Success,
                    StatusCode = response.StatusCode,
                    Result = value,
                    ResponseHeaders = response.Headers,
                    ContentHeaders = response.Content.Headers
                };
            }
            else
            {
                OutputType result = null;
                string responseData = null;
                try
                {
                    responseData = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    return new APICallResult<OutputType>
                    {
                        CallStatus = CallStatusType.ContentDownloadInterrupted,
                        StatusCode = response.StatusCode,
                        ResponseHeaders = response.Headers,
                        ContentHeaders = response.Content.Headers,
                        ReasonPhrase = ex.Message
                    };
                }

                // A string result whose body does not start with a quote is returned verbatim:
                // body hello gives "hello", while body "hello" in quotes is a JSON string literal
                // and is unquoted by Deserialize. An empty body takes this branch and yields "".
                if (typeof(OutputType) == typeof(string) && !responseData.StartsWith("\""))
                {
                    result = responseData as OutputType;
                }
                else
                {
                    try
                    {
                        // For other class types, an empty body yields a null Result with Success
                        // status, because Json.NET returns null instead of throwing.
                        result = Deserialize<OutputType>(responseData);
                    }
                    catch (Exception e)
                    {
                        return new APICallResult<OutputType>
                        {
                            CallStatus = CallStatusType.DeserializationFailed,
                            StatusCode = response.StatusCode,
                            Result = null,
                            ResponseHeaders = response.Headers,
                            ContentHeaders = response.Content.Headers,
                            ReasonPhrase = e.Message
                        };
                    }
                }

                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.Success,
                    StatusCode = response.StatusCode,
                    Result = result,
                    ResponseHeaders = response.Headers,
                    ContentHeaders = response.Content.Headers
                };
            }
        }
        /// <summary>
        /// The private setter marked with JsonProperty lets Json.NET fill ErrorCode during
        /// deserialization; other members of the error body are ignored.
        /// </summary>
        public class WCFError
        {
            private int errorCode;
            [JsonProperty]
            public int ErrorCode { get { return this.errorCode; } private set { this.errorCode = value; } }
        }

        /// <summary>
        /// Always POSTs JSON with no extra headers and no URL check, so a malformed URL makes the
        /// Uri constructor throw. Unlike the path above, the body is read and deserialized as
        /// OutputType before the status is examined.
        /// </summary>
        public async Task<APICallResult<OutputType>> PerformWCFApiCallAsync<PostDataType, OutputType>(string url, PostDataType data)
        {
            var uri = new Uri(url);

            HttpContent content = null;
            if (data != null)
            {
                string serializedPostData = Serialize(data);
                content = new StringContent(serializedPostData, Encoding.UTF8, "application/json");
            }

            var httpRequestMessage = new HttpRequestMessage()
            {
                RequestUri = uri,
                Method = HttpMethod.Post,
                Content = content
            };

            HttpResponseMessage response;
            try
            {
                response = await this.HttpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseHeadersRead);
            }
            catch (TaskCanceledException)
            {
                // As in GetApiCallResponseAsync, the client timeout surfaces as
                // TaskCanceledException.
                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.Timeout
                };
            }
            catch (Exception ex)
            {
                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.OtherIssue,
                    ReasonPhrase = ex.Message
                };
            }

            string responseData = null;
            try
            {
                responseData = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.ContentDownloadInterrupted,
                    StatusCode = response.StatusCode,
                    ResponseHeaders = response.Headers,
                    ContentHeaders = response.Content.Headers,
                    ReasonPhrase = ex.Message
                };
            }

            OutputType result;
            try
            {
                // Because parsing comes before the status check, an error body that does not fit
                // OutputType returns DeserializationFailed, and the 1015/1016 checks below are
                // never reached.
                result = Deserialize<OutputType>(responseData);
            }
            catch (Exception e)
            {
                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.DeserializationFailed,
                    StatusCode = response.StatusCode,
                    ResponseHeaders = response.Headers,
                    ContentHeaders = response.Content.Headers,
                    ReasonPhrase = e.Message
                };
            }

            // A successful result here carries no headers, unlike the results of
            // PerformAPICallAsync.
            if (response.IsSuccessStatusCode)
            {
                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.Success,
                    StatusCode = response.StatusCode,
                    Result = result

                };
            }
            else
            {                
                WCFError apiError = null;
                if (responseData != null)
                {
                    // The error body is parsed a second time as WCFError. Parse failures are
                    // swallowed, which leaves apiError null so the generic result at the end is
                    // returned.
                    try
                    {
                        apiError = Deserialize<WCFError>(responseData);
                    }
                    catch { }
                }

                // Code 1015 sets TokenExpired and code 1016 sets InvalidToken. Any other code, or
                // no parseable code, gives only the status and reason.
                if (apiError != null && apiError.ErrorCode == 1015)
                {
                    return new APICallResult<OutputType>
                    {
                        CallStatus = CallStatusType.Success,
                        StatusCode = response.StatusCode,
                        ReasonPhrase = response.ReasonPhrase,
                        TokenExpired = true
                    };
                }


                if (apiError != null && apiError.ErrorCode == 1016)
                {
                    return new APICallResult<OutputType>
                    {
                        CallStatus = CallStatusType.Success,
                        StatusCode = response.StatusCode,
                        ReasonPhrase = response.ReasonPhrase,
                        InvalidToken = true
                    };
                }


                return new APICallResult<OutputType>
                {
                    CallStatus = CallStatusType.Success,
                    StatusCode = response.StatusCode,
                    ReasonPhrase = response.ReasonPhrase
                };


            }




        }


        /// <summary>
        /// Shared result type for all call paths. ErrorBody and ResponseHeaders have setters only,
        /// so they cannot be read back through this type. Problem can be set only inside this
        /// assembly.
        /// </summary>
        public class APICallResult<T>
        {
            private string errorBody;
            private HttpHeaders responseHeaders;

            public HttpStatusCode StatusCode { get; set; }
            public T Result { get; set; }
            public string ReasonPhrase { get; set; }
            public string ErrorBody { set => this.errorBody = value; }

            public bool TwoFactorRequired { get; set; }
            public bool TwoFactorInvalid { get; set; }
            public CallStatusType CallStatus { get; set; }
            public HttpHeaders ContentHeaders { get; set; }
            public HttpHeaders ResponseHeaders { set => this.responseHeaders = value; }
            public bool TokenExpired { get; set; }
            public bool InvalidToken { get; set; }
            public ProblemJsonObject Problem { get; internal set; }
        }
        /// <summary>
        /// Internal hand-off from GetApiCallResponseAsync: exactly one of Response or ErrorResult
        /// is set on any value it returns.
        /// </summary>
        private class ApiCallResponse<OutputType>
        {
            public HttpResponseMessage Response { get; set; }
            public APICallResult<OutputType> ErrorResult { get; set; }
        }

        /// <summary>
        /// Standard dispose pattern. SuppressFinalize is called even though no finalizer appears
        /// here, so subclasses that add one are covered.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the HttpClient is released. The handler, whether shared or supplied by the
            // caller, is not disposed, because the client was constructed with disposeHandler
            // false.
            this.HttpClient?.Dispose();
        }

        /// <summary>
        /// Uses Json.NET default settings, so property names are written as declared.
        /// </summary>
        private string Serialize<T>(T objectToSerialize)
        {
            return JsonConvert.SerializeObject(objectToSerialize);
        }

        private T Deserialize<T>(string jsonString)
        {           
            // Throws on malformed JSON; each caller wraps this call in its own try/catch to map
            // the failure to a status.
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

    }
}
