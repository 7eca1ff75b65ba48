using System.Net;
using System.Net.Sockets;
using ESFramework;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Text;
using PacketQueues;
using Packets;

namespace MessageReceiving
{
    /// <summary>
    /// TCP：从NetworkStream依次读取消息头和其后的部分。
    /// </summary>
    internal class StreamContractSession : ContractSession
    {
        private NetworkStream stream;
        private IPEndPoint sender;

        public StreamContractSession(NetworkStream _stream, IContractHelper helper, AgileIPE agileIpe, int maxMessageSize, int serverID)
            : base(helper, maxMessageSize, serverID)
        {
            this.stream = _stream;
            this.sender = new IPEndPoint(IPAddress.Parse(agileIpe.IP), agileIpe.Port);
        }

        public override ReceiveResult Receive()
        {
            if (!this.stream.DataAvailable)
            {
                return null;
            }

            byte[] prefix = NetworkHelper.ReceiveData(this.stream, this.PrefixLength);
            byte[] frame = new byte[this.GetReadLength(this.ParseHeader(prefix))];
            prefix.CopyTo(frame, 0);
            if (frame.Length > prefix.Length)
            {
                NetworkHelper.ReceiveData(this.stream, frame, prefix.Length, frame.Length - prefix.Length);
            }
            return this.Parse(this.sender, frame);
        }
    }

    /// <summary>
    /// TCP，Text风格。
    /// </summary>
    internal class TextContractSession : StreamContractSession
    {
        public TextContractSession(NetworkStream stream, ITextContractHelper helper, AgileIPE agileIpe, int maxMessageSize, int serverID)
            : base(stream, helper, agileIpe, maxMessageSize, serverID)
        {
        }
    }
}
