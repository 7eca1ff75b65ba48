using System;
using System.Collections;
using System.IO;
using System.Text;

namespace ESPlus.Serialization
{
    /// <summary>
    /// 通信用枚举的标记。
    /// </summary>
    public interface ESCommunicationEnum
    {
    }

    /// <summary>
    /// 外部类型（没有属性布局的类型）的序列化：基元类型、枚举、DateTime按定长写入；
    /// string、byte[]和列表先写int长度（null写-1），再写内容。
    /// </summary>
    public static class Global
    {
        private const int NullLength = -1;

        public static bool IsExternalType(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(DateTime) || type == typeof(string) || typeof(IList).IsAssignableFrom(type);
        }

        /// <summary>
        /// 定长类型序列化后的字节数，变长类型为0。
        /// </summary>
        public static int GetFixedSize(Type type)
        {
            if (type == typeof(DateTime))
            {
                return 8;
            }
            if (!type.IsPrimitive && !type.IsEnum)
            {
                return 0;
            }
            return Buffer.ByteLength(Array.CreateInstance(PrimitiveOf(type), 1));
        }

        public static void SerializeExternalType(MemoryStream stream, Type type, object obj)
        {
            if (type == typeof(DateTime))
            {
                SerializeExternalType(stream, typeof(long), ((DateTime)obj).ToBinary());
                return;
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                Array one = Array.CreateInstance(PrimitiveOf(type), 1);
                one.SetValue(Convert.ChangeType(obj, PrimitiveOf(type)), 0);
                byte[] bytes = new byte[Buffer.ByteLength(one)];
                Buffer.BlockCopy(one, 0, bytes, 0, bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
                return;
            }
            if (obj == null)
            {
                SerializeExternalType(stream, typeof(int), NullLength);
                return;
            }
            byte[] data = type == typeof(string) ? Encoding.UTF8.GetBytes((string)obj) : obj as byte[];
            if (data != null)
            {
                SerializeExternalType(stream, typeof(int), data.Length);
                stream.Write(data, 0, data.Length);
                return;
            }
            IList list = (IList)obj;
            SerializeExternalType(stream, typeof(int), list.Count);
            foreach (object element in list)
            {
                SerializeExternalType(stream, ElementOf(type), element);
            }
        }

        public static object DeserialzeExternalType(Type type, byte[] buff, ref int offset)
        {
            if (type == typeof(DateTime))
            {
                return DateTime.FromBinary((long)DeserialzeExternalType(typeof(long), buff, ref offset));
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                Array one = Array.CreateInstance(PrimitiveOf(type), 1);
                int size = Buffer.ByteLength(one);
                Buffer.BlockCopy(buff, offset, one, 0, size);
                offset += size;
                return type.IsEnum ? Enum.ToObject(type, one.GetValue(0)) : one.GetValue(0);
            }
            int length = (int)DeserialzeExternalType(typeof(int), buff, ref offset);
            if (length == NullLength)
            {
                return null;
            }
            if (type == typeof(string) || type == typeof(byte[]))
            {
                byte[] data = new byte[length];
                Buffer.BlockCopy(buff, offset, data, 0, length);
                offset += length;
                return type == typeof(string) ? (object)Encoding.UTF8.GetString(data) : data;
            }
            IList list = type.IsArray ? Array.CreateInstance(ElementOf(type), length) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < length; i++)
            {
                object element = DeserialzeExternalType(ElementOf(type), buff, ref offset);
                if (type.IsArray)
                {
                    list[i] = element;
                }
                else
                {
                    list.Add(element);
                }
            }
            return list;
        }

        public static void WriteUshort(this MemoryStream stream, ushort value)
        {
            SerializeExternalType(stream, typeof(ushort), value);
        }

        public static ushort ReadUshort(this byte[] buff, ref int offset)
        {
            return (ushort)DeserialzeExternalType(typeof(ushort), buff, ref offset);
        }

        private static Type PrimitiveOf(Type type)
        {
            return type.IsEnum ? Enum.GetUnderlyingType(type) : type;
        }

        private static Type ElementOf(Type listType)
        {
            return listType.IsArray ? listType.GetElementType() : listType.GetGenericArguments()[0];
        }
    }
}
