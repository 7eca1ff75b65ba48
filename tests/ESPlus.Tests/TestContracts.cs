using System;
using System.Linq;
using System.Text;
using System.Threading;
using ESFramework.Core;
using ESFramework.Engine.ContractStyle.Stream;
using ESFramework.Engine.ContractStyle.Text;

namespace ESPlus.Tests
{
    // The caller's own message format for the tests: a header of (type, body length),
    // 8 bytes in the Stream style, 8 digits between "<m>" and "</m>" in the Text style.
    public class TestHeader : IMessageHeader
    {
        public TestHeader(int type, int bodyLength)
        {
            this.MessageType = type;
            this.MessageBodyLength = bodyLength;
        }

        public int MessageType { get; private set; }

        public int MessageBodyLength { get; private set; }
    }

    public class StreamHelper : IStreamContractHelper
    {
        public int MessageHeaderLength
        {
            get { return 8; }
        }

        // A negative type is refused.
        public IMessageHeader ParseMessageHeader(byte[] buff, int offset)
        {
            int type = BitConverter.ToInt32(buff, offset);
            return type < 0 ? null : new TestHeader(type, BitConverter.ToInt32(buff, offset + 4));
        }

        public static IContractHelper For(ContractFormatStyle style)
        {
            return style == ContractFormatStyle.Text ? (IContractHelper)new TextHelper() : new StreamHelper();
        }
    }

    public class TextHelper : ITextContractHelper
    {
        public int MessageHeaderLength
        {
            get { return 8; }
        }

        public string StartToken
        {
            get { return "<m>"; }
        }

        public string EndToken
        {
            get { return "</m>"; }
        }

        public IMessageHeader ParseMessageHeader(string header)
        {
            int type, length;
            if (int.TryParse(header.Substring(0, 4), out type) && int.TryParse(header.Substring(4), out length))
            {
                return new TestHeader(type, length);
            }
            return null;
        }
    }

    public class TestMessage : IMessage
    {
        private ContractFormatStyle style;
        private byte[] body;

        public TestMessage(ContractFormatStyle _style, int type, string text)
        {
            this.style = _style;
            this.body = Encoding.UTF8.GetBytes(text);
            this.Header = new TestHeader(type, this.body.Length);
        }

        public IMessageHeader Header { get; private set; }

        public byte[] ToStream()
        {
            if (this.style == ContractFormatStyle.Text)
            {
                return Encoding.UTF8.GetBytes(string.Format("<m>{0:D4}{1:D4}", this.Header.MessageType, this.body.Length)).Concat(this.body).Concat(Encoding.UTF8.GetBytes("</m>")).ToArray();
            }
            return BitConverter.GetBytes(this.Header.MessageType).Concat(BitConverter.GetBytes(this.body.Length)).Concat(this.body).ToArray();
        }

        public static string BodyOf(IMessage msg)
        {
            return Encoding.UTF8.GetString(((ReceivedMessage)msg).Body);
        }
    }

    public static class Wait
    {
        // Polls until the condition holds or the time is up; gives the last answer.
        public static bool Until(Func<bool> condition, int timeoutMSecs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMSecs);
            bool held;
            while (!(held = condition()) && DateTime.Now < end)
            {
                Thread.Sleep(10);
            }
            return held;
        }
    }
}
