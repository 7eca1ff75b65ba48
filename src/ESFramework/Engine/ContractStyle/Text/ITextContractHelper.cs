using ESFramework.Core;

namespace ESFramework.Engine.ContractStyle.Text
{
    public interface ITextContractHelper : IContractHelper
    {
        string StartToken { get; }

        string EndToken { get; }

        /// <summary>
        /// 解析紧跟StartToken的消息头文本，不是合法的消息头时返回null。
        /// </summary>
        IMessageHeader ParseMessageHeader(string header);
    }
}
