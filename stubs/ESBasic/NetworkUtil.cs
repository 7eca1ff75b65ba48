// Stand-in for the outside ESBasic library: the local addresses of this machine.
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ESBasic.Network
{
    public static class NetworkUtil
    {
        /// <summary>
        /// The IPv4 addresses of the adapters that are up, loopback left out.
        /// </summary>
        public static List<string> GetLocalIPList()
        {
            return GetLocalIPList(AddressFamily.InterNetwork);
        }

        public static List<string> GetLocalIPList(AddressFamily family)
        {
            List<string> list = new List<string>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation info in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.AddressFamily == family && !IPAddress.IsLoopback(info.Address))
                    {
                        list.Add(info.Address.ToString());
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The first of GetLocalIPList(), or null where there is none.
        /// </summary>
        public static string GetFirstIP()
        {
            List<string> list = GetLocalIPList();
            return list.Count > 0 ? list[0] : null;
        }
    }
}
