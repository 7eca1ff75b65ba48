/*
 * Holds five integer header fields and serializes them into a fixed 24-byte block led by a length
 * prefix.
 */
#region using

using System;

#endregion

namespace App.Protocol
{
    internal class PackageHeader
    {
        /// <summary>
        /// Each field is stored exactly as given; nothing here computes the checksum or checks
        /// ranges.
        /// </summary>
        int command = 0;
        int sequence = 0;
        int flags = 0;
        int reserved = 0;
        int checksum = 0;
        public int Command()
        {
            return this.command;
        }
        public void SetCommand(int value)
        {
            this.command = value;
        }
        public int Sequence()
        {
            return this.sequence;
        }
        public void SetSequence(int value)
        {
            this.sequence = value;
        }
        public int Flags()
        {
            return this.flags;
        }
        public void SetFlags(int value)
        {
            this.flags = value;
        }
        public int Reserved()
        {
            return this.reserved;
        }
        public void SetReserved(int value)
        {
            this.reserved = value;
        }
        public int Checksum()
        {
            return this.checksum;
        }
        public void SetChecksum(int value)
        {
            this.checksum = value;
        }
        public byte[] ToBytes()
        {
            // Layout: four bytes of length, then command, sequence, flags, reserved and checksum
            // at offsets 4, 8, 12, 16 and 20.
            byte[] arrayBlock = new byte[24];
            // The prefix counts the bytes that follow it: 24 - 4 = 20.
            byte[] arraySize = BitConverter.GetBytes(arrayBlock.Length - 4);
            // BitConverter uses the machine's byte order, so the block is little-endian on
            // little-endian hosts, and readers must agree on that order.
            byte[] arrayCommand = BitConverter.GetBytes(this.command);
            byte[] arraySequence = BitConverter.GetBytes(this.sequence);
            byte[] arrayFlags = BitConverter.GetBytes(this.flags);
            byte[] arrayReserved = BitConverter.GetBytes(this.reserved);
            byte[] arrayChecksum = BitConverter.GetBytes(this.checksum);

            // Each copy takes exactly four bytes, the size of an int.
            Buffer.BlockCopy(arraySize, 0, arrayBlock, 0, 4);
            Buffer.BlockCopy(arrayCommand, 0, arrayBlock, 4, 4);
            Buffer.BlockCopy(arraySequence, 0, arrayBlock, 8, 4);
            Buffer.BlockCopy(arrayFlags, 0, arrayBlock, 12, 4);
            Buffer.BlockCopy(arrayReserved, 0, arrayBlock, 16, 4);
            Buffer.BlockCopy(arrayChecksum, 0, arrayBlock, 20, 4);
            return arrayBlock;
        }

    }
}
