using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Async;

namespace VPNShared
{
    /// <summary>
    /// Holds a registered request hook and the request type it belongs to.
    /// </summary>
    internal class HookHolder
    {
        public HookHolder()
        {
        }

        /// <summary>
        /// Stored as object so that hooks of different generic types fit one list; it is cast to
        /// Delegate and invoked dynamically.
        /// </summary>
        public object HookDelegate { get; set; }
        /// <summary>
        /// Compared by exact type with request.GetType(), so a hook registered for a base request
        /// type never fires for a subclass.
        /// </summary>
        public Type RequestType { get; set; }
    }

    /// <summary>
    /// API client. The main point of interaction with the service
    /// </summary>
	public class APIClient
	{
        /// <summary>
        /// Track the hooks
        /// </summary>
        List<HookHolder> _hooks = new List<HookHolder>();

        /// <summary>
        /// Create a new API client through supplying all of the data
        /// </summary>
        /// <param name="username">Username.</param>
        /// <param name="serviceUrl">Service URL.</param>
        /// <param name="email">Email.</param>
        /// <param name="token">Token.</param>
        /// <param name="hardwareId">Hardware identifier.</param>
        public APIClient(string username, string serviceUrl, string email, SecureString token, string hardwareId)
        {
            // SecureString is a reference type, so this client shares the caller's instance;
            // disposing it elsewhere affects this client too.
            this.Username = username;
            this.ServiceUrl = serviceUrl;
            this.Token = token;
            this.EmailAddress = email;
            this.HardwareId = hardwareId;
        }

        /// <summary>
        /// Create a new API client in the context of the stored configuration
        /// </summary>
        public APIClient()
        {
            // Values are read once here; later changes to the stored configuration do not reach
            // this instance.
            this.Username = Loadable<Details>.Instance.Username;
            this.ServiceUrl = Loadable<Config>.Instance.ApiServiceUrl;
            this.EmailAddress = Loadable<Details>.Instance.EmailAddress;
            this.Token = Loadable<Secure>.Instance.Token();
            this.HardwareId = Loadable<Details>.Instance.GetHardwareId();
        }

        /// <summary>
        /// Occurs when the API returns any response (regardless of success/failure)
        /// Do not throw from this event, it should be 100% safe, it will swallow unhanded exceptions.
        /// </summary>
        public event AnyResponseHook ResponseReceived;

        /// <summary>
        /// Occurs when there is an authentication error - eg user removed account, or access token changed
        /// </summary>
        public event EventHandler<AuthErrorEventArgs> AuthenticationError;

        /// <summary>
        /// Gets or sets the service URL
        /// </summary>
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the email address
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the token used to authenticate. This needs to be disposed!
        /// </summary>
        public SecureString Token { get; set; }

        /// <summary>
        /// Gets or sets the hardware id
        /// </summary>
        /// <value>The hardware identifier.</value>
        public string HardwareId { get; set; }

        /// <summary>
        /// Execute a request synchronously
        /// </summary>
        /// <param name="request">Request.</param>
        /// <typeparam name="TResponse">The 1st type parameter.</typeparam>
        public BaseResponse<TResponse> ExecuteRequest<TResponse>(AbstractRequest<TResponse> request)
        {
            // Starts the request without a callback and blocks until it ends.
            return EndExecuteRequest(BeginExecuteRequest(request), request);
        }

        /// <summary>
        /// Execute a request asynchronously
        /// </summary>
        /// <returns>The execute request.</returns>
        /// <param name="request">Request.</param>
        /// <param name="callback">Callback.</param>
        /// <typeparam name="TResponse">The 1st type parameter.</typeparam>
        public IAsyncResult BeginExecuteRequest<TResponse>(AbstractRequest<TResponse> request, System.AsyncCallback callback = null)
        {
            // The request keeps a reference to this client; executing the same request object with
            // another client rebinds it.
            return request.Execute(this, callback);
        }

        /// <summary>
        /// End an asynchronous request execution
        /// </summary>
        /// <returns>The execute request.</returns>
        /// <param name="result">Result.</param>
        /// <param name="request">Request.</param>
        /// <typeparam name="TResponse">The 1st type parameter.</typeparam>
        public BaseResponse<TResponse> EndExecuteRequest<TResponse>(IAsyncResult result, AbstractRequest<TResponse> request)
        {
            // The request only fixes the response type; the outcome comes from the IAsyncResult.
            return request.EndExecute(result);
        }

        /// <summary>
        /// internal API to mark that there is a problem with auth in this client, causes an event to trigger
        /// </summary>
        /// <param name="code">Http error code</param>
        /// <param name="message">Message.</param>
        internal void MarkAuthenticationInvalid(int code, string message)
        {
            // Request handling calls this when the API reports 401.
            OnAuthenticationError(code, message);
        }

        /// <summary>
        /// Handle raising the error event
        /// </summary>
        /// <param name="code">Http error code</param>
        /// <param name="message">Message.</param>
        protected virtual void OnAuthenticationError(int code, string message)
        {
            // Runs on the request's thread, and handler exceptions are not caught here, unlike
            // ResponseReceived, so they propagate to whoever called MarkAuthenticationInvalid.
            AuthenticationError?.Invoke(this, new AuthErrorEventArgs { Code = code, Message = message });
        }

