namespace ESFramework.Engine.Udp.EnhancedP2P
{
    /// <summary>
    /// P2P报体：ToStream写出的第一个字节是报体类型。
    /// </summary>
    public abstract class P2PMessageBody
    {
        protected abstract byte BodyType { get; }

        public byte[] GetPacketType()
        {
            return new byte[] { this.BodyType };
        }
    }
}
