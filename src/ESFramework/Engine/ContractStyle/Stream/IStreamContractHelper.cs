using ESFramework.Core;

namespace ESFramework.Engine.ContractStyle.Stream
{
    public interface IStreamContractHelper : IContractHelper
    {
        /// <summary>
        /// 解析从offset开始的MessageHeaderLength个字节，不是合法的消息头时返回null。
        /// </summary>
        IMessageHeader ParseMessageHeader(byte[] buff, int offset);
    }
}
