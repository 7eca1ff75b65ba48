using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ESBasic.Emit.ForEntity;
using ESFramework;
using ESPlus.Application.Basic;
using ESPlus.Application.P2PSession;
using ESPlus.Serialization;
using Xunit;

namespace ESPlus.Tests
{
    public class SerializerTests
    {
        public class Named
        {
            [EntityProperty(SerializeNullValue = true)]
            public string Name { get; set; }
        }

        public class Unmarked
        {
            public string Name { get; set; }
        }

        private static object Sample(Type type)
        {
            if (type == typeof(string)) return "text";
            if (type == typeof(byte[])) return new byte[] { 1, 2, 3 };
            if (type == typeof(List<string>)) return new List<string> { "a", "b" };
            if (type == typeof(DateTime)) return new DateTime(2020, 1, 2, 3, 4, 5);
            if (type == typeof(AgileIPE)) return (AgileIPE)new IPEndPoint(IPAddress.Loopback, 4000);
            if (type.IsEnum) return Enum.GetValues(type).Cast<object>().Last();
            return Convert.ChangeType(type == typeof(bool) ? (object)true : 7.5, type);
        }

        private static T RoundTrip<T>(T obj) where T : new()
        {
            return CompactPropertySerializer.Default.Deserialize<T>(CompactPropertySerializer.Default.Serialize(obj), 0);
        }

        private static void AssertSame(object expected, object actual)
        {
            if (expected == null || expected is string || expected.GetType().IsValueType)
            {
                Assert.Equal(expected, actual);
            }
            else if (expected is IEnumerable)
            {
                Assert.Equal(((IEnumerable)expected).Cast<object>(), ((IEnumerable)actual).Cast<object>());
            }
            else
            {
                foreach (PropertyInfo p in expected.GetType().GetProperties())
                {
                    AssertSame(p.GetValue(expected, null), p.GetValue(actual, null));
                }
            }
        }

        [Fact]
        public void EveryContractComesBackEqual()
        {
            Type[] contracts = typeof(CompactPropertySerializer).Assembly.GetTypes()
                .Where(t => t.IsClass && t.IsPublic && t.Namespace != null && t.GetConstructor(Type.EmptyTypes) != null
                    && (t.Namespace.StartsWith("ESPlus.Application.") && !t.Namespace.EndsWith(".Server") || t.Namespace == "ESPlus.FileTransceiver"))
                .Concat(new[] { typeof(SimpleFont), typeof(ServerConfiguration) }).ToArray();
            Assert.Contains(typeof(P2PUdpProbeContract), contracts);
            foreach (Type type in contracts)
            {
                object obj = Activator.CreateInstance(type);
                foreach (PropertyInfo p in type.GetProperties())
                {
                    p.SetValue(obj, Sample(p.PropertyType), null);
                }
                byte[] bytes = CompactPropertySerializer.Default.Serialize(type, obj);
                object back = typeof(ICompactSerializer).GetMethod("Deserialize").MakeGenericMethod(type)
                    .Invoke(CompactPropertySerializer.Default, new object[] { bytes, 0 });
                AssertSame(obj, back);
            }
        }

        [Fact]
        public void NullValuesComeBackNullWithTheLaterPropertiesIntact()
        {
            Assert.Null(RoundTrip(new ResUsersContract(null)).UserList);
            UserIpeResContract ipe = RoundTrip(new UserIpeResContract(null, 5));
            Assert.Null(ipe.IP);
            Assert.Equal(5, ipe.Port);
            Assert.Null(RoundTrip(new P2PUdpProbeContract()).EndingIPE);
            Assert.Null(CompactPropertySerializer.Default.Deserialize<NotifyContract>(null, 0));
            Assert.Null(CompactPropertySerializer.Default.Deserialize<NotifyContract>(new byte[0], 0));
        }

        [Fact]
        public void ThreadsThatShareASerializerEachGetTheirObjectBack()
        {
            for (int round = 0; round < 50; round++)
            {
                CompactPropertySerializer serializer = new CompactPropertySerializer();
                Barrier barrier = new Barrier(4);
                Task<UserIpeResContract>[] tasks = Enumerable.Range(0, 4).Select(i => Task.Factory.StartNew(() =>
                {
                    barrier.SignalAndWait();
                    return serializer.Deserialize<UserIpeResContract>(serializer.Serialize(new UserIpeResContract("ip" + i, i)), 0);
                }, TaskCreationOptions.LongRunning)).ToArray();
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(i, tasks[i].Result.Port);
                }
            }
        }

        [Fact]
        public void RefusedNullThrowsWritingAndReading()
        {
            Assert.Throws<SerializeException>(() => CompactPropertySerializer.Default.Serialize(new Named()));
            byte[] bytes = CompactPropertySerializer.Default.Serialize(new Unmarked());
            Assert.Throws<SerializeException>(() => CompactPropertySerializer.Default.Deserialize<Named>(bytes, 0));
        }

        [Fact]
        public void GetFromatListsOffsetsAndFormats()
        {
            int offset = 10;
            StringBuilder offsets = new StringBuilder(), formats = new StringBuilder();
            ((CompactPropertySerializer)CompactPropertySerializer.Default).GetFromat("res", typeof(ResLogonContract), ref offset, offsets, formats);
            Assert.Equal(new[] { "res.FailureCause:10", "res.GroupRelationEnabled:10", "res.LogonResult:11", "res.P2PEnabled:15", "res.UseAsP2PServer:16" },
                offsets.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(17, offset);
            string[] lines = formats.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.StartsWith("-----", lines[0]);
            Assert.Equal("res.FailureCause:String(variable)", lines[1]);
            Assert.Equal("res.LogonResult:LogonResult(4)", lines[3]);
        }

        [Fact]
        public void SimpleFontGivesBackTheFont()
        {
            Font font = new Font(FontFamily.GenericSansSerif, 13.5f, FontStyle.Bold | FontStyle.Italic);
            Font back = RoundTrip(new SimpleFont(font)).GetFont();
            Assert.Equal(font.FontFamily.Name, back.FontFamily.Name);
            Assert.Equal(font.Size, back.Size);
            Assert.Equal(font.Style, back.Style);
        }
    }
}
