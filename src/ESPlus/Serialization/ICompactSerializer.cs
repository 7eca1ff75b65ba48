using System;

namespace ESPlus.Serialization
{
    /// <summary>
    /// 紧凑序列化器
    /// </summary>
    public interface ICompactSerializer
    {
        byte[] Serialize<T>(T obj);

        byte[] Serialize(Type type, object obj);

        T Deserialize<T>(byte[] buff, int startIndex) where T : new();
    }
}
