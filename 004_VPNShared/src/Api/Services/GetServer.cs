/*
 * GETs server; as with quickconnect, data.response is read straight into a List<VPNServer>.
 */
using System.Collections.Generic;

namespace VPNShared
{
	public class GetServerRequest : AbstractRequest<GetServerResponse>
	{
		public GetServerRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "server"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}
	}

	public class GetServerResponse : List<VPNServer>
	{
		public GetServerResponse() { }
	}
}
