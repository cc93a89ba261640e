/*
 * GETs favourite and returns the saved city names as a list of strings; nothing is stored on the
 * client.
 */
using System.Collections.Generic;

namespace VPNShared
{
	public class GetFavouriteRequest : AbstractRequest<GetFavouritesResponse>
	{
		public GetFavouriteRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "favourite"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}
	}

	public class GetFavouritesResponse
	{
		public GetFavouritesResponse()
		{
		}

		public List<string> cities{ get; set; }
	}
}
