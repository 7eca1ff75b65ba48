using System;
using System.Drawing;
using System.Windows.Forms;
using ESPlus.Application.FileTransfering.Passive;

namespace ESPlus.Widgets
{
    /// <summary>
    /// FileTransferingViewer中的一个文件传输项：文件名和进度条。
    /// </summary>
    public class FileTransferItem : UserControl
    {
        private Label labelFileName = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private string fileID;
        private Func<string, FileTransferItem> removeCallback;
        private bool removeOnFinished = false;
        private bool isWorking = true;

        /// <param name="_removeCallback">停止工作后（如果已调用RemoveOnFinished）以FileID调用，由它移除本项</param>
        public FileTransferItem(TransferingProject project, int width, string fileName, ulong totalLength, Func<string, FileTransferItem> _removeCallback)
        {
            this.fileID = project.FileID;
            this.removeCallback = _removeCallback;

            this.labelFileName.Text = fileName;
            this.labelFileName.Dock = DockStyle.Top;
            this.progressBar.Dock = DockStyle.Bottom;
            this.Controls.Add(this.labelFileName);
            this.Controls.Add(this.progressBar);
            this.Height = 45;
            this.ResetWidth(width);
            this.SetProgress(totalLength, 0);
        }

        public string FileID
        {
            get { return this.fileID; }
        }

        public bool IsWorking
        {
            get { return this.isWorking; }
        }

        /// <summary>
        /// 设置进度（百分比），传完即停止工作。
        /// </summary>
        public void SetProgress(ulong total, ulong transmitted)
        {
            this.progressBar.Value = total == 0 ? 0 : (int)(Math.Min(transmitted, total) * 100 / total);
            if (total > 0 && transmitted >= total)
            {
                this.OnBroken();
            }
        }

        /// <summary>
        /// 恢复工作
        /// </summary>
        public void OnContinued()
        {
            this.isWorking = true;
            this.labelFileName.ForeColor = SystemColors.ControlText;
        }

        /// <summary>
        /// 停止工作
        /// </summary>
        public void OnBroken()
        {
            this.isWorking = false;
            this.labelFileName.ForeColor = SystemColors.GrayText;
            if (this.removeOnFinished)
            {
                this.removeOnFinished = false;
                this.removeCallback(this.fileID);
            }
        }

        /// <summary>
        /// 停止工作时移除本项
        /// </summary>
        public void RemoveOnFinished()
        {
            this.removeOnFinished = true;
        }

        public void ResetWidth(int width)
        {
            this.Width = width;
        }
    }
}
