/*
 * GETs version and returns one VersionItem per release stream, each with version, url and sha256;
 * the JSON key internal fills the dev property.
 */
using Newtonsoft.Json;
using System;

namespace VPNShared
{
	public class GetVersionRequest : AbstractRequest<GetVersionResponse>
	{
		public GetVersionRequest()
		{
		}

		protected override void ApplyExtraHeaders()
		{
		}

		internal override string Endpoint
		{
			get { return "version"; }
		}

		internal override RequestMethod Method
		{
			get { return RequestMethod.GET; }
		}
	}

	public class GetVersionResponse
	{
		public GetVersionResponse()
		{
		}

		public VersionItem live { get; set; }

		public VersionItem beta { get; set; }

		[JsonProperty(PropertyName="internal")]
		public VersionItem dev { get; set; }

		public VersionItem ppi { get; set; }

		public VersionItem GetItemByReleaseStream(string releaseStream)
		{
			// Matching ignores case, e.g. "Beta" returns beta; both "internal" and "dev" return
			// dev, any unknown name falls back to live, and a null name throws.
			switch(releaseStream.ToLower())
			{
				case "live":
					return live;
				case "beta":
					return beta;
				case "internal":
				case "dev":
					return dev;
				case "ppi":
					return ppi;
				default:
					return live;
			}
		}
	}

	public class VersionItem
	{
		public VersionItem()
		{
		}

		public string version { get; set; }

		public string url { get; set; }

		/// <summary>SHA-256 of the file at url, in hex: the updater installs only a file that matches it</summary>
		public string sha256 { get; set; }
	}
}
