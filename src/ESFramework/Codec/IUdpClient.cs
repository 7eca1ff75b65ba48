using System.Net;

namespace ESFramework.Codec
{
    public interface IUdpClient
    {
        void Send(byte[] data, IPEndPoint endPoint);

        /// <summary>
        /// 接收下一个数据报，没有等待的数据时返回null。
        /// </summary>
        byte[] Receive(ref IPEndPoint remoteEP);

        void Close();
    }
}
