/*
 * Static networking helpers that share no state and need no call order. The IP lookups hand
 * straight off to ESBasic's NetworkUtil. Both ReceiveData overloads keep calling Stream.Read until
 * an exact byte count has arrived. GetMinMTU finds the smallest IPv4 MTU across adapters, and
 * IsIPAddress tests whether text parses as a literal address.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;
using ESBasic.Network;

namespace ESFramework
{
    public static class NetworkHelper
    {
        /// <summary>
        /// 获取本机可用的Ipv4地址
        /// </summary>
        public static List<string> GetIPList()
        {
            return ESBasic.Network.NetworkUtil.GetLocalIPList();
        }

        /// <summary>
        /// 获取本机满足指定协议族以及可用的Ip地址
        /// </summary>
        public static List<string> GetIPList(AddressFamily family)
        {
            return ESBasic.Network.NetworkUtil.GetLocalIPList(family);
        }

        /// <summary>
        /// 获取第一个可用的Ip地址
        /// </summary>
        public static string GetFirstIP()
        {
            return ESBasic.Network.NetworkUtil.GetFirstIP();
        }

        /// <summary>
        /// 接收定长的数据
        /// </summary>
        public static byte[] ReceiveData(Stream stream, int size)
        {
            byte[] buffer = new byte[size];
            int dataNum = 0;
            int totalNum = 0;
            do
            {
                // Read may return fewer bytes than requested, so each pass asks only for the
                // remainder and writes after the bytes already received.
                dataNum = stream.Read(buffer, totalNum, size - totalNum);

                // A zero return means the stream ended before size bytes arrived, so the partial
                // buffer is dropped and ReadSocketFailure is thrown.
                if (dataNum == 0)
                {
                    throw new ESException( ESFramework.ExceptionType.ReadSocketFailure);
                }
                totalNum += dataNum;

            } while (totalNum < buffer.Length);

            return buffer;
        }
        /// <summary>
        /// 接收定长数据
        /// </summary>
        public static void ReceiveData(Stream stream, byte[] buff, int offset, int size)
        {
            int dataNum = 0;
            int totalNum = 0;
            do
            {
                // Bytes land from offset onward, so offset 4 with size 10 fills buff[4] through
                // buff[13].
                dataNum = stream.Read(buff, totalNum + offset, size - totalNum);

                if (dataNum == 0)
                {
                    throw new ESException(ESFramework.ExceptionType.ReadSocketFailure);
                }
                totalNum += dataNum;

            } while (totalNum < size);
        }

        public static ushort GetMinMTU()
        {
            List<ushort> mtuList = new List<ushort>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Loopback adapters are skipped, and so are adapters without IPv4 (next check),
                // because only IPv4 properties are queried.
                if (NetworkInterfaceType.Loopback == adapter.NetworkInterfaceType)
                {
                    continue;
                }
                if (!adapter.Supports(NetworkInterfaceComponent.IPv4))
                {
                    continue;
                }
                mtuList.Add((ushort)adapter.GetIPProperties().GetIPv4Properties().Mtu);
            }

            // This is returned when no adapter qualifies.
            ushort minMtu = 999;
            if (mtuList.Count > 0)
            {
                minMtu = mtuList[0];
                for (int i = 1; i < mtuList.Count; i++)
                {
                    // With MTUs 1500 and 1400 the minimum becomes 1400.
                    minMtu = mtuList[i] < minMtu ? mtuList[i] : minMtu;
                }
            }

            return minMtu;
        }

        /// <summary>
        /// 判断一个字符串是否能直接解析成IP地址(不含域名)
        /// </summary>
        public static bool IsIPAddress(string txt)
        {
            // Null or empty text returns false before parsing is attempted.
            if (string.IsNullOrEmpty(txt))
            {
                return false;
            }

            IPAddress ip = null;
            return IPAddress.TryParse(txt, out ip);
        }
    }
}
