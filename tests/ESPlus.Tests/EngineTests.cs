using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ESFramework.Core;
using ESFramework.Engine.Udp.Enhanced;
using Xunit;

namespace ESPlus.Tests
{
    public class EngineTests
    {
        [Theory]
        [InlineData(ContractFormatStyle.Stream, false)]
        [InlineData(ContractFormatStyle.Stream, true)]
        [InlineData(ContractFormatStyle.Text, false)]
        public void ServerAnswersWhatTheClientSends(ContractFormatStyle style, bool async)
        {
            TestDispatcher serverDispatcher = new TestDispatcher(style, true), clientDispatcher = new TestDispatcher(style, false);
            TestEngine server = new TestEngine(true, style, serverDispatcher, false) { HandleMessageAsynchronismly = async };
            TestEngine client = new TestEngine(false, style, clientDispatcher, false);
            int received = 0, sent = 0;
            server.MessageReceived += (address, msg) => { if (address.Ipe.Equals(client.EndPoint)) Interlocked.Increment(ref received); };
            server.MessageSent += (address, msg) => Interlocked.Increment(ref sent);
            server.Initialize();
            client.Initialize();
            try
            {
                client.SendMessage(new TestMessage(style, 1, "one"), server.EndPoint);
                client.SendMessage(new TestMessage(style, 2, "two"), server.EndPoint);
                Assert.True(Wait.Until(() => clientDispatcher.Count == 2 && sent == 2));
                Assert.Equal(new[] { "one", "two" }, serverDispatcher.Bodies.OrderBy(b => b));
                Assert.Equal(new[] { "re:one", "re:two" }, clientDispatcher.Bodies.OrderBy(b => b));
                Assert.Equal(2, received);
                Assert.All(serverDispatcher.OnPoolThread, onPool => Assert.Equal(async, onPool));
            }
            finally
            {
                server.Dispose();
                client.Dispose();
            }
        }

        [Fact]
        public void RefusedOversizedAndDisposedMessagesGoNowhere()
        {
            TestDispatcher dispatcher = new TestDispatcher(ContractFormatStyle.Stream, true);
            TestEngine server = new TestEngine(true, ContractFormatStyle.Stream, dispatcher, false);
            MessageInvalidType? invalid = null;
            server.InvalidMsgReceived += (address, type) => invalid = type;
            server.Initialize();
            using (UdpClient plain = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                byte[] refused = new TestMessage(ContractFormatStyle.Stream, -1, "x").ToStream();
                plain.Send(refused, refused.Length, server.EndPoint);
                Assert.True(Wait.Until(() => invalid != null));
                Assert.Equal(MessageInvalidType.InvalidHeader, invalid);
                Assert.Equal(0, dispatcher.Count);
            }

            TestEngine client = new TestEngine(false, ContractFormatStyle.Stream, dispatcher, false) { MaxMessageSize = 20 };
            client.Initialize();
            Assert.ThrowsAny<Exception>(() => client.SendMessage(new TestMessage(ContractFormatStyle.Stream, 1, new string('x', 13)), server.EndPoint));
            INetEngine disposed = null;
            client.EngineDisposed += engine => disposed = engine;
            client.Dispose();
            Assert.Same(client, disposed);
            client.SendMessage(new TestMessage(ContractFormatStyle.Stream, 1, "late"), server.EndPoint);
            Assert.False(Wait.Until(() => dispatcher.Count > 0, 500));
            server.Dispose();
        }

        [Fact]
        public void AFullReceivingWindowNamesTheIDPastIt()
        {
            ReceivingCircleBuffer<string> buffer = new ReceivingCircleBuffer<string>(4, 1);
            for (ulong id = 1; id <= 4; id++)
            {
                buffer.Add(id, id.ToString());
            }
            Task<ulong> min = Task.Run(() => buffer.GetMinVacancyID());
            Assert.True(min.Wait(2000));
            Assert.Equal(5UL, min.Result);
        }

