/*
 * Takes one snapshot of the device's connection state from the Connectivity plugin in the
 * constructor. isNetworkConnected is not refreshed later, so a fresh check needs a new instance.
 */
using Plugin.Connectivity;

namespace ESS_Mobile
{
    public class NetworkConnectivity
    {
        public bool isNetworkConnected;
        public NetworkConnectivity()
        {
            isNetworkConnected = CheckOnlineConnectivity();
        }

        bool CheckOnlineConnectivity()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                return true;
            }
            else
                return false;
        }
    }
}
