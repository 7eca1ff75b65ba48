/*
 * Describes the next file to send while a folder is transferred: its relative path and its length
 * in bytes, kept as an unsigned 64-bit count.
 */
namespace ESPlus.FileTransceiver
{
    public class FoldTransferingNextFileInfo
    {
        #region Constructor
        public FoldTransferingNextFileInfo()
        {
        }
        public FoldTransferingNextFileInfo(string _relativeFilePath, ulong file_len)
        {
            this.RelativeFilePath = _relativeFilePath;
            this.FileLength = file_len;
        }
        #endregion

        #region Property
        /// <summary>
        /// 相对路径
        /// </summary>
        public string RelativeFilePath { get; set; }
        /// <summary>
        /// 文件长度，以bytes为单位
        /// </summary>
        public ulong FileLength { get; set; }
        #endregion //Property
    }
}
