namespace ESFramework.Core
{
    /// <summary>
    /// 消息：消息头及其序列化后的字节。
    /// </summary>
    public interface IMessage
    {
        IMessageHeader Header { get; }

        byte[] ToStream();
    }

    public interface IMessageHeader
    {
        int MessageType { get; }

        /// <summary>
        /// 紧跟在消息头之后的消息体的长度（字节）
        /// </summary>
        int MessageBodyLength { get; }
    }

    /// <summary>
    /// 处理收到的消息，返回要回复的消息，不回复时返回null。
    /// </summary>
    public interface IMessageDispatcher
    {
        IMessage DispatchMessage(IMessage msg);
    }

    /// <summary>
    /// 引擎按消息头和消息体构建的消息，ToStream()给出收到的原始字节。
    /// </summary>
    public class ReceivedMessage : IMessage
    {
        private IMessageHeader header;
        private byte[] body;
        private byte[] frame;

        public ReceivedMessage(IMessageHeader _header, byte[] _body, byte[] _frame)
        {
            this.header = _header;
            this.body = _body;
            this.frame = _frame;
        }

        public IMessageHeader Header
        {
            get { return this.header; }
        }

        public byte[] Body
        {
            get { return this.body; }
        }

        public byte[] ToStream()
        {
            return this.frame;
        }
    }
}
