/*
 * Removes a favourite with DELETE on favourite/{name}; [JsonIgnore] keeps name out of JSON
 * serialisation, since it travels in the path.
 */
using Newtonsoft.Json;
using System;

namespace VPNShared
{
	public class DeleteFavouriteRequest : AbstractRequest<DeleteFavouriteResponse>
	{
		public DeleteFavouriteRequest()
		{
		}

		[JsonIgnore]
		public string name { get; set; }

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			// Escaped so spaces and slashes stay inside one segment: "New York" becomes
			// favourite/New%20York; a null name throws here.
			get { return string.Format("favourite/{0}", Uri.EscapeDataString(name)); }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.DELETE; }
		}
	}

	public class DeleteFavouriteResponse
	{
		public DeleteFavouriteResponse()
		{
		}

		public string result { get; set; }
	}	
}
