/*
 * GETs quickconnect; the response type is itself a List<VPNServer>, so data.response must be a
 * JSON array of servers.
 */
using System.Collections.Generic;
namespace VPNShared
{
	public class GetQuickConnectRequest : AbstractRequest<GetQuickConnectResponse>
	{
		public GetQuickConnectRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "quickconnect"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}
	}

	public class GetQuickConnectResponse : List<VPNServer>
	{
		public GetQuickConnectResponse() { }
	}
}
