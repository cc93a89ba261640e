/*
 * Mirrors the JSON envelope every API reply is read into: meta holds the body status, messages a
 * list of texts, and data the typed response beside optional account, versions and plan blocks.
 */
using System.Collections.Generic;
namespace VPNShared
{
	public class BaseResponse<TResponse>
	{
		public BaseResponse()
		{
		}

		public Meta meta { get; set; }

		public List<Message> messages { get; set; }

		public Data<TResponse> data { get; set; }

		public TResponse Result
		{
			// Throws NullReferenceException when the reply has no data block.
			get { return data.response; }
		}
	}

	public class Message
	{
		public Message()
		{
		}

		public string text { get; set; }

		public string type { get; set; }
	}

	public class Meta
	{
		public Meta()
		{
		}

		public int statusCode { get; set; }

		public string statusMessage { get; set; }

		public long? count { get; set; }

		public long SafeCount
		{
			// A missing count reads as 0.
			get { return count ?? 0; }
		}
	}

	public class Data<TResponse>
	{
		public Data()
		{
		}

		public GetAccountResponse account { get; set; }

		public GetVersionResponse versions { get; set; }

		public GetPlanResponse plan { get; set; }

		public TResponse response { get; set; }
	}
}
