/*
 * Holds a snapshot of one transfer's progress, keyed by project ID: bytes transferred against the
 * total, both unsigned 64-bit counts so very large files fit.
 */
namespace ESPlus.FileTransceiver
{
    /// <summary>
    /// 文件传输进度
    /// </summary>
    public class FileTransferingProgress
    {
        #region Constructor
        public FileTransferingProgress()
        {
        }

        public FileTransferingProgress(string proID, ulong _total, ulong _transfered)
        {
            this.ProjectID = proID;
            this.Total = _total;
            this.Transfered = _transfered;
        }
        #endregion

        #region Property
        /// <summary>
        /// 文件传输的ProjectID
        /// </summary>
        public string ProjectID { get; set; }

        public ulong Total { get; set; }

        public ulong Transfered { get; set; }

        #endregion
    }
}