        [Fact]
        public void EnhancedUdpDeliversInOrderThroughALossyRelay()
        {
            TestDispatcher dispatcher = new TestDispatcher(ContractFormatStyle.Stream, false);
            TestEngine server = new TestEngine(true, ContractFormatStyle.Stream, dispatcher, true);
            server.Initialize();
            List<string> events = new List<string>();
            server.EnhancedUdpClient.UdpSessionOpened += ipe => events.Add("opened " + ipe.Port);
            server.EnhancedUdpClient.UdpSessionReset += (ipe, cause) => events.Add(cause + " " + ipe.Port);
            server.EnhancedUdpClient.UdpSessionClosed += (ipe, cause) => events.Add(cause + " " + ipe.Port);
            LossyRelay relay = new LossyRelay(server.EndPoint, 5);
            TestEngine client = new TestEngine(false, ContractFormatStyle.Stream, new TestDispatcher(ContractFormatStyle.Stream, false), true);
            try
            {
                client.Initialize();
                for (int i = 0; i < 200; i++)
                {
                    client.SendMessage(new TestMessage(ContractFormatStyle.Stream, 1, i.ToString()), relay.FrontEndPoint);
                }
                Assert.True(Wait.Until(() => dispatcher.Count >= 200, 20000));
                Assert.Equal(Enumerable.Range(0, 200).Select(i => i.ToString()), dispatcher.Bodies);
                Assert.Equal("opened " + relay.BackEndPoint.Port, events.Single());
                Assert.True(client.EnhancedUdpClient.GetUdpSessionState(relay.FrontEndPoint).ResendCount > 0);
                Assert.True(Wait.Until(() => client.EnhancedUdpClient.GetUdpSessionState()[relay.FrontEndPoint].WaitAckCount == 0));

                // The client restarts: a new session from the same relay address resets the server's.
                client.Dispose();
                client = new TestEngine(false, ContractFormatStyle.Stream, new TestDispatcher(ContractFormatStyle.Stream, false), true);
                client.Initialize();
                client.SendMessage(new TestMessage(ContractFormatStyle.Stream, 1, "again"), relay.FrontEndPoint);
                Assert.True(Wait.Until(() => dispatcher.Count == 201));
                Assert.Equal("again", dispatcher.Bodies.Last());
                Assert.Contains(SessionResetCause.SessionRebuildOnOtherside + " " + relay.BackEndPoint.Port, events);
                Assert.True(Wait.Until(() => client.EnhancedUdpClient.GetUdpSessionState()[relay.FrontEndPoint].WaitAckCount == 0));

                // The peer goes silent.
                server.EnhancedUdpClient.PingTimeoutInSecs = 1;
                relay.Silent = true;
                Assert.True(Wait.Until(() => events.Contains(SessionClosedCause.PingTimeout + " " + relay.BackEndPoint.Port)));

                // Unanswered, the client's send window fills up.
                Assert.False(client.EnhancedUdpClient.ChannelIsBusy(relay.FrontEndPoint));
                for (int i = 0; i < 128; i++)
                {
                    client.SendMessage(new TestMessage(ContractFormatStyle.Stream, 1, "lost"), relay.FrontEndPoint);
                }
                Assert.True(client.EnhancedUdpClient.ChannelIsBusy(relay.FrontEndPoint));

                SessionClosedCause? closed = null;
                client.EnhancedUdpClient.UdpSessionClosed += (ipe, cause) => closed = cause;
                client.EnhancedUdpClient.CloseUdpSession(relay.FrontEndPoint);
                Assert.Equal(SessionClosedCause.ActiveClose, closed);
                Assert.Empty(client.EnhancedUdpClient.GetUdpSessionState());
            }
            finally
            {
                relay.Dispose();
                server.Dispose();
                client.Dispose();
            }
        }
    }
}
