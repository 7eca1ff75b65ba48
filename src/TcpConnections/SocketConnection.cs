/*
 * Opens a client TCP connection to a configured server and returns its NetworkStream, optionally
 * binding first to a chosen local address and port. The settings live in fields with get/set pairs
 * and are read only when Connect runs, so they must be set beforehand. After connecting, the local
 * port and IP fields are overwritten with the values the operating system actually used.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ESFramework;

namespace TcpConnections
{
    internal sealed class SocketConnection : IDisposable
    {
        private TcpClient tcpClient = null;
        private string serverIp = "";
        private int serverPort = 0;
        private int localPort = 0;
        private string localIp = null;
        /// <summary>
        /// These 8192-byte defaults are applied as the socket's send and receive buffer options
        /// just before connecting.
        /// </summary>
        private int sendBufferSize = 8192;
        private int receiveBufferSize = 8192;

        public SocketConnection()
        {
        }

        public SocketConnection(string _serverIp, int _serverPort) : this(_serverIp, _serverPort, 0, null)
        {
        }

        public SocketConnection(string _serverIp, int _serverPort, int iniLocalPort) : this(_serverIp, _serverPort, iniLocalPort, null)
        {
        }

        public SocketConnection(string _serverIp, int _serverPort, int iniLocalPort, string localIP)
        {
            serverIp = _serverIp;
            serverPort = _serverPort;
            localPort = iniLocalPort;
            localIp = localIP;
        }

        public string GetServerIp()
        {
            return serverIp;
        }

        public void SetServerIp(string value)
        {
            serverIp = value;
        }

        public int GetServerPort()
        {
            return serverPort;
        }

        public void SetServerPort(int value)
        {
            serverPort = value;
        }

        public int GetLocalPort()
        {
            return localPort;
        }

        public void SetLocalPort(int value)
        {
            localPort = value;
        }

        public string GetLocalIp()
        {
            return localIp;
        }

        public void SetLocalIp(string value)
        {
            localIp = value;
        }

        public int GetSendBufferSize()
        {
            return sendBufferSize;
        }

        public void SetSendBufferSize(int value)
        {
            sendBufferSize = value;
        }

        public int GetReceiveBufferSize()
        {
            return receiveBufferSize;
        }

        public void SetReceiveBufferSize(int value)
        {
            receiveBufferSize = value;
        }

        public NetworkStream Connect()
        {
            try
            {
                // With no local port and no local IP, the client is not bound, and the operating
                // system picks both address and port during Connect.
                if (localPort <= 0 && localIp == null)
                {
                    tcpClient = new TcpClient();
                }
                else
                {
                    // A port was given without an IP, so the first entry of
                    // NetworkHelper.GetIPList is used; an empty list makes the indexer throw.
                    if (localIp == null)
                    {
                        List<string> ipList = NetworkHelper.GetIPList();
                        localIp = ipList[0];
                    }
                    IPEndPoint bindEndPoint = new IPEndPoint(IPAddress.Parse(localIp), localPort);
                    // Taking the family from the bind end point gives an IPv6 local address an
                    // IPv6 socket, which Bind needs.
                    tcpClient = new TcpClient(bindEndPoint.AddressFamily);
                    // ReuseAddress must be set before Bind to affect it, letting the bind use a
                    // local port still held by an earlier socket.
                    tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    tcpClient.Client.Bind(bindEndPoint);
                }

                // Setting ReuseAddress again covers the unbound path too. The buffer sizes are set
                // before Connect so they apply to the new connection.
                tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
                tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
                tcpClient.Connect(serverIp, serverPort);

                // The fields are read back from the real local end point, so a port of 0 becomes
                // the assigned port. A later Connect on the same object would then bind to that
                // port.
                IPEndPoint localEndPoint = (IPEndPoint)tcpClient.Client.LocalEndPoint;
                localPort = localEndPoint.Port;
                localIp = localEndPoint.Address.ToString();

                return tcpClient.GetStream();
            }
            catch (Exception ex)
            {
                // Closes a client created before the failure, then rethrows so the caller still
                // sees the error.
                if (tcpClient != null)
                {
                    tcpClient.Close();
                }
                throw ex;
            }
        }

        public void Dispose()
        {
            // Does nothing if Connect was never called.
            if (tcpClient != null)
            {
                tcpClient.Close();
            }
        }
    }
}
