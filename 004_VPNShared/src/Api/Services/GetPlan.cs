/*
 * GETs plan and returns its name, code, expiry and discount; an unparseable expiry fails the whole
 * reply, while a missing one leaves DateTime's default.
 */
using System;
namespace VPNShared
{
	public class GetPlanRequest : AbstractRequest<GetPlanResponse>
	{
		public GetPlanRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "plan"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}
	}

	public class GetPlanResponse
	{
		public GetPlanResponse()
		{
		}

		public string name { get; set; }

		public string planCode { get; set; }

		public DateTime expiry { get; set; }

		public int discountPercentage { get; set; }
	}
}
