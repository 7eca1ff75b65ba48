/*
 * Exception raised during serialization; CompactPropertySerializer throws it when a null property
 * value meets an attribute whose SerializeNullValue is set.
 */
using System;
using System.Runtime;

namespace ESPlus.Serialization
{
    /// <summary>
    /// 将对象进行序列化时的异常。
    /// </summary>
    [Serializable]
    public class SerializeException : Exception
    {
        public SerializeException() : base()
        { 

        }

        public SerializeException(string msg)
            : base(msg)
        { 
        
        }

        public SerializeException(string msg, Exception ee)
            : base(msg, ee)
        {

        }
    }
}
