using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESFramework.Core;
using ESFramework.Engine.Udp;

namespace ESPlus.Tests
{
    // A caller's engine: binds to loopback, on the given port or a free one.
    public class TestEngine : BaseUdpEngine
    {
        public TestEngine(bool server, ContractFormatStyle style, IMessageDispatcher dispatcher, bool enhanced)
        {
            this.isServer = server;
            this.Port = 0;
            this.ContractFormatStyle = style;
            this.ContractHelper = StreamHelper.For(style);
            this.MessageDispatcher = dispatcher;
            this.UseEnhancedUdp = enhanced;
        }

        public IPEndPoint EndPoint
        {
            get { return new IPEndPoint(System.Net.IPAddress.Loopback, this.Port); }
        }

        protected override UdpClient BindUdpClient()
        {
            UdpClient client = new UdpClient(new IPEndPoint(System.Net.IPAddress.Loopback, this.Port));
            this.Port = ((IPEndPoint)client.Client.LocalEndPoint).Port;
            return client;
        }
    }

    // Records what it gets; a server answers each message with "re:" and its body.
    public class TestDispatcher : IMessageDispatcher
    {
        private ContractFormatStyle style;
        private bool answer;

        public TestDispatcher(ContractFormatStyle _style, bool _answer)
        {
            this.style = _style;
            this.answer = _answer;
        }

        public List<string> Bodies = new List<string>();
        public List<bool> OnPoolThread = new List<bool>();

        public int Count
        {
            get { lock (this.Bodies) { return this.Bodies.Count; } }
        }

        public IMessage DispatchMessage(IMessage msg)
        {
            string body = TestMessage.BodyOf(msg);
            lock (this.Bodies)
            {
                this.Bodies.Add(body);
                this.OnPoolThread.Add(Thread.CurrentThread.IsThreadPoolThread);
            }
            return this.answer ? new TestMessage(this.style, msg.Header.MessageType, "re:" + body) : null;
        }
    }

    // Forwards datagrams between a client and a server, dropping every dropEvery-th one in each direction,
    // or all of them while Silent.
    public class LossyRelay : IDisposable
    {
        private UdpClient front = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private UdpClient back = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private IPEndPoint server;
        private IPEndPoint client;
        public volatile bool Silent;

        public LossyRelay(IPEndPoint _server, int dropEvery)
        {
            this.server = _server;
            new Thread(() => this.Forward(this.front, this.back, true, dropEvery)) { IsBackground = true }.Start();
            new Thread(() => this.Forward(this.back, this.front, false, dropEvery)) { IsBackground = true }.Start();
        }

        public IPEndPoint FrontEndPoint
        {
            get { return (IPEndPoint)this.front.Client.LocalEndPoint; }
        }

        public IPEndPoint BackEndPoint
        {
            get { return (IPEndPoint)this.back.Client.LocalEndPoint; }
        }

        private void Forward(UdpClient from, UdpClient to, bool toServer, int dropEvery)
        {
            try
            {
                for (int count = 1; ; count++)
                {
                    IPEndPoint sender = null;
                    byte[] datagram = from.Receive(ref sender);
                    if (toServer)
                    {
                        this.client = sender;
                    }
                    if (!this.Silent && count % dropEvery != 0)
                    {
                        to.Send(datagram, datagram.Length, toServer ? this.server : this.client);
                    }
                }
            }
            catch (Exception)
            {
                // closed
            }
        }

        public void Dispose()
        {
            this.front.Close();
            this.back.Close();
        }
    }
}
