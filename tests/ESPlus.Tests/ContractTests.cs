using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ContractFactories;
using ESFramework.Core;
using ESFramework.Engine.Udp;
using ESFramework.Engine.Udp.EnhancedP2P;
using PacketQueues;
using Packets;
using Xunit;

namespace ESPlus.Tests
{
    public class ContractTests : IDisposable
    {
        private UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private UdpClient sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public void Dispose()
        {
            this.server.Close();
            this.sender.Close();
        }

        private ContractSession CreateSession(ContractFormatStyle style, int maxMessageSize)
        {
            return ContractFactory.CreateUdpContract(style, new DefaultUdpClient(this.server), StreamHelper.For(style), maxMessageSize, 7);
        }

        private ReceiveResult SendAndReceive(ContractSession session, byte[] datagram)
        {
            this.sender.Send(datagram, datagram.Length, (IPEndPoint)this.server.Client.LocalEndPoint);
            ReceiveResult result = null;
            Wait.Until(() => (result = session.Receive()) != null);
            return result;
        }

        [Theory]
        [InlineData(ContractFormatStyle.Stream)]
        [InlineData(ContractFormatStyle.Text)]
        public void UdpDatagramsComeOutAsMessages(ContractFormatStyle style)
        {
            ContractSession session = this.CreateSession(style, 1024);
            Assert.Null(session.Receive());
            foreach (int type in new[] { 3, 4 })
            {
                ReceiveResult result = this.SendAndReceive(session, new TestMessage(style, type, "body" + type).ToStream());
                Assert.True(result.IsValid());
                Assert.Equal(type, result.GetMessage().Header.MessageType);
                Assert.Equal("body" + type, TestMessage.BodyOf(result.GetMessage()));
                Assert.Equal(this.sender.Client.LocalEndPoint, result.GetUserAddress().Ipe);
                Assert.Equal(7, result.GetUserAddress().ServerID);
            }
            Assert.Null(session.Receive());
        }

        [Theory]
        [InlineData(ContractFormatStyle.Stream)]
        [InlineData(ContractFormatStyle.Text)]
        public void TcpStreamGivesItsMessagesOneByOne(ContractFormatStyle style)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient client = new TcpClient())
            {
                client.Connect((IPEndPoint)listener.LocalEndpoint);
                using (TcpClient accepted = listener.AcceptTcpClient())
                {
                    ContractSession session = ContractFactory.CreateContract(style, accepted.GetStream(), StreamHelper.For(style), (IPEndPoint)client.Client.LocalEndPoint, 1024, 7);
                    Assert.Null(session.Receive());
                    byte[] both = new TestMessage(style, 1, "first").ToStream().Concat(new TestMessage(style, 2, "second").ToStream()).ToArray();
                    client.GetStream().Write(both, 0, both.Length);
                    ReceiveResult result = null;
                    Assert.True(Wait.Until(() => (result = session.Receive()) != null));
                    Assert.Equal("first", TestMessage.BodyOf(result.GetMessage()));
                    Assert.Equal(client.Client.LocalEndPoint, result.GetUserAddress().Ipe);
                    Assert.Equal("second", TestMessage.BodyOf(session.Receive().GetMessage()));
                }
            }
            listener.Stop();
        }

        [Fact]
        public void BadDatagramsGiveInvalidResultsAndTheNextGoodOneComesThrough()
        {
            ContractSession session = this.CreateSession(ContractFormatStyle.Stream, 20);
            byte[] good = new TestMessage(ContractFormatStyle.Stream, 1, "ok").ToStream();
            Assert.Equal(MessageInvalidType.InvalidHeader, this.SendAndReceive(session, new TestMessage(ContractFormatStyle.Stream, -1, "x").ToStream()).GetInvalidType());
            Assert.Equal(MessageInvalidType.MessageSizeOverflow, this.SendAndReceive(session, new TestMessage(ContractFormatStyle.Stream, 1, new string('x', 13)).ToStream()).GetInvalidType());
            Assert.Equal(MessageInvalidType.IncompleteMessage, this.SendAndReceive(session, good.Take(good.Length - 1).ToArray()).GetInvalidType());
            Assert.Equal("ok", TestMessage.BodyOf(this.SendAndReceive(session, good).GetMessage()));

            session = this.CreateSession(ContractFormatStyle.Text, 100);
            byte[] text = new TestMessage(ContractFormatStyle.Text, 1, "ok").ToStream();
            text[text.Length - 1] = (byte)']';
            Assert.Equal(MessageInvalidType.InvalidToken, this.SendAndReceive(session, text).GetInvalidType());
        }

        [Fact]
        public void ExpectedVacancyBodyIsReadBackAtItsOffset()
        {
            ExpectedVacancyBody body = new ExpectedVacancyBody(5, ulong.MaxValue - 1, new ulong[] { 7, 9, 12 }, true);
            byte[] buff = new byte[3 + body.BodyTotalLength];
            body.ToStream(buff, 3);
            ExpectedVacancyBody back = ExpectedVacancyBody.Parse(buff, 3);
            Assert.Equal(5UL, back.MinIDInReceivedCache);
            Assert.Equal(ulong.MaxValue - 1, back.MaxIDInReceivedCache);
            Assert.True(back.Ascending);
            Assert.Equal(body.VacancyIDArray, back.VacancyIDArray);
            Assert.Equal(body.GetPacketType()[0], buff[3]);
        }
    }
}
