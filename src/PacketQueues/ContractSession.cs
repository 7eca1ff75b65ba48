using System;
using System.Net;
using System.Text;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;
using ESFramework.Engine.ContractStyle.Text;
using Packets;

namespace PacketQueues
{
    /// <summary>
    /// 从信道读取消息。一条消息（帧）为：StartToken + 定长消息头 + 消息体 + EndToken，
    /// Stream风格没有Token，Text风格的Token为UTF8文本。
    /// </summary>
    internal abstract class ContractSession
    {
        private IContractHelper helper;
        private int maxMessageSize;
        private int serverID;
        private byte[] startToken = new byte[0];
        private byte[] endToken = new byte[0];

        protected ContractSession(IContractHelper contractHelper, int _maxMessageSize, int _serverID)
        {
            this.helper = contractHelper;
            this.maxMessageSize = _maxMessageSize;
            this.serverID = _serverID;

            ITextContractHelper textHelper = contractHelper as ITextContractHelper;
            if (textHelper != null)
            {
                this.startToken = Encoding.UTF8.GetBytes(textHelper.StartToken);
                this.endToken = Encoding.UTF8.GetBytes(textHelper.EndToken);
            }
        }

        /// <summary>
        /// 读取下一条消息，没有等待的数据时返回null。
        /// </summary>
        public abstract ReceiveResult Receive();

        /// <summary>
        /// 消息体之前的长度：StartToken + 消息头
        /// </summary>
        protected int PrefixLength
        {
            get { return this.startToken.Length + this.helper.MessageHeaderLength; }
        }

        private int FrameLength(IMessageHeader header)
        {
            return this.PrefixLength + header.MessageBodyLength + this.endToken.Length;
        }

        /// <summary>
        /// 按消息头要从流中读取的帧长度；消息头为null或者帧超过最大长度时只读PrefixLength。
        /// </summary>
        protected int GetReadLength(IMessageHeader header)
        {
            return header == null || this.FrameLength(header) > this.maxMessageSize ? this.PrefixLength : this.FrameLength(header);
        }

        /// <summary>
        /// 解析帧开头的消息头，StartToken不符或者消息头非法时返回null。
        /// </summary>
        protected IMessageHeader ParseHeader(byte[] frame)
        {
            if (!Matches(frame, 0, this.startToken))
            {
                return null;
            }
            IStreamContractHelper streamHelper = this.helper as IStreamContractHelper;
            if (streamHelper != null)
            {
                return streamHelper.ParseMessageHeader(frame, 0);
            }
            string header = Encoding.UTF8.GetString(frame, this.startToken.Length, this.helper.MessageHeaderLength);
            return ((ITextContractHelper)this.helper).ParseMessageHeader(header);
        }

        /// <summary>
        /// 检查一个完整的帧，并用其消息头和消息体构建消息。
        /// </summary>
        protected ReceiveResult Parse(IPEndPoint sender, byte[] frame)
        {
            UserAddress address = new UserAddress(sender, this.serverID);
            if (frame.Length < this.PrefixLength)
            {
                return new ReceiveResult(address, MessageInvalidType.IncompleteMessage);
            }
            if (!Matches(frame, 0, this.startToken))
            {
                return new ReceiveResult(address, MessageInvalidType.InvalidToken);
            }
            IMessageHeader header = this.ParseHeader(frame);
            if (header == null)
            {
                return new ReceiveResult(address, MessageInvalidType.InvalidHeader);
            }
            int frameLength = this.FrameLength(header);
            if (frameLength > this.maxMessageSize)
            {
                return new ReceiveResult(address, MessageInvalidType.MessageSizeOverflow);
            }
            if (frame.Length < frameLength)
            {
                return new ReceiveResult(address, MessageInvalidType.IncompleteMessage);
            }
            if (!Matches(frame, frameLength - this.endToken.Length, this.endToken))
            {
                return new ReceiveResult(address, MessageInvalidType.InvalidToken);
            }

            byte[] body = new byte[header.MessageBodyLength];
            Buffer.BlockCopy(frame, this.PrefixLength, body, 0, body.Length);
            return new ReceiveResult(address, new ReceivedMessage(header, body, frame));
        }

        private static bool Matches(byte[] frame, int offset, byte[] token)
        {
            for (int i = 0; i < token.Length; i++)
            {
                if (frame[offset + i] != token[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
