// Stand-in for the outside ESBasic library: facts about this machine.
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace ESBasic.Helpers
{
    public static class MachineHelper
    {
        /// <summary>
        /// The physical addresses of the adapters that have one, as hex text.
        /// </summary>
        public static IList<string> GetMacAddress()
        {
            List<string> list = new List<string>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                string mac = adapter.GetPhysicalAddress().ToString();
                if (mac.Length > 0)
                {
                    list.Add(mac);
                }
            }
            return list;
        }
    }
}