        /// <summary>
        /// Clients call this to call the api hooks
        /// </summary>
        /// <param name="request">Request.</param>
        /// <param name="response">Response.</param>
        /// <typeparam name="TResponse">The 1st type parameter.</typeparam>
        internal void NotifyRequestCompleted<TResponse>(AbstractRequest<TResponse> request, BaseResponse<TResponse> response)
        {
            //notify the api client
            OnAnyResponseReceived(AnyResponseData.FromResponseData(response.data, response.meta, request.GetType()));

            // Hooks run after ResponseReceived, in registration order; a failing hook is logged
            // and the remaining hooks still run.
            foreach (var hook in _hooks)
            {
                // DynamicInvoke wraps a hook's exception in TargetInvocationException; it is
                // logged and never reaches the request.
                try
                {
                    //try to match hook by request type and notify appropriate that they should get their custom logic fired
                    if (hook.RequestType == request.GetType())
                        ((Delegate)hook.HookDelegate).DynamicInvoke(request, response); //eat the hard exceptions one step back, so we can immediately break loops
                }
                catch (Exception ex)
                {
                    Log.Exception("API_HOOKS", ex);
                    //don't escalate as the downstream knows its request failed
                }
            }
        }

        /// <summary>
        /// Add a custom request complete hook
        /// </summary>
        /// <returns>The custom request complete hook.</returns>
        /// <param name="hook">Hook.</param>
        /// <typeparam name="TRequest">The 1st type parameter.</typeparam>
        /// <typeparam name="TResponse">The 2nd type parameter.</typeparam>
        public void AddCustomRequestCompleteHook<TRequest, TResponse>(PostRequestHook<TRequest, TResponse> hook)
            where TRequest:VPNShared.AbstractRequest<TResponse>
        {
            // Registrations are not deduplicated, so adding the same hook twice makes it run twice
            // per matching response.
            var holder = new HookHolder
            {
                HookDelegate = hook,
                RequestType = typeof (TRequest),
            };

            //register it in the internal list, requests will be by type matched up to their hooks
            this._hooks.Add(holder);
        }

        /// <summary>
        /// Handle raising the any response event
        /// </summary>
        /// <param name="data">Data.</param>
        protected virtual void OnAnyResponseReceived(AnyResponseData data)
        {
            //try to invoke all the crappy client code - and eat exceptions so we don't screw down the pipeline
            try
            {
                // Exceptions are logged and swallowed, but a throwing subscriber stops later
                // subscribers of the same event from running.
                this.ResponseReceived?.Invoke(data);
            }
            catch (Exception ex)
            {
                Log.Exception("API_HOOK", ex);
            }
        }

        /// <summary>
        /// Authentication error event arguments
        /// </summary>
        public class AuthErrorEventArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets the code of the HTTP error.
            /// </summary>
            /// <value>The code.</value>
            public int Code { get; set; }

            /// <summary>
            /// Gets or sets the message.
            /// </summary>
            /// <value>The message.</value>
            public string Message { get; set; }
        }
    }

    /// <summary>
    /// Data created with any response through our API, used by the APIClient notify response recieves
    /// </summary>
    public class AnyResponseData
    {
        /// <summary>
        /// Private, so instances come only from FromResponseData.
        /// </summary>
        private AnyResponseData()
        {
        }

        /// <summary>
        /// Gets or sets the versions.
        /// </summary>
        /// <value>The versions.</value>
        public GetVersionResponse Versions { get; set; }

        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        /// <value>The account.</value>
        public GetAccountResponse Account { get; set; }

        /// <summary>
        /// Gets or sets the plan.
        /// </summary>
        /// <value>The plan.</value>
        public GetPlanResponse Plan { get; set; }

        /// <summary>
        /// Gets or sets the meta data.
        /// </summary>
        /// <value>The meta.</value>
        public Meta Meta { get; set; }

        /// <summary>
        /// Gets or sets the result object specific to the HTTP request that was made
        /// </summary>
        /// <value>The result object.</value>
        public object ResultObject { get; set; }

        /// <summary>
        /// Gets or sets the type of the request.
        /// </summary>
        /// <value>The type of the request.</value>
        public Type RequestType { get; set; }

        /// <summary>
        /// Creates a new AnyResponseData from the standard piece of response data that all JSON API responses follow
        /// </summary>
        /// <returns>The response data.</returns>
        /// <param name="data">Data.</param>
        /// <param name="meta">Meta.</param>
        /// <param name="requestType">Request type.</param>
        /// <typeparam name="TResponse">The 1st type parameter.</typeparam>
        public static AnyResponseData FromResponseData<TResponse>(Data<TResponse> data, Meta meta, Type requestType)
        {
            // data is dereferenced directly, so a null data throws here; meta is copied as it is.
            return new AnyResponseData
            {
                Versions = data.versions,
                Account = data.account,
                Plan = data.plan,
                Meta = meta,
                ResultObject = data.response,
                RequestType = requestType
            };
        }
    }
}
