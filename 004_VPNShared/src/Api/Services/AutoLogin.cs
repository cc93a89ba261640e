/*
 * GETs account/sso and returns its token, ttl and urlQuery; only the token is masked in the logged
 * copy, and nothing is stored on the client.
 */
namespace VPNShared
{
	public class AutoLoginRequest : AbstractRequest<AutoLoginResponse>
	{
		public AutoLoginRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "account/sso"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}

		protected override BaseResponse<AutoLoginResponse> GetObjectForResponseLogging(BaseResponse<AutoLoginResponse> response)
		{
			response.Result.token = "####";
			return response;
		}

	}

	public class AutoLoginResponse
	{
		public AutoLoginResponse()
		{
		}

		public string token { get; set; }

		public int ttl { get; set; }

		public string urlQuery { get; set; }
	}
}
