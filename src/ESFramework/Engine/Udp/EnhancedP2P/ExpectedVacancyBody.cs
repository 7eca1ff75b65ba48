/*
 * Carries a receiver's request that the sender resend some packets: the lowest and highest packet
 * IDs in its receive cache, the IDs to resend, and whether that list is ascending. ToStream writes
 * these fields at fixed offsets into a buffer the caller supplies, and BodyTotalLength gives the
 * number of bytes that layout takes. Parse rebuilds an instance from a buffer, treating every full
 * 8-byte slot after the 18-byte header as an ID. Before calling ToStream, the caller must make
 * room for at least BodyTotalLength bytes from startIndex.
 */
using System;

using ESBasic;

namespace ESFramework.Engine.Udp.EnhancedP2P
{
    /// <summary>
    /// 需求：当接收方接收到数据之后，根据QoS规则，对于不符合条件的数据将会请求发送方重传。该包的意义是请求重传部分范围内的数据。
    /// </summary>
    public class ExpectedVacancyBody : P2PMessageBody
    {
        /// <summary>
        /// 当前已经收到的最小包ID【1,2,3,6,7,8,9】则最小包ID序号为1
        /// </summary>
        private ulong minIDInReceivedCache;
        /// <summary>
        /// 当前已经收到的最大包ID【1,2,3,6,7,8,9】则最大包ID序号为9
        /// </summary>
        private ulong maxIDInReceivedCache;
        /// <summary>
        /// 需要请求重传的包ID列表
        /// </summary>
        private ulong[] vacancyIDArray;
        /// <summary>
        /// 如果为true,则列表是升序排列的，否则是降序排列的
        /// </summary>
        private bool ascending;

        /// <summary>
        /// 当前已经收到的最小包ID【1,2,3,6,7,8,9】则最小包ID序号为1
        /// </summary>
        public ulong MinIDInReceivedCache
        {
            get { return minIDInReceivedCache; }
            set { minIDInReceivedCache = value; }
        }

        /// <summary>
        /// 当前已经收到的最大包ID【1,2,3,6,7,8,9】则最大包ID序号为9
        /// </summary>
        public ulong MaxIDInReceivedCache
        {
            get { return maxIDInReceivedCache; }
            set { maxIDInReceivedCache = value; }
        }

        /// <summary>
        /// 需要请求重传的包ID列表
        /// </summary>
        public ulong[] VacancyIDArray
        {
            get { return vacancyIDArray; }
            set { vacancyIDArray = value; }
        }

        /// <summary>
        /// 如果为true,则列表是升序排列的，否则是降序排列的
        /// </summary>
        public bool Ascending
        {
            get { return ascending; }
            set { ascending = value; }
        }

        /// <summary>
        /// 请求重传报体的类型
        /// </summary>
        protected override byte BodyType
        {
            get { return 1; }
        }

        /// <summary>
        /// Leaves vacancyIDArray null, so BodyTotalLength and ToStream throw until VacancyIDArray
        /// is set.
        /// </summary>
        public ExpectedVacancyBody()
        { }

        /// <summary>
        /// Keeps the reference to idArray, so later changes to that array show up in this body.
        /// </summary>
        public ExpectedVacancyBody(ulong minID, ulong maxID, ulong[] idArray, bool ascending)
        {
            this.minIDInReceivedCache = minID;
            this.maxIDInReceivedCache = maxID;
            this.vacancyIDArray = idArray;
            this.ascending = ascending;
        }

        /// <summary>
        /// 报体总长度
        /// </summary>
        public int BodyTotalLength
        {
            get 
            {
                // One type byte, then 17 header bytes (8 for the minimum ID, 8 for the maximum ID,
                // 1 for the direction flag), then 8 bytes per ID; with 3 IDs this gives 18 + 24 =
                // 42.
                return 1+17 + this.vacancyIDArray.Length * 8;
            }
        }

        /// <summary>
        /// 转换成报体二进制流
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="startIndex"></param>
        public void ToStream(byte[] stream, int startIndex)
        {
            // The type tag goes first, and the minimum ID follows at startIndex + 1.
            byte[] bodyTypeBytes = this.GetPacketType();
            Array.Copy(bodyTypeBytes, 0, stream, startIndex, bodyTypeBytes.Length);//0,1
            byte[] minIDBytes = EncodingTransfer.UInt64ToBytes(this.minIDInReceivedCache);
            Array.Copy(minIDBytes, 0, stream, startIndex + 1, minIDBytes.Length);//1,9
            byte[] maxIDBytes = EncodingTransfer.UInt64ToBytes(this.maxIDInReceivedCache);
            Array.Copy(maxIDBytes, 0, stream, startIndex + 9, maxIDBytes.Length);//9,17
            // The direction flag takes one byte, 255 for ascending and 0 for descending; Parse
            // reads any nonzero value as ascending.
            stream[startIndex + 17] = this.ascending ? (byte)255 : (byte)0;//17,18

            for (int i = 0; i < this.vacancyIDArray.Length; i++)
            {
                byte[] idBytes = EncodingTransfer.UInt64ToBytes(this.vacancyIDArray[i]);
                // ID i is written at offset 18 + 8i, so the second ID (i = 1) takes bytes 26 to 33
                // after startIndex.
                Array.Copy(idBytes, 0, stream, startIndex + 18 + 8 * i, idBytes.Length);//18
            }
        }

        /// <summary>
        /// 将二进制流转换为报体对象
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static ExpectedVacancyBody Parse(byte[] buff, int offset)
        {
            //报体在buff的末尾，其后的字节都是需要重传的包ID
            ulong[] idArray = new ulong[(buff.Length - offset - 18) / 8];
            // The array above has one slot per full 8 bytes after the 18-byte header; if 61 bytes
            // follow offset, 43 are left, giving 5 IDs and 3 ignored bytes.
            for (int i = 0; i < idArray.Length; i++)
            {
                idArray[i] = BitConverter.ToUInt64(buff, offset + 18 + 8 * i);
            }
            // Skips the type byte at offset and reads the minimum ID at offset + 1, the maximum at
            // offset + 9 and the flag at offset + 17.
            return new ExpectedVacancyBody(BitConverter.ToUInt64(buff, offset + 1), BitConverter.ToUInt64(buff, offset + 9), idArray, buff[offset + 17] != 0);
        }
    }
}
