using System.Net;
using ESFramework.Codec;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Text;
using PacketQueues;
using Packets;

namespace MessageReceiving
{
    /// <summary>
    /// UDP：一个数据报就是一条消息。
    /// </summary>
    internal class UdpStreamContractSession : ContractSession
    {
        private IUdpClient udpClient;

        public UdpStreamContractSession(IUdpClient client, IContractHelper helper, int maxMessageSize, int serverID)
            : base(helper, maxMessageSize, serverID)
        {
            this.udpClient = client;
        }

        public override ReceiveResult Receive()
        {
            IPEndPoint sender = null;
            byte[] datagram = this.udpClient.Receive(ref sender);
            return datagram == null ? null : this.Parse(sender, datagram);
        }
    }

    /// <summary>
    /// UDP，Text风格。
    /// </summary>
    internal class UdpMessageReceiver : UdpStreamContractSession
    {
        public UdpMessageReceiver(IUdpClient client, ITextContractHelper helper, int maxMessageSize, int serverID)
            : base(client, helper, maxMessageSize, serverID)
        {
        }
    }
}
