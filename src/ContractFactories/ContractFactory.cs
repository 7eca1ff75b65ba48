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
        public static ContractSession CreateContract(ContractFormatStyle style, NetworkStream stream, IContractHelper helper, AgileIPE agileIpe, int firstSetting, int secondSetting)
        {
            if (style == ContractFormatStyle.Stream)
            {
                return new StreamContractSession(stream, (IStreamContractHelper)helper, agileIpe, firstSetting, secondSetting);
            }

            return new TextContractSession(stream, (ITextContractHelper)helper, agileIpe, firstSetting, secondSetting);
        }

        public static ContractSession CreateUdpContract(ContractFormatStyle style, IUdpClient udpClient, IContractHelper helper, int firstSetting, int secondSetting)
        {
            if (style == ContractFormatStyle.Stream)
            {
                return new UdpStreamContractSession(udpClient, (IStreamContractHelper)helper, firstSetting, secondSetting);
            }

            return new UdpMessageReceiver(udpClient, (ITextContractHelper)helper, firstSetting, secondSetting);
        }
    }
}
