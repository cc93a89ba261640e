/*
 * Logs in by POSTing the password to auth. On a 200 reply, PostProcessing stores the token as a
 * SecureString and the account's username and email on the client, which later requests use for
 * X-Token, X-Username and X-Email.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Utilizr;
using Utilizr.Async;

namespace VPNShared
{
	public class AuthRequest : AbstractRequest<AuthResponse>
	{
		public AuthRequest()
		{
		}

		public string password { get; set; }

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "auth"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.POST; }
		}

		protected override void PostProcessing(BaseResponse<AuthResponse> response)
		{
			// The token comes from data.response while username and email come from data.account,
			// so both blocks must be present.
			ApiClient.Token = response.Result.token.ToSecureString();
			ApiClient.Username = response.data.account.username;
			ApiClient.EmailAddress = response.data.account.email;
		}

		protected override object GetObjectForRequestLogging()
		{
			// Round-trips through JSON so the logged dictionary has the body's keys with the
			// password masked, leaving the request object untouched.
			var json = JsonConvert.SerializeObject(this);

			var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
			dict["password"] = "#####";
			return dict;
		}

		protected override BaseResponse<AuthResponse> GetObjectForResponseLogging(BaseResponse<AuthResponse> response)
		{
			response.Result.token = "#####";
			return response;
		}
	}

	public class AuthResponse
	{
		public AuthResponse()
		{
		}

		public string token { get; set; }
	}
}
