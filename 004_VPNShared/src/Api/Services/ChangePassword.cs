/*
 * Sends the new password with PUT to account and masks it in the request log. No PostProcessing is
 * defined, so the client's token, username and email stay as they were.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace VPNShared
{
	public class ChangePasswordRequest : AbstractRequest<ChangePasswordResponse>
	{
		public ChangePasswordRequest()
		{
		}

		public string password { get; set; }

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "account"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.PUT; }
		}

		protected override object GetObjectForRequestLogging()
		{
			var json = JsonConvert.SerializeObject(this);

			var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
			dict["password"] = "#####";
			return dict;
		}
	}

	public class ChangePasswordResponse
	{
		public ChangePasswordResponse()
		{
		}

		public string result { get; set; }

		public string message { get; set; }
	}
}
