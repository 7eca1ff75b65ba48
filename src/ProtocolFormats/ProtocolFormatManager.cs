using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;
using ESFramework.Engine.ContractStyle.Text;
using EaLpUUy2awSRjaAAVSy;
using pM0LdAyjnyjj8vxkjtm;

namespace ProtocolFormats
{
    static class ProtocolFormatManager
    {
        /// <summary>
        /// 根据协议格式创建对应的协议对象。
        /// </summary>
        /// <param name="contractFormatStyle"></param>
        /// <param name="helper"></param>
        /// <param name="minCmdID"></param>
        /// <param name="maxCmdID"></param>
        /// <returns></returns>
        public static MessageParsing.IContract CreateContract(ContractFormatStyle contractFormatStyle, IContractHelper helper, int minCmdID, int maxCmdID)
        {
            if (contractFormatStyle == ContractFormatStyle.Stream)
            {
                return new StreamContract((ESFramework.Engine.ContractStyle.Stream.IStreamContractHelper)helper, minCmdID, maxCmdID);
            }
            else
            {
                return new TextContract((ESFramework.Engine.ContractStyle.Text.ITextContractHelper)helper, minCmdID, maxCmdID);
            }
        }
    }
}
