/*
 * Adds a favourite by POSTing {"name":...} to favourite; unlike DeleteFavouriteRequest, the name
 * goes in the JSON body and so into the hashed token.
 */
namespace VPNShared
{
	public class PutFavouriteRequest : AbstractRequest<PutFavouriteResponse>
	{
		public PutFavouriteRequest()
		{
		}

		public string name { get; set; }

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "favourite"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.POST; }
		}		
	}

	public class PutFavouriteResponse
	{
		public PutFavouriteResponse()
		{
		}

		public string result { get; set; }
	}
}
