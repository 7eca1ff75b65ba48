/*
 * Shows one row per file transfer with a peer in a scrolling panel that stacks rows vertically,
 * driven by events from the IFileOutter given to Initialize. Initialize must run first, because it
 * stores that source, starts the cycle engine and binds every handler. Start events add a
 * FileTransferItem keyed by FileID, progress events update it, resume and disruption events change
 * its state, and completion removes it once it stops working. Start, resume, completion and
 * disruption are raised again through this control's own events, with the file ID and whether this
 * side is the sender. Adds and removals lock itemManager, and when the last row goes the engine is
 * stopped and AllTaskFinished is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using ESBasic.Threading.Engines;
using ESBasic.ObjectManagement.Managers;
using ESBasic;

using ESPlus.Application;
using ESPlus.FileTransceiver;
using ESPlus.Application.FileTransfering.Passive;

namespace ESPlus.Widgets
{
    public class FileTransferingViewer : UserControl, IFileTransferingViewer, IEngineActor
    {
        /// <summary>
        /// Null until Initialize, which also binds all transfer handlers to it.
        /// </summary>
        IFileOutter fileOutter = null;
        string friendUserID;

        /// <summary>
        /// Created and started in Initialize; stopped and set to null when the last row is removed,
        /// or on Dispose.
        /// </summary>
        AgileCycleEngine engine = null;

        /// <summary>
        /// Each callback starts as an empty anonymous delegate that subscribers cannot remove, so
        /// it can be raised without a null check.
        /// </summary>
        CbGeneric<string, bool> onFileResumedStarted = delegate { };
        CbGeneric<string, bool> onFileCompleted = delegate { };
        CbGeneric<string, bool, FileTransDisrupttedType> onFileDisruptted = delegate { };
        CbGeneric<string, bool> onFileTransStarted = delegate { };
        CbSimple onAllTaskFinished = delegate { };

        /// <summary>
        /// Maps FileID to its row, and is also the lock object for adding, removing and resizing
        /// rows.
        /// </summary>
        ObjectManager<string, FileTransferItem> itemManager = new ObjectManager<string, FileTransferItem>();

        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel panel;

        public FileTransferingViewer()
        {
            InitializeComponent();
        }

        #region IFileTransferingViewer 成员

        /// <summary>
        /// Adding or removing a handler updates the matching private delegate, which the handlers
        /// below call directly.
        /// </summary>
        public event CbGeneric<string, bool> FileResumedTransStarted
        {
            add
            {
                this.onFileResumedStarted += value;
            }
            remove
            {
                this.onFileResumedStarted -= value;
            }
        }

        public event CbGeneric<string, bool> FileTransCompleted
        {
            add
            {
                this.onFileCompleted += value;
            }
            remove
            {
                this.onFileCompleted -= value;
            }
        }

        public event CbGeneric<string, bool, FileTransDisrupttedType> FileTransDisruptted
        {
            add
            {
                this.onFileDisruptted += value;
            }
            remove
            {
                this.onFileDisruptted -= value;
            }
        }

        public event CbGeneric<string, bool> FileTransStarted
        {
            add
            {
                this.onFileTransStarted += value;
            }
            remove
            {
                this.onFileTransStarted -= value;
            }
        }

        public event CbSimple AllTaskFinished
        {
            add
            {
                this.onAllTaskFinished += value;
            }
            remove
            {
                this.onAllTaskFinished -= value;
            }
        }

        /// <summary>
        /// 对象初始化
        /// </summary>
        /// <param name="friendUserID"></param>
        /// <param name="_fileOutter"></param>
        public void Initialize(string friendUserID, IFileOutter _fileOutter)
        {
            this.fileOutter = _fileOutter;
            this.friendUserID = friendUserID;

            //自启动
            this.engine = new AgileCycleEngine(this);
            // From here the engine runs until the last row is removed or the control is disposed.
            this.engine.Start();

            this.panel.SizeChanged += new EventHandler(this.OnMainPanelSizeChanged);

            //事件绑定
            this.fileOutter.ResumedFileTransStarted += new CbGeneric<TransferingProject>(this.OnProjectContinued);
            this.fileOutter.TransStarted += new CbGeneric<TransferingProject>(this.OnProjectTransStarted);
            this.fileOutter.TransferingProgress += new CbGeneric<string, ulong, ulong>(this.OnFileTransfering);
            this.fileOutter.SimpleTransCompleted += new CbGeneric<TransferingProject,FileTransDisrupttedType>(this.OnSimpleFileTransCompleted);
            this.fileOutter.SimpleTransDisrupted += new CbGeneric<TransferingProject, FileTransDisrupttedType>(this.OnSimpleTransDisrupted);
            this.fileOutter.SimpleTransStarted += new CbGeneric<TransferingProject>(this.OnSimpleTransStarted);
            // A cancellation takes the same path as a disruption: the row is marked broken and
            // FileTransDisruptted is raised.
            this.fileOutter.TransCancelled += new CbGeneric<TransferingProject, FileTransDisrupttedType>(fileOutter_TransCancelled);
        }


        /// <summary>
        /// 4.4.0ver版本，有独立的取消事件
        /// </summary>
        /// <param name="project"></param>
        /// <param name="disruptedType"></param>
        void fileOutter_TransCancelled(TransferingProject project, FileTransDisrupttedType disruptedType)
        {
            this.OnProjectDisrupted(project,disruptedType);
            this.onFileDisruptted(project.FileID, project.IsSender, disruptedType);
        }
        #endregion

        #region 事件响应
        /// <summary>
        /// 窗体尺寸改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMainPanelSizeChanged(object sender, EventArgs e)
        {
            // Rows are 20 narrower than the panel, for example 434 at the designer width of 454.
            int itemWidth = this.panel.Width - 20;

            lock (this.itemManager)
            {
                foreach (FileTransferItem tempItem in this.itemManager)
                {
                    tempItem.ResetWidth(itemWidth);
                }
            }
        }

        /// <summary>
        /// 项目被恢复事件
        /// </summary>
        /// <param name="project"></param>
        private void OnProjectContinued(TransferingProject project)
        {

            // A resume is acted on and reported only for a row that already exists; a resume for
            // an unknown FileID is ignored.
            FileTransferItem item = this.itemManager.SearchByKey(project.FileID);
            if (item != null)
            {
                item.OnContinued();
                this.onFileResumedStarted(project.FileID, project.IsSender);
            }
        }
        /// <summary>
        /// 项目中断事件
        /// </summary>
        /// <param name="project"></param>
        /// <param name="disruptedType"></param>
        private void OnProjectDisrupted(TransferingProject project, FileTransDisrupttedType disruptedType)
        {
            // Marks the row broken but leaves it on the panel; this handler removes nothing.
            FileTransferItem item = this.itemManager.SearchByKey(project.FileID);
            if (item != null)
            {
                item.OnBroken();
            }
        }
        /// <summary>
        /// 开始一个文件传输事件
        /// </summary>
        /// <param name="project"></param>
        private void OnProjectTransStarted(TransferingProject project)
        {

            // A second start for a FileID that already has a row is ignored and not raised again,
            // so simple and regular start events for one file give a single row.
            FileTransferItem item = this.itemManager.SearchByKey(project.FileID);
            if (item == null)
            {
                // The item gets OnFileDeleted as a callback, which lets it remove itself through
                // RemoveItem.
                this.AddItem(new FileTransferItem(project, this.panel.Width - 20, Path.GetFileName(project.FileName), project.TotalLength, this.OnFileDeleted));
                this.onFileTransStarted(project.FileID, project.IsSender);
            }
        }
        /// <summary>
        /// 文件传输进度事件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="transmitted"></param>
        /// <param name="total"></param>
        private void OnFileTransfering(string key, ulong transmitted, ulong total)
        {

            FileTransferItem item = this.itemManager.SearchByKey(key);
            if (item != null)
            {
                // SetProgress takes the total before the transmitted count, the reverse of this
                // handler's parameters.
                item.SetProgress(total, transmitted);
            }
        }

        /// <summary>
        /// 简单传输协议完成事件【可以自动关闭】
        /// </summary>
        /// <param name="project"></param>
        /// <param name="disruptedType"></param>
        private void OnSimpleFileTransCompleted(TransferingProject project, FileTransDisrupttedType disruptedType)
        {
            // Completion is raised before any removal. If FileFinished, a row that is still
            // working is told to remove itself when it finishes; otherwise a working row stays
            // where it is.
            this.onFileCompleted(project.FileID, project.IsSender);
            if (project.FileFinished)
            {
                this.RemoveAndClearWhileFinished(project.FileID);
            }
            else
            {
                this.RemoveWhileFinished(project.FileID);
            }
        }
        /// <summary>
        /// 简单传输协议被中止事件【不会自动关闭】
        /// </summary>
        /// <param name="project"></param>
        /// <param name="disruptedType"></param>
        private void OnSimpleTransDisrupted(TransferingProject project, FileTransDisrupttedType disruptedType)
        {
            this.OnProjectDisrupted(project, disruptedType);
            this.onFileDisruptted(project.FileID, project.IsSender, disruptedType);
        }
        /// <summary>
        /// 开始简单传输协议的事件
        /// </summary>
        /// <param name="project"></param>
        private void OnSimpleTransStarted(TransferingProject project)
        {

            this.OnProjectTransStarted(project);
        }

        /// <summary>
        /// 当文件传输任务自动关闭时触发该事件【如果IsFileTransfering为false时将不会触发】
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private FileTransferItem OnFileDeleted(string key)
        {
            return this.RemoveItem(key);
        }

        /// <summary>
        /// 界面关闭所有任务之后
        /// </summary>
        /// <param name="fileID"></param>
        private void OnAllFileRemovedWhileClosed(string fileID)
        {
            // Runs after every removal. Once the count reaches zero the engine is stopped and set
            // to null, so it stops only once, and AllTaskFinished is raised; adding a row later
            // does not restart the engine.
            if (this.itemManager.Count <= 0)
            {
                if (this.engine != null)
                {
                    this.engine.Stop();
                    this.engine = null;
                }

                if (this.onAllTaskFinished != null)
                {
                    this.onAllTaskFinished();
                }
            }
        }

        #endregion

        #region 搜索结果管理
        /// <summary>
        /// 添加一个项
        /// </summary>
        /// <param name="item"></param>
        private void AddItem(FileTransferItem item)
        {
            // SuspendLayout and ResumeLayout around the add stop the flow panel from laying out
            // halfway through the change.
            lock (this.itemManager)
            {
                this.itemManager.Add(item.FileID, item);
                this.panel.SuspendLayout();
                this.panel.Controls.Add(item);
                this.panel.ResumeLayout();
            }
        }

        /// <summary>
        /// 清空并移除一个项(如果该项处于工作状态，则直接返回)
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        private FileTransferItem RemoveAndClearWhileFinished(string fileID)
        {
            lock (this.itemManager)
            {
                // The item is looked up before the ContainsKey test; for an absent key null is
                // returned.
                FileTransferItem item = this.itemManager.SearchByKey(fileID);
                if (this.itemManager.ContainsKey(fileID))
                {
                    // A working row is not removed now; RemoveOnFinished tells it to remove itself
                    // later.
                    if (!item.IsWorking)
                    {
                        this.RemoveItem(fileID);
                    }
                    else
                    {
                        item.RemoveOnFinished();
                    }
                }
                else
                {
                    return null;
                }

                return item;
            }
        }

        /// <summary>
        /// 移除一个项(该项处于工作状态时会直接返回)
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        private FileTransferItem RemoveWhileFinished(string fileID)
        {
            lock (this.itemManager)
            {
                FileTransferItem item = this.itemManager.SearchByKey(fileID);
                // Unlike RemoveAndClearWhileFinished, a working row is left alone with no later
                // removal, so the returned item may be null or still on the panel.
                if (this.itemManager.ContainsKey(fileID) && !item.IsWorking)
                {
                    this.RemoveItem(fileID);
                }

                return item;
            }
        }

        /// <summary>
        /// 移除一个项
        /// </summary>
        /// <param name="key"></param>
        private FileTransferItem RemoveItem(string key)
        {
            lock (this.itemManager)
            {
                // The key must be present, since the item is dereferenced for Dispose; it is taken
                // off the panel before being disposed, so the returned item is already disposed.
                FileTransferItem item = this.itemManager.SearchByKey(key);
                this.panel.SuspendLayout();
                this.panel.Controls.Remove(item);
                this.itemManager.Remove(key);
                item.Dispose();
                this.panel.ResumeLayout();
                // May stop the engine and raise AllTaskFinished while the lock is still held.
                this.OnAllFileRemovedWhileClosed(key);

                return item;
            }
        }
        #endregion

        #region 引擎管理

        public bool IsFileTransfering
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region IEngineActor 成员

        public bool EngineAction()
        {
            
            return true;
        }
        #endregion

        #region 组件声明
        /// <summary>
        /// 释放资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Stops the engine if the control is disposed while rows remain.
            if (disposing && this.engine != null)
            {
                this.engine.Stop();
                this.engine = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel fills the control, scrolls, and flows top-down, so rows stack vertically.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.AutoScroll = true;
            this.panel.BackColor = System.Drawing.Color.DimGray;
            this.panel.BackgroundImage = global::ESPlus.Properties.Resources.Bkgd_Picture157;
            this.panel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(454, 617);
            this.panel.TabIndex = 1;
            // 
            // FileTransferingViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.Silver;
            this.Controls.Add(this.panel);
            this.DoubleBuffered = true;
            this.Name = "FileTransferingViewer";
            this.Size = new System.Drawing.Size(454, 617);
            this.ResumeLayout(false);

        }
        #endregion
        
    }
}
