using System.Net;

namespace ESFramework
{
    /// <summary>
    /// 可序列化的终结点地址。
    /// </summary>
    public class AgileIPE
    {
        public AgileIPE()
        {
        }

        public AgileIPE(IPEndPoint ipe)
        {
            this.IP = ipe.Address.ToString();
            this.Port = ipe.Port;
        }

        public string IP { get; set; }

        public int Port { get; set; }

        public static implicit operator AgileIPE(IPEndPoint ipe)
        {
            return ipe == null ? null : new AgileIPE(ipe);
        }
    }
}
