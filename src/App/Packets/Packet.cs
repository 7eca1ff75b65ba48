/*
 * Builds outgoing packets by pairing a frame header with a body and serialises them into one byte
 * array. Each factory method puts a fixed type code, 0 through 8, into the header along with a key
 * byte that every packet of the process shares, then wraps the matching body type. Callers create
 * a packet through a factory and call ToBytes to get the header followed by the body.
 */
namespace App.Packets {
    using global::System;



    internal class Packet {
        /// <summary>
        /// Set once per process by the static constructor and reused in every header built here.
        /// </summary>
        private static byte EdgeApplicationKeyHight;

        private MessageFraming.FrameHeader _header;
        private IPacketBody _body;

        public Packet(MessageFraming.FrameHeader _header, IPacketBody _body) {
            this._header = _header;
            // A null body becomes an EmptyBody, so ToBytes can always read BodyTotalLength and
            // call ToStream without a null check.
            this._body = _body == null ? new EmptyBody() : _body;
        }
        static Packet()

        {

            // Random.Next excludes its upper bound, so the byte lies in 1 to 254 and is never
            // zero.
            EdgeApplicationKeyHight = (byte)new Random().Next(1, 255);
        }

        public MessageFraming.FrameHeader GetHeader() {
            return _header;
        }

        public IPacketBody GetBody() {
            return _body;
        }



        public static Packet CreateDataPacket(ulong sendPath, byte[] transfer_bytes, int __sourcePath, int __sourcePathLength, DeliveryOptions messageState) {
            MessageFraming.FrameHeader _header = new MessageFraming.FrameHeader(0, EdgeApplicationKeyHight);
            DataBody tmpBody = new DataBody(sendPath, transfer_bytes, __sourcePath, __sourcePathLength, messageState);
            return new Packet(_header, tmpBody);
        }

        public static Packet CreateRawPacket(byte[] serverPublicKey) {
            MessageFraming.FrameHeader _header = new MessageFraming.FrameHeader(1, EdgeApplicationKeyHight);
            DataPacket tmpBody = new DataPacket(serverPublicKey);
            return new Packet(_header, tmpBody);
        }

        public static Packet CreateIdListPacket(ulong sourId, ulong destId, ulong[] tempPath, bool validatePath) {
            MessageFraming.FrameHeader _header = new MessageFraming.FrameHeader(2, EdgeApplicationKeyHight);
            AckPacket tmpBody = new AckPacket(sourId, destId, tempPath, validatePath);
            return new Packet(_header, tmpBody);
        }

        public static Packet CreateTimePacket() {
            MessageFraming.FrameHeader _header = new MessageFraming.FrameHeader(3, EdgeApplicationKeyHight);
            // Records local time from DateTime.Now, not UTC.
            ProbePacket tmpBody = new ProbePacket(System.DateTime.Now);
            return new Packet(_header, tmpBody);
        }

        public static Packet CreateStatusPacket() {
            MessageFraming.FrameHeader _header = new MessageFraming.FrameHeader(7, EdgeApplicationKeyHight);

            // Passing null makes the constructor substitute an EmptyBody, so type 7 carries only a
            // header. Type 8 below works the same way.
            return new Packet(_header, null);
        }
        public static Packet CreateHeartbeatPacket() {
            MessageFraming.FrameHeader _header = new MessageFraming.FrameHeader(8, EdgeApplicationKeyHight);

            return new Packet(_header, null);
        }



        public static Packet CreateTimedPacket(DateTime serverStartTime, uint timeOfServerStart, ulong recordCount, uint startPos, int take) {
            MessageFraming.FrameHeader _header = new MessageFraming.FrameHeader(4, EdgeApplicationKeyHight);
            // The uint start value is widened to ulong for the body, which cannot lose data.
            PingPacket tmpBody = new PingPacket(serverStartTime, (ulong)timeOfServerStart, recordCount, startPos, take);
            return new Packet(_header, tmpBody);
        }
        public static Packet CreatePortPacket(ushort msgInBoxId) {
            MessageFraming.FrameHeader _header = new MessageFraming.FrameHeader(5, EdgeApplicationKeyHight);
            PayloadPacket tmpBody = new PayloadPacket(msgInBoxId);
            return new Packet(_header, tmpBody);
        }


        public static Packet CreateCodePacket(ushort msgInBoxId) {
            MessageFraming.FrameHeader _header = new MessageFraming.FrameHeader(6, EdgeApplicationKeyHight);
            CodeBody tmpBody = new CodeBody(msgInBoxId);
            return new Packet(_header, tmpBody);
        }


        #region  ********* 序列化 **********

        public byte[] ToBytes() {
            // Four bytes are reserved ahead of the body. For a 20-byte body the array is 24 bytes
            // long, with the header written from index 0 and the body from index 4.
            byte[] ret = new byte[4 + _body.BodyTotalLength];
            _header.WriteTo(ret);
            _body.ToStream(ret, 4);
            return ret;
        }
        #endregion

    }
}
