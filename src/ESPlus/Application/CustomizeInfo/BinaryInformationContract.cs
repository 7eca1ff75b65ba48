/*
 * Serializable data contracts: an arbitrary byte payload tagged with an integer type code, and a
 * response that wraps a single DateTime. Both expose their fields through plain get/set properties
 * and have a parameterless constructor.
 */
using System;
using ESBasic;

namespace ESPlus.Application.CustomizeInfo
{
    /// <summary>
    /// 二进制格式的用户自定义信息。
    /// </summary>
    public class BinaryInformationContract
    {
        private int infoType;
        /// <summary>
        /// 信息类型
        /// </summary>
        public int InformationType
        {
            get { return infoType; }
            set { infoType = value; }
        }

        private byte[] info;
        /// <summary>
        /// 实际的二进制信息。
        /// </summary>
        public byte[] Content
        {
            // Returns the stored array reference itself, so changes to the returned array change
            // the contract's content.
            get { return info; }
            set { info = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public BinaryInformationContract()
        { }

        /// <summary>
        /// Assigns through the properties rather than the fields; the result is the same, since
        /// both setters are plain assignments.
        /// </summary>
        public BinaryInformationContract(int infoType, byte[] info)
        {
            this.InformationType = infoType;
            this.Content = info;
        }


        /// <summary>
        /// InformationType is left at 0, the int default.
        /// </summary>
        public BinaryInformationContract(byte[] info)
        {
            this.Content = info;
        }

    }

    public class ResGetTimeContract
    {
        private DateTime dt;
        public DateTime Time
        {
            get { return dt; }
            set { dt = value; }
        }
        /// <summary>
        /// Time is left at default(DateTime), which equals DateTime.MinValue.
        /// </summary>
        public ResGetTimeContract()
        {
        }

        public ResGetTimeContract(DateTime dt)
        {
            this.dt = dt;
        }
    }
}
