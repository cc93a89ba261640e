/*
 * GETs config and returns a secret and a certificate. Only secret is masked in the logged copy;
 * the value handed to callers keeps it, since the logged reply is parsed separately.
 */
namespace VPNShared
{
	public class GetSecretRequest : AbstractRequest<GetSecretResponse>
	{
		public GetSecretRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "config"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}

		protected override BaseResponse<GetSecretResponse> GetObjectForResponseLogging(BaseResponse<GetSecretResponse> response)
		{
			response.Result.secret = "#####";
			return response;
		}
	}

	public class GetSecretResponse
	{
		public GetSecretResponse()
		{
		}

		public string secret { get; set; }

		public string certificate { get; set; }
	}
}
