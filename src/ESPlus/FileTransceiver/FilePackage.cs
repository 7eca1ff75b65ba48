/*
 * Defines the unit of a file transfer: a package keyed by project ID, with a one-byte index, a
 * data payload, and a kind marking it as file data, a request for data, or a report of a missed
 * package.
 */
using System;

namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 文件包类型
    /// </summary>
    public enum PackageType
    {
        File, //文件数据包
        FileReq, //文件数据包请求
        FileNAK,  //接收方未收到文件数据包
    }

    /// <summary>
    /// 文件分包
    /// </summary>
    [Serializable]
    public class FilePackage
    {
        #region  Constructor
        public FilePackage()
        {
        }

        public FilePackage(string _projectID, byte _index, byte[] _data, PackageType _packageType)
        {
            this.ProjectID = _projectID;
            this.Index = _index;
            this.Data = _data;
            this.PackageType = _packageType;
        }
        #endregion //Constructor

        #region Property
        public string ProjectID { get; set; }

        /// <summary>
        /// A byte, so an index value covers only 0 through 255.
        /// </summary>
        public byte Index { get; set; }

        public byte[] Data { get; set; }

        public PackageType PackageType { get; set; }
        #endregion //Property
    }
}
