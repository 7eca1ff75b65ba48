// Stand-in for the outside ESBasic library: byte conversions that the build calls.
using System;

namespace ESBasic
{
    public static class EncodingTransfer
    {
        public static byte[] UInt64ToBytes(ulong val)
        {
            return BitConverter.GetBytes(val);
        }
    }
}
