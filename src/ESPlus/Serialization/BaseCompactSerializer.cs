/*
 * Turns objects into a compact byte array and back, leaving the per-property layout to subclasses.
 * Types accepted by Global.IsExternalType go straight to Global's writer and reader. Any other
 * type gets a one-bool null marker and, when not null, goes to DoSerializeComplicatedType or
 * DoDeserializeComplicatedType. Subclasses call DoSerialize and DoDeserialize again for nested
 * values, so the null-marker rule applies at every level, and the reader must visit types in the
 * writer's order.
 */
using System;
using System.IO;

namespace ESPlus.Serialization
{
    /// <summary>
    /// 紧凑序列化的抽象类。
    /// </summary>
    public abstract class BaseCompactSerializer : ICompactSerializer
    {
        #region ICompactSerializer 成员

        /// <summary>
        /// 序列化
        /// </summary>
        public byte[] Serialize<T>(T obj)
        {
            return this.Serialize(typeof(T), obj);
        }

        /// <summary>
        /// 序列化。
        /// </summary>
        public byte[] Serialize(Type type, object obj)
        {
            // Each call writes into its own stream, and ToArray copies out only the bytes written,
            // not the stream's spare capacity.
            using (MemoryStream stream = new MemoryStream())
            {
                this.DoSerialize(stream, type, obj);

                return stream.ToArray();
            }
        }


        /// <summary>
        /// 序列化
        /// </summary>
        protected void DoSerialize(MemoryStream stream, Type type, object obj)
        {
            if (Global.IsExternalType(type))
            {
                Global.SerializeExternalType(stream, type, obj);
                return;
            }

            //复杂类型：先写是否为null，再逐个属性序列化。
            Global.SerializeExternalType(stream, typeof(bool), obj != null);
            if (obj != null)
            {
                this.DoSerializeComplicatedType(type, obj, stream);
            }
        }

        /// <summary>
        /// 反序列化成指定的类型。
        /// </summary>
        /// <param name="startIndex">从这个下表开始反序列化</param>
        public T Deserialize<T>(byte[] buff, int startIndex)
            where T : new()
        {
            if (buff == null || buff.Length == 0)
            {
                // Null or empty input yields default(T) without reading anything.
                return default(T);
            }

            // offset is a local copy, so the caller's startIndex stays unchanged and the number of
            // bytes consumed is not returned.
            int offset = startIndex;
            object obj = this.DoDeserialize(typeof(T), buff, ref offset);
            if (obj == null)
            {
                return default(T);
            }

            return (T)obj;
        }

        protected object DoDeserialize(Type type, byte[] buff, ref int offset)
        {
            if (Global.IsExternalType(type))
            {
                return Global.DeserialzeExternalType(type, buff, ref offset);
            }

            bool notNull = (bool)Global.DeserialzeExternalType(typeof(bool), buff, ref offset);
            // A false marker means the writer saw null and wrote nothing else for this value, so
            // the offset stays just past the marker.
            return notNull ? this.DoDeserializeComplicatedType(type, buff, ref offset) : null;
        }
        #endregion

        #region 抽象方法
        /// <summary>
        /// 序列化复杂类型。
        /// </summary>
        protected abstract void DoSerializeComplicatedType(Type type, object obj, MemoryStream stream);

        /// <summary>
        /// 反序列化复杂类型。
        /// </summary>
        protected abstract object DoDeserializeComplicatedType(Type type, byte[] buff, ref int offset);
        #endregion
    }
}
