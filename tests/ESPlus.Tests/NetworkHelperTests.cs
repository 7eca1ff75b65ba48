using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ESFramework;
using Xunit;

namespace ESPlus.Tests
{
    public class NetworkHelperTests
    {
        // Hands out at most the next chunk size on each read.
        private class ChunkedStream : MemoryStream
        {
            private Queue<int> chunks;

            public ChunkedStream(byte[] data, params int[] chunkSizes) : base(data)
            {
                this.chunks = new Queue<int>(chunkSizes);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return base.Read(buffer, offset, Math.Min(count, this.chunks.Count > 0 ? this.chunks.Dequeue() : count));
            }
        }

        [Fact]
        public void LocalAddressesAreThisMachinesIPv4Addresses()
        {
            List<string> ips = NetworkHelper.GetIPList();
            Assert.All(ips, ip => Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(ip).AddressFamily));
            Assert.Equal(ips.FirstOrDefault(), NetworkHelper.GetFirstIP());
            Assert.Equal(ips, NetworkHelper.GetIPList(AddressFamily.InterNetwork));
        }

        [Fact]
        public void IsIPAddressTakesLiteralAddressesOnly()
        {
            Assert.True(NetworkHelper.IsIPAddress("127.0.0.1"));
            Assert.True(NetworkHelper.IsIPAddress("::1"));
            Assert.False(NetworkHelper.IsIPAddress("localhost"));
            Assert.False(NetworkHelper.IsIPAddress(""));
        }

        [Fact]
        public void ReceiveDataReadsUntilTheSizeIsIn()
        {
            byte[] data = Enumerable.Range(1, 10).Select(i => (byte)i).ToArray();
            Assert.Equal(data, NetworkHelper.ReceiveData(new ChunkedStream(data, 4, 6), 10));

            byte[] buff = new byte[13];
            NetworkHelper.ReceiveData(new ChunkedStream(data, 4, 6), buff, 3, 10);
            Assert.Equal(new byte[3].Concat(data), buff);
        }

        [Fact]
        public void ReceiveDataThrowsWhenTheStreamEndsEarly()
        {
            ESException ee = Assert.Throws<ESException>(() => NetworkHelper.ReceiveData(new ChunkedStream(new byte[6], 4), 10));
            Assert.Equal(ExceptionType.ReadSocketFailure, ee.ExceptionType);
            ee = Assert.Throws<ESException>(() => NetworkHelper.ReceiveData(new MemoryStream(new byte[2]), new byte[10], 5, 5));
            Assert.Equal(ExceptionType.ReadSocketFailure, ee.ExceptionType);
        }

        [Fact]
        public void MinMtuIsTheSmallestOfTheNonLoopbackAdapters()
        {
            // The kernel's own figures, where this machine shows them.
            int[] mtus = Directory.GetDirectories("/sys/class/net")
                .Where(dir => File.ReadAllText(Path.Combine(dir, "type")).Trim() != "772")
                .Select(dir => int.Parse(File.ReadAllText(Path.Combine(dir, "mtu")).Trim())).ToArray();
            Assert.Equal(mtus.Length == 0 ? 999 : mtus.Min(), NetworkHelper.GetMinMTU());
        }
    }
}
