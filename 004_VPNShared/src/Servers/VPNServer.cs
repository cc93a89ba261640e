using System.Collections.Generic;

namespace VPNShared
{
    /// <summary>
    /// One VPN server as the API lists it
    /// </summary>
    public class VPNServer
    {
        /// <summary>
        /// Gets or sets the host name of the server
        /// </summary>
        public string ServerName { get; set; }

        public string City { get; set; }

        public string CountryCode { get; set; }

        public string CountryName { get; set; }

        public double Latitude { get; set; }

        public double Longditude { get; set; }

        /// <summary>
        /// Gets or sets the codes of the plans that may use this server
        /// </summary>
        public List<string> Plans { get; set; } = new List<string>();

        public bool Super { get; set; }

        public bool CanUseWithPlan(string planCode)
        {
            // A null Plans list allows no plan.
            return Plans != null && Plans.Contains(planCode);
        }

        /// <summary>
        /// A server is the same server when its host name is, whichever server list it came from
        /// </summary>
        public override bool Equals(object obj)
        {
            // Compared exactly, case included. Two servers with null host names are equal, and
            // GetHashCode agrees by hashing null as empty.
            return obj is VPNServer other && other.ServerName == ServerName;
        }

        public override int GetHashCode()
        {
            return (ServerName ?? string.Empty).GetHashCode();
        }
    }
}
