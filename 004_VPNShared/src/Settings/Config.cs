/*
 * Holds the brand's name, API and website addresses, colours and map-pin type. Loadable reads them
 * from the path that getLoadPath supplies.
 */
using System.IO;
using Utilizr;
using Utilizr.Info;

namespace VPNShared
{
    /// <summary>
    /// The brand's settings, read from the config file that ships in the app's Resources; never saved
    /// </summary>
    public class Config : Loadable<Config>
    {
        public string BrandName { get; set; }

        public string ApiServiceUrl { get; set; }

        public string WebsiteUrl { get; set; }

        public string SideMenuBackground { get; set; }

        public string LoginWindowBackground { get; set; }

        public string LoginSecondaryButtonTextColour { get; set; }

        public string LoginButtonTextColour { get; set; }

        public string LoginButtonColour { get; set; }

        public string BannerTextColor { get; set; }

        public string BannerBackgroundColor { get; set; }

        public string MapPinType { get; set; }

        protected override string getLoadPath()
        {
            // Resolves ../Resources/config.json against AppInfo.AppDirectory and normalizes the
            // result with GetFullPath. For an app directory of /App/Contents/MacOS this gives
            // /App/Contents/Resources/config.json.
            return Path.GetFullPath(Path.Combine(AppInfo.AppDirectory, "..", "Resources", "config.json"));
        }
    }
}
