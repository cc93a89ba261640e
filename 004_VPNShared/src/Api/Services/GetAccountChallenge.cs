/*
 * GETs account/challenge and returns a challengeToken string; nothing is stored on the client.
 */
namespace VPNShared
{
	public class GetAccountChallengeRequest : AbstractRequest<GetAccountChallengeResponse>
	{
		public GetAccountChallengeRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "account/challenge"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}
	}

	public class GetAccountChallengeResponse
	{
		public GetAccountChallengeResponse()
		{
		}

		public string challengeToken { get; set; }
	}
}
