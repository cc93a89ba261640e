namespace VPNShared.Utils
{
    /// <summary>
    /// Places a latitude and longitude on an equirectangular map of MapWidth x MapHeight, Y from the top
    /// </summary>
    public class MapUtil
    {
        public double MapWidth { get; set; }

        public double MapHeight { get; set; }

        public (double X, double Y) ConvertLatLongToXY(double latitude, double longitude)
        {
            // Latitude comes first. On a 360x180 map, (0, 0) lands at (180, 90) and (90, -180) at
            // (0, 0).
            return ((longitude + 180) / 360 * MapWidth, (90 - latitude) / 180 * MapHeight);
        }
    }
}
