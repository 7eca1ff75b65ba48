using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;
using ESFramework.Engine.Udp;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Friends;
using ESPlus.Application.Friends.Server;
using ESPlus.Serialization;

// A client asks a server for a user's friends over UDP on loopback; "--enhanced" turns on the enhanced UDP.
// The messages are the caller's own: an 8-byte header (type, body length), then a contract written by CompactPropertySerializer.
class Program
{
    const int ReqFriends = 1, ResFriends = 2;

    class Header : IMessageHeader
    {
        public int MessageType { get; set; }
        public int MessageBodyLength { get; set; }
    }

    class Message : IMessage
    {
        private byte[] body;

        public Message(int type, object contract)
        {
            this.body = CompactPropertySerializer.Default.Serialize(contract.GetType(), contract);
            this.Header = new Header { MessageType = type, MessageBodyLength = this.body.Length };
        }

        public IMessageHeader Header { get; private set; }

        public byte[] ToStream()
        {
            return BitConverter.GetBytes(this.Header.MessageType).Concat(BitConverter.GetBytes(this.body.Length)).Concat(this.body).ToArray();
        }
    }

    class Helper : IStreamContractHelper
    {
        public int MessageHeaderLength { get { return 8; } }

        public IMessageHeader ParseMessageHeader(byte[] buff, int offset)
        {
            return new Header { MessageType = BitConverter.ToInt32(buff, offset), MessageBodyLength = BitConverter.ToInt32(buff, offset + 4) };
        }
    }

    class Engine : BaseUdpEngine
    {
        public Engine(bool server, IMessageDispatcher dispatcher, bool enhanced)
        {
            this.isServer = server;
            this.Port = 0;
            this.ContractHelper = new Helper();
            this.MessageDispatcher = dispatcher;
            this.UseEnhancedUdp = enhanced;
        }

        protected override UdpClient BindUdpClient()
        {
            UdpClient client = new UdpClient(new IPEndPoint(System.Net.IPAddress.Loopback, this.Port));
            this.Port = ((IPEndPoint)client.Client.LocalEndPoint).Port;
            return client;
        }
    }

    class Users : IUserManager
    {
        public List<string> GetOnlineUserList() { return new List<string> { "alice", "bob", "carol" }; }
    }

    class ServerDispatcher : IMessageDispatcher
    {
        private IFriendsManager friendsManager = new DefaultFriendsManager(new Users());

        public IMessage DispatchMessage(IMessage msg)
        {
            ReqFriendsContract req = CompactPropertySerializer.Default.Deserialize<ReqFriendsContract>(((ReceivedMessage)msg).Body, 0);
            Console.WriteLine("server got:  friends of {0}", req.Tag);
            return new Message(ResFriends, new ResFriendsContract(this.friendsManager.GetFriendsList(req.Tag, null)));
        }
    }

    class ClientDispatcher : IMessageDispatcher
    {
        public ManualResetEvent Answered = new ManualResetEvent(false);

        public IMessage DispatchMessage(IMessage msg)
        {
            ResFriendsContract res = CompactPropertySerializer.Default.Deserialize<ResFriendsContract>(((ReceivedMessage)msg).Body, 0);
            Console.WriteLine("client got:  {0}", string.Join(", ", res.UserList));
            this.Answered.Set();
            return null;
        }
    }

    static int Main(string[] args)
    {
        bool enhanced = args.Contains("--enhanced");
        ClientDispatcher clientDispatcher = new ClientDispatcher();
        Engine server = new Engine(true, new ServerDispatcher(), enhanced);
        Engine client = new Engine(false, clientDispatcher, enhanced);
        server.Initialize();
        client.Initialize();
        Console.WriteLine("enhanced UDP: {0}", enhanced);
        Console.WriteLine("client sent: friends of bob");
        client.SendMessage(new Message(ReqFriends, new ReqFriendsContract(true, "bob")), new IPEndPoint(IPAddress.Loopback, server.Port));
        bool answered = clientDispatcher.Answered.WaitOne(5000);
        client.Dispose();
        server.Dispose();
        return answered ? 0 : 1;
    }
}
