/*
 * Sends one JSON API call per request object and turns the reply into a typed BaseResponse.
 * Execute stores the client and hands execute to AsyncHelper. execute picks the GET/DELETE or
 * PUT/POST path from Method. Both paths build the request through RequestFactory, add X- headers
 * with a hashed X-Token, log the request, read the reply and pass it to deserialiseResponse. A
 * reply whose meta.statusCode is not 200 becomes an ApiException, and a 401 also marks the
 * client's authentication invalid. A 200 reply runs the subclass's PostProcessing and then the
 * client's NotifyRequestCompleted.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using Utilizr;
using Utilizr.Async;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;

namespace VPNShared
{
	public abstract class AbstractRequest<TResponse>
	{
		/// <summary>
		/// Set only by Execute; FullUrl, FullUrlLogStr and the header and token code all read it,
		/// so Execute has to run before any of them.
		/// </summary>
		private APIClient _client;
		internal abstract string Endpoint { get; }
		internal abstract RequestMethod Method { get; }
		/// <summary>
		/// Used both as the path segment after ServiceUrl and inside the hashed message in
		/// generateMac, so changing it changes the URL and the token together.
		/// </summary>
		const string API_VERSION = "v1";

		protected abstract void ApplyExtraHeaders();

		protected AbstractRequest()
		{
		}

		protected APIClient ApiClient
		{
			get { return _client; }
		}

		/// <summary>
		/// _client is a single field, so one request object holds one client at a time; EndExecute
		/// must be given the IAsyncResult returned here.
		/// </summary>
		internal IAsyncResult Execute(APIClient client, AsyncCallback callback = null)
		{
			_client = client;
			return AsyncHelper<BaseResponse<TResponse>>.BeginExecute(execute, callback, true);
		}
		internal BaseResponse<TResponse> EndExecute(IAsyncResult result)
		{
			return AsyncHelper<BaseResponse<TResponse>>.EndExecute(result);
		}

		internal string EndpointLogStr
		{
			// Needs no client, so it is usable before Execute; GET on account gives
			// "(GET)v1/account".
			get { return "({0}){1}/{2}".format(Method, API_VERSION, Endpoint); }
		}

		internal string FullUrlLogStr
		{
			get { return "({0}){1}/{2}/{3}".format(Method, _client.ServiceUrl, API_VERSION, Endpoint); }
		}

		internal string FullUrl
		{
			// ServiceUrl is joined as is, so a trailing slash on it would put a double slash
			// before v1.
			get { return "{0}/{1}/{2}".format(_client.ServiceUrl, API_VERSION, Endpoint); }
		}

		private BaseResponse<TResponse> execute()
		{
			switch(Method)
			{
				case RequestMethod.GET:
				case RequestMethod.DELETE:
					return executeGetOrDelete(Method.ToString());
				case RequestMethod.PUT:
				case RequestMethod.POST:
					return executePutOrPost(Method.ToString());
				default:
					// Any other RequestMethod value is rejected before a request is built.
					throw new NotSupportedException("Only GET / PUT / POST / DELETE be supported 'ere they be, now be orf with yer");
			}
		}

		private BaseResponse<TResponse> executeGetOrDelete(string method)
		{
			// DELETE reuses the GET builder, which sets GET; the method is overwritten straight
			// after.
			var request = RequestFactory.CreateStandardGetRequest(FullUrl);
			request.Method = method;
			// GET and DELETE send no body, so the token is hashed over an empty string.
			applyDefaultXHeaders(request, string.Empty);
			// Every subclass shown leaves ApplyExtraHeaders empty.
			ApplyExtraHeaders();
			logRequest(request);

			var response = getResponseWithLogging(request);

			var processed = deserialiseResponse(response);

			// deserialiseResponse has already thrown for any other status, so this holds for every
			// reply that reaches here.
			if(processed.meta.statusCode == (int)HttpStatusCode.OK)
			{
				PostProcess(processed);
			}

			return processed;
		}

		private void PostProcess(BaseResponse<TResponse> responseObject)
		{
			PostProcessing(responseObject);
			// PostProcessing runs before the client is notified, so values it stores on the
			// client, such as AuthRequest's token, are in place by then.
			ApiClient.NotifyRequestCompleted(this, responseObject);
		}

		private BaseResponse<TResponse> deserialiseResponse(string json)
		{
			//detect exception format errors
			try
			{
				// meta.statusCode comes from the JSON body, not the HTTP status; HTTP errors
				// surface earlier as WebException in getResponseWithLogging.
				var processed = JsonConvert.DeserializeObject<BaseResponse<TResponse>>(json);

				if(processed.meta.statusCode != (int)HttpStatusCode.OK)
				{
					if(processed.meta.statusCode == (int)HttpStatusCode.Unauthorized)
					{
						// A 401 in the body marks the client's authentication invalid before the
						// ApiException is thrown.
						_client.MarkAuthenticationInvalid(processed.meta.statusCode, processed.meta.statusMessage);
					}
					throw new ApiException(processed.meta.statusCode, processed.meta.statusMessage);
				}

				return processed;
			}
			catch(Exception ex) //json mismatch
			{
				// Every exception from this block, including the ApiException for a non-200
				// status, is logged under this message and rethrown unchanged.
				Log.Exception("API", ex, "Invalid JSON returned from {0}".format(EndpointLogStr));
				throw;
			}
		}

		private BaseResponse<TResponse> executePutOrPost(string httpMethod)
		{
			// Json.NET writes only public members, so the body holds the subclass's public
			// properties, e.g. {"name":"Paris"} for PutFavouriteRequest; internal Endpoint and
			// Method and protected ApiClient stay out.
			var postData = JsonConvert.SerializeObject(this, Formatting.None);
			var postDataBytes = Encoding.UTF8.GetBytes(postData);
			// A byte count, not a character count, since UTF-8 can use several bytes per
			// character; it becomes the Content-Length.
			var contentLength = postDataBytes.Length;			

			var request = RequestFactory.CreateStandardPostRequest(FullUrl, contentLength, httpMethod);
			// The same postData string is hashed into X-Token, so the bytes written below must be
			// exactly this string.
			applyDefaultXHeaders(request, postData);
			ApplyExtraHeaders();

			logRequest(request, postData);

			//write post data
			try
			{			
				// The Begin and End calls run back to back, so this blocks until the request
				// stream is available.
				using (var writer = request.EndGetRequestStream(request.BeginGetRequestStream(null, null)))
				{
					writer.Write(postDataBytes, 0, postDataBytes.Length);
				}
			}
			catch(WebException ex)
			{
				//this will log the response object for web status exceptions
				logWebException(ex);
				// logWebException throws its own ApiException when the server answered; this
				// rethrow is reached only when it returned, e.g. when the exception carried no
				// response.
				throw;
			}

			var response = getResponseWithLogging(request);

			var processed = deserialiseResponse(response);

			if(processed.meta.statusCode == (int)HttpStatusCode.OK)
			{
				PostProcess(processed);
			}

			return processed;
		}

		private void applyDefaultXHeaders(HttpWebRequest request, string postData)
		{
			try
			{
				// Sent in X-Time and also hashed into X-Token, so the server sees the same value
				// in both.
				var requestTime = DateTime.UtcNow.ToUnixTimestamp(DateTimeKind.Utc);
				// X-Username is left out until the client has a username, e.g. before AuthRequest
				// or CreateAccountRequest has stored one; X-Email has no such check.
				if(!string.IsNullOrEmpty(_client.Username))
					request.Headers["X-Username"] = _client.Username;
				request.Headers["X-Email"] = _client.EmailAddress;
				request.Headers["X-Time"] = requestTime.ToString();
				// Any platform that is neither Windows nor Mac reports linux.
				request.Headers["X-Platform"] = Platform.IsWindows ? "windows" : Platform.IsMac ? "mac" : "linux";
				request.Headers["X-ClientId"] = _client.HardwareId;
				request.Headers["X-Token"] = generateMac(requestTime, postData);
			}
			catch(Exception ex)
			{
				Log.Exception("API", ex, "Error adding headers to request");
				throw;
			}
		}

		/// <summary>
		/// Logs the headers, status and body of an HTTP error reply and converts it to an
		/// ApiException carrying the HTTP status, marking authentication invalid on 401. When the
		/// WebException has no usable response, the generic catch swallows the failure and the
		/// method returns, leaving the caller to rethrow the original WebException.
		/// </summary>
		private void logWebException(WebException ex)
		{
			var httpStatusCode = (HttpStatusCode)0;
			IDictionary<string, object> errorResponseObject = new Dictionary<string, object>();
			try
			{
				//get the status code
				errorResponseObject = ex.Response.Headers.AllKeys
									.ToDictionary(i => i, i => (object)ex.Response.Headers[i]);

				var httpResponse = (HttpWebResponse)ex.Response;

				errorResponseObject["Status Code"] = httpStatusCode = httpResponse.StatusCode;
				errorResponseObject["Status Description"] = httpResponse.StatusDescription;	

				//attempt to get the response as a string
				using (var stream = ex.Response.GetResponseStream())
				{
					using(var reader = new StreamReader(stream))
					{
						var responseString = reader.ReadToEnd();
						//attempt to deserialise - will fail if the response isn't JSon
						try
						{
							// A JSON body is logged as a parsed object, anything else as the raw
							// string.
							errorResponseObject["Error Response"] = JsonConvert.DeserializeObject(responseString);
						}
						catch(Exception)
						{
							errorResponseObject["Error Response"] = responseString;
						}
					}
				}

				//map common exception types
				throw new ApiException((int)httpResponse.StatusCode, httpResponse.StatusDescription);
			}
			catch(ApiException apiException)
			{ 
				//log the data here as we're unable to log it in the WebException handler below
				if(errorResponseObject.Count == 0)
				{
					Log.Error("API", apiException.ToString());
				}

				if(apiException.StatusCode == (int)HttpStatusCode.Unauthorized)
				{
					_client.MarkAuthenticationInvalid(apiException.StatusCode, apiException.Message);
				}

				// The finally block logs the collected data before this ApiException leaves the
				// method.
				throw;
			}			
			catch(Exception)
			{
				//do nothing, NOTE this must come after the ApiException catch handler
			}
			finally
			{
				// Empty only when the failure came before the response headers were read.
				if(errorResponseObject.Count > 0)
				{
					Log.Objects(LoggingLevel.Error, "API", new object[] { errorResponseObject }, "Request error from {0}".format(EndpointLogStr));
				}
			}
		}
		/// <summary>
		/// Runs after applyDefaultXHeaders, so the logged headers include X-Time and X-Token;
		/// parameters go through GetObjectForRequestLogging so subclasses can mask fields.
		/// </summary>
		private void logRequest(HttpWebRequest request, string postData = "")
		{
			var requestObject = new Dictionary<string, object>();
			requestObject["Endpoint"] = Endpoint;
			requestObject["Headers"] = request.Headers.AllKeys.ToDictionary(i => i, i => request.Headers[i]);			
			requestObject["RequestParams"] = GetObjectForRequestLogging();
			
			Log.Objects(LoggingLevel.Info, "API", new object[] { requestObject }, " Executing api request {0}".format(EndpointLogStr));
		}
		private string getResponseWithLogging(HttpWebRequest request)
		{
			try
			{				
				string responseData;
				// Blocks until the reply arrives; an HTTP error status throws WebException here.
				using(var response = (HttpWebResponse)request.EndGetResponse(request.BeginGetResponse(null, null)))
				using(var stream = response.GetResponseStream())
				using(var reader = new StreamReader(stream, Encoding.UTF8))
				{										
					responseData = reader.ReadToEnd();

					var responseObject = new Dictionary<string, object>();
					responseObject["Endpoint"] = Endpoint;
					responseObject["Headers"] = response.Headers.AllKeys.ToDictionary(i => i, i => response.Headers[i]);
					try
					{
						// This is a separate deserialised copy, so masking done by
						// GetObjectForResponseLogging overrides changes only what is logged; the
						// raw string returned below is parsed again by deserialiseResponse.
						responseObject["responseData"] = GetObjectForResponseLogging(JsonConvert.DeserializeObject<BaseResponse<TResponse>>(responseData));
					}
					catch(Exception)
					{
						// Replies that don't fit BaseResponse<TResponse>, or whose override throws
						// because data is missing, are logged as the raw string.
						responseObject["responseData"] = responseData;
					}
					Log.Objects(LoggingLevel.Info, "API", new object[] { responseObject }, "Received response from api request {0}".format(EndpointLogStr));
				}
				return responseData;
			}
			catch(WebException ex)
			{
				logWebException(ex);					
				throw;
			}
		}

		/// <summary>
		/// Hashes "{token}:/v1/{endpoint}:{body}:{time}"; GET account at time 1000 hashes
		/// "&lt;token&gt;:/v1/account::1000", the empty body giving two colons. Endpoint is used in
		/// its escaped form, so DeleteFavouriteRequest's name is covered.
		/// </summary>
		private string generateMac(int requestTime, string postData)
		{
			var apiToken = _client.Token.ToUnsecureString();

			var message = string.Format("{0}:/{1}/{2}:{3}:{4}"
				, apiToken
				, API_VERSION
				, Endpoint
				, postData
				, requestTime);

			return message.HashSHA256();
		}

		/// <summary>
		/// Runs only for 200 replies, before the client's completion notice.
		/// </summary>
		protected virtual void PostProcessing(BaseResponse<TResponse> response) { }
		/// <summary>
		/// Returns the request itself; overrides return a dictionary copy with secrets replaced.
		/// </summary>
		protected virtual object GetObjectForRequestLogging()
		{
			return this;
		}
		/// <summary>
		/// Receives a logging-only copy of the reply, so overrides may change it in place.
		/// </summary>
		protected virtual BaseResponse<TResponse> GetObjectForResponseLogging(BaseResponse<TResponse> response)
		{
			return response;
		}
	}
}
