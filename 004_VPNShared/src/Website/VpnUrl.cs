/*
 * Names six website destinations as enum values for selecting a URL.
 */
namespace VPNShared.Website
{
    public enum VPN_URL
    {
        HOME, HELP, ACCOUNT, UPGRADE, FORGOT_PASSWORD, SIGNUP
    }
}
