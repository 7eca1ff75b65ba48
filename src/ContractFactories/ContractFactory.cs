/*
 * Picks the object that parses messages on a connection by contract format style: the Stream style
 * gets a stream-based session and every other style falls through to the text-based one, for TCP
 * streams and UDP clients alike. The helper is cast to the interface that matches the chosen
 * style, so a helper of the wrong kind throws InvalidCastException.
 */
using System.Net.Sockets;
using ESFramework;
using ESFramework.Codec;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;
using ESFramework.Engine.ContractStyle.Text;
using ESFramework.Engine.Udp;
using MessageReceiving;
using PacketQueues;

namespace ContractFactories
{
    internal static class ContractFactory
    {
        public static ContractSession CreateContract(ContractFormatStyle style, NetworkStream stream, IContractHelper helper, AgileIPE agileIpe, int maxMessageSize, int serverID)
        {
            if (style == ContractFormatStyle.Stream)
            {
                return new StreamContractSession(stream, (IStreamContractHelper)helper, agileIpe, maxMessageSize, serverID);
            }

            return new TextContractSession(stream, (ITextContractHelper)helper, agileIpe, maxMessageSize, serverID);
        }

        public static ContractSession CreateUdpContract(ContractFormatStyle style, IUdpClient udpClient, IContractHelper helper, int maxMessageSize, int serverID)
        {
            if (style == ContractFormatStyle.Stream)
            {
                return new UdpStreamContractSession(udpClient, (IStreamContractHelper)helper, maxMessageSize, serverID);
            }

            // The UDP text case returns a receiver type, not a session type, but it is handed back
            // as a ContractSession like the others.
            return new UdpMessageReceiver(udpClient, (ITextContractHelper)helper, maxMessageSize, serverID);
        }
    }
}
