/*
 * Registers an account by POSTing name, email, password, challengeToken and language to account,
 * the endpoint GetAccountRequest and ChangePasswordRequest use with GET and PUT. On success
 * PostProcessing stores the returned username and authToken and the email from data.account on the
 * client; the password is masked in the request log and authToken in the response log.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Utilizr;
namespace VPNShared
{
	public class CreateAccountRequest : AbstractRequest<CreateAccountResponse>
	{
		public CreateAccountRequest()
		{
		}

		public string name { get; set; }

		public string email { get; set; }

		public string password { get; set; }

		public string challengeToken { get; set; }

		public string language { get; set; }

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "account"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.POST; }
		}

		protected override void PostProcessing(BaseResponse<CreateAccountResponse> response)
		{
			// The request itself was signed with whatever token the client held before; these
			// values apply from the next request on.
			ApiClient.Username = response.Result.username;
			ApiClient.Token = response.Result.authToken.ToSecureString();
			ApiClient.EmailAddress = response.data.account.email;
		}

		protected override object GetObjectForRequestLogging()
		{
			var json = JsonConvert.SerializeObject(this);

			var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
			dict["password"] = "#####";
			return dict;
		}

		protected override BaseResponse<CreateAccountResponse> GetObjectForResponseLogging(BaseResponse<CreateAccountResponse> response)
		{
			response.Result.authToken = "#####";
			return response;
		}
	}

	public class CreateAccountResponse
	{
		public CreateAccountResponse()
		{
		}

		public string result { get; set; }

		public string username { get; set; }

		public string authToken { get; set; }
	}
}
