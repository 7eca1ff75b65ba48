using ESBasic;

namespace ESPlus.Application.FileTransfering.Passive
{
    /// <summary>
    /// 文件传输中断的原因
    /// </summary>
    public enum FileTransDisrupttedType
    {
        /// <summary>
        /// 本方取消
        /// </summary>
        ActiveCancel,

        /// <summary>
        /// 对方取消
        /// </summary>
        OtherSideCancel,

        /// <summary>
        /// 网络中断
        /// </summary>
        NetworkError
    }

    /// <summary>
    /// 一个文件传输项目
    /// </summary>
    public class TransferingProject
    {
        public string FileID { get; set; }

        public string FileName { get; set; }

        public ulong TotalLength { get; set; }

        /// <summary>
        /// 本方是否为发送方
        /// </summary>
        public bool IsSender { get; set; }

        /// <summary>
        /// 文件是否已经传完
        /// </summary>
        public bool FileFinished { get; set; }
    }

    /// <summary>
    /// 文件传输的事件源，由使用者提供。
    /// </summary>
    public interface IFileOutter
    {
        event CbGeneric<TransferingProject> TransStarted;

        event CbGeneric<TransferingProject> SimpleTransStarted;

        event CbGeneric<TransferingProject> ResumedFileTransStarted;

        /// <summary>
        /// 文件ID，已传字节数，总字节数
        /// </summary>
        event CbGeneric<string, ulong, ulong> TransferingProgress;

        event CbGeneric<TransferingProject, FileTransDisrupttedType> SimpleTransCompleted;

        event CbGeneric<TransferingProject, FileTransDisrupttedType> SimpleTransDisrupted;

        event CbGeneric<TransferingProject, FileTransDisrupttedType> TransCancelled;
    }

    /// <summary>
    /// 显示与一个好友之间的文件传输。事件的参数为文件ID和本方是否为发送方。
    /// </summary>
    public interface IFileTransferingViewer
    {
        event CbGeneric<string, bool> FileTransStarted;

        event CbGeneric<string, bool> FileResumedTransStarted;

        event CbGeneric<string, bool> FileTransCompleted;

        event CbGeneric<string, bool, FileTransDisrupttedType> FileTransDisruptted;

        event CbSimple AllTaskFinished;

        void Initialize(string friendUserID, IFileOutter fileOutter);
    }
}
