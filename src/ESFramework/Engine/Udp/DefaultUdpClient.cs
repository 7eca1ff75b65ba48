/*
 * Wraps a bound UdpClient so that receiving never blocks.
 */
using System.Net;
using System.Net.Sockets;

using ESFramework.Codec;

namespace ESFramework.Engine.Udp
{
    public class DefaultUdpClient : IUdpClient
    {
        private UdpClient udpClient;
        public DefaultUdpClient(UdpClient client)
        {
            udpClient = client;
        }

        public void Send(byte[] data, IPEndPoint endPoint)
        {
            udpClient.Send(data, data.Length, endPoint);
        }

        public byte[] Receive(ref IPEndPoint remoteEP)
        {
            // Returns null when no bytes are queued, so the caller never blocks waiting on an idle
            // socket.
            if (udpClient.Client.Available == 0)
            {
                return null;
            }
            return udpClient.Receive(ref remoteEP);
        }


        public void Close()
        {
            udpClient.Close();
        }
    }

    
   
}
