using ESFramework.Core;

namespace Packets
{
    /// <summary>
    /// 读取一条消息的结果：合法的消息，或者非法的类型。
    /// </summary>
    internal class ReceiveResult
    {
        private UserAddress userAddress;
        private IMessage message;
        private MessageInvalidType invalidType;

        public ReceiveResult(UserAddress address, IMessage msg)
        {
            this.userAddress = address;
            this.message = msg;
        }

        public ReceiveResult(UserAddress address, MessageInvalidType type)
        {
            this.userAddress = address;
            this.invalidType = type;
        }

        public bool IsValid()
        {
            return this.message != null;
        }

        public UserAddress GetUserAddress()
        {
            return this.userAddress;
        }

        public IMessage GetMessage()
        {
            return this.message;
        }

        public MessageInvalidType GetInvalidType()
        {
            return this.invalidType;
        }
    }
}
