/*
 * GETs account and reads the account's id, name, email, username, throughput and status.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VPNShared
{
	public class GetAccountRequest : AbstractRequest<GetAccountResponse>
	{
		public GetAccountRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "account"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}
	}

	public class GetAccountResponse
	{
		public GetAccountResponse()
		{
		}

		public string id { get; set; }

		public string name { get; set; }

		public string email { get; set; }

		public string username { get; set; }

		public string throughput { get; set; }

		/// <summary>
		/// StringEnumConverter maps "active" to 1 and "pendingSetup" to 2; any other string fails
		/// deserialisation, which deserialiseResponse logs and rethrows.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public AccountStatus status { get; set; }

		public enum AccountStatus
		{
			active = 1,
			pendingSetup = 2,
		}
	}
}
