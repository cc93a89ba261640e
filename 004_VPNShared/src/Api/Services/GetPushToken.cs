/*
 * Describes the GET push/token request and its answer, which holds authToken, remainingTtl and
 * channelName. Before the response is logged, its authToken is overwritten with a mask.
 */
namespace VPNShared
{
	public class GetPushTokenRequest : AbstractRequest<GetPushTokenResponse>
	{
		public GetPushTokenRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "push/token"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}

		protected override BaseResponse<GetPushTokenResponse> GetObjectForResponseLogging(BaseResponse<GetPushTokenResponse> response)
		{
			response.Result.authToken = "#####";
			return response;
		}
	}

	public class GetPushTokenResponse
	{
		public GetPushTokenResponse()
		{
		}

		public string authToken { get; set; }

		public int remainingTtl { get; set; }

		public string channelName { get; set; }
	}
}
