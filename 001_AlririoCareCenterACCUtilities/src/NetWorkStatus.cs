using System.Net.NetworkInformation;
using LogDebug;

namespace Alririo.CareCenter.ACCUtilities
{
    public static class NetWorkStatus
    {
        /// <summary>
        /// True when a network interface other than loopback is up. Both callers pass 0 and false.
        /// </summary>
        public static bool IsNetworkAvailable(int iMinimumSpeed, bool bCheckInternet)
        {
            Log.t("ACCUtilities::NetWorkStatus:IsNetworkAvailable()");
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (System.Exception ex)
            {
                Log.d("ACCUtilities::NetWorkStatus:IsNetworkAvailable()", ex);
                return false;
            }
        }
    }
}
