namespace ESFramework.Core
{
    public enum ContractFormatStyle
    {
        /// <summary>
        /// 二进制：定长消息头 + 消息体
        /// </summary>
        Stream,

        /// <summary>
        /// 文本：StartToken + 定长消息头 + 消息体 + EndToken（UTF8）
        /// </summary>
        Text
    }

    public enum ProtocolType
    {
        TCP,
        UDP
    }

    public enum MessageInvalidType
    {
        /// <summary>
        /// 消息头无法解析
        /// </summary>
        InvalidHeader,

        /// <summary>
        /// Text风格的StartToken或EndToken不符
        /// </summary>
        InvalidToken,

        /// <summary>
        /// 消息超过最大长度
        /// </summary>
        MessageSizeOverflow,

        /// <summary>
        /// 数据比消息头所说的短
        /// </summary>
        IncompleteMessage
    }

    /// <summary>
    /// 使用者提供的协议帮助器：用于解析使用者自己的消息格式。
    /// </summary>
    public interface IContractHelper
    {
        /// <summary>
        /// 消息头的长度（Text风格不含StartToken）
        /// </summary>
        int MessageHeaderLength { get; }
    }
}
