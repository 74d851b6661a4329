// Stand-in for the WifiConnect library (not served by any registry): the Wi-Fi state check,
// written over System.Net.NetworkInformation from what the pages call.
using System.Linq;
using System.Net.NetworkInformation;

namespace WifiConnect
{
    /// <summary>
    /// Tells whether the machine's Wi-Fi adapter is connected (the pump controller is reached over
    /// Wi-Fi).
    /// </summary>
    public class WifiHelper
    {
        private string adapterId;

        /// <summary>
        /// Finds the Wi-Fi adapter, preferring one that is up.
        /// </summary>
        public void initial()
        {
            adapterId = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .OrderBy(n => n.OperationalStatus == OperationalStatus.Up ? 0 : 1)
                .Select(n => n.Id).FirstOrDefault();
        }

        public bool isWifiConnect()
        {
            if (adapterId == null)
                initial();
            return NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.Id == adapterId && n.OperationalStatus == OperationalStatus.Up);
        }
    }
}
