/*
 * Wi-Fi mode: infrastructure through an access point, or ad hoc.
 */
namespace ProtectorNet.Common
{
    public enum WifiNetworkType
    {
        Infrastructure,
        Adhoc
    }
}
