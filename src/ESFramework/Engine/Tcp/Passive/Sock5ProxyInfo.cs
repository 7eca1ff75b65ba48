/*
 * Holds the address, port and optional user name and password of a proxy server as plain mutable
 * settings. The constructors fill them through the public properties, and each property reads or
 * writes its backing field with no checks.
 */
using System.Net.Sockets;

namespace ESFramework.Engine.Tcp.Passive
{
    public class Sock5ProxyInfo
    {
        /// <summary>
        /// Stored exactly as given, with no format check, so any string is accepted.
        /// </summary>
        string proxyServerIP;
        /// <summary>
        /// Not range-checked, so zero, negative or out-of-range ports are kept as given.
        /// </summary>
        int proxyServerPort;
        /// <summary>
        /// Stays null unless set through the four-argument constructor or the property.
        /// </summary>
        string userName;
        string password;

        /// <summary>
        /// Leaves both strings and the credentials null and the port at 0 until the properties are
        /// set.
        /// </summary>
        public Sock5ProxyInfo()
        {
        }

        /// <summary>
        /// The user name and password stay null with this constructor.
        /// </summary>
        public Sock5ProxyInfo(string _proxyServerIP, int _proxyServerPort)
        {
            this.ProxyServerIP = _proxyServerIP;
            this.ProxyServerPort = _proxyServerPort;
        }

        /// <summary>
        /// Sets the same values as the two-argument constructor, plus the credentials, which are
        /// kept even when null.
        /// </summary>
        public Sock5ProxyInfo(string _proxyServerIP, int _proxyServerPort, string _userName, string _password)
        {
            this.ProxyServerIP = _proxyServerIP;
            this.ProxyServerPort = _proxyServerPort;
            this.UserName = _userName;
            this.Password = _password;
        }


        public string ProxyServerIP
        {
            get
            {
                return this.proxyServerIP;
            }
            set
            {
                this.proxyServerIP = value;
            }
        }
        public int ProxyServerPort
        {
            get
            {
                return this.proxyServerPort;
            }
            set
            {
                this.proxyServerPort = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        /// <param name="ipAddress">服务器的IP地址</param>
        /// <param name="port">服务器的侦听端口</param>
        /// <param name="reqType">1为socks5代理请求</param>
        /// <param name="addrType">1为IPV4地址，3为域名</param>
        /// <param name="socketStatus">套接口的状态,仅在返回值为NULL时才有参考意义</param>
        internal NetworkStream OpenTunnel(string ipAddress, int port, int reqType, int addrType, out ProxyConnectStatus socketStatus)
        {
            socketStatus = default(ProxyConnectStatus);
            return null;
        }
    }
}
