using System;

namespace VPNShared
{
    /// <summary>
    /// HTTP verb of a request
    /// </summary>
    public enum RequestMethod
    {
        GET,
        POST,
        PUT,
        DELETE
    }

    /// <summary>
    /// A non-200 answer of the API
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// Kept apart from the message so callers can branch on the HTTP code. CreateAccount does
        /// this for 409 Conflict.
        /// </summary>
        public int StatusCode { get; private set; }
    }

    public delegate void AnyResponseHook(AnyResponseData data);

    public delegate void PostRequestHook<TRequest, TResponse>(TRequest request, BaseResponse<TResponse> response);
}
