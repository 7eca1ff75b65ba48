/*
 * A Windows Forms control that shows the UDP session states from an IUdpSessionStateViewer in a
 * read-only grid. Initialize stores the source and the interval, then starts a background thread.
 * That thread sleeps, then uses Invoke to run on the UI thread, where it fetches the current
 * dictionary and rebuilds every row, ending with a count row. The volatile isStopped flag is
 * shared by both threads and is set by Stop or Dispose to end the loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

using ESFramework.Engine.Udp.EnhancedP2P;
using ESBasic;
using System.Threading;

namespace ESPlus.Widgets
{
    /// <summary>
    ///  Provides several interfaces for user to view the UdpSessionStates.
    /// </summary>
    public class EnhancedUdpSessionStateViewer : UserControl
    {
        private IContainer components;
        private DataGridView dataGridViewStatesInDic;
        /// <summary>
        /// Volatile so that the refresh thread sees a stop made on the UI thread. It is never
        /// reset, so after a stop, calling Initialize again starts a thread that exits at once.
        /// </summary>
        private volatile bool isStopped;
        private IUdpSessionStateViewer udpSessionStateViewer;
        /// <summary>
        /// The dictionary last rendered, or null after the source returned null.
        /// </summary>
        private Dictionary<IPEndPoint, UdpSessionState> sessionStates;
        private int refreshSpanInSecs;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EnhancedUdpSessionStateViewer()
        {
            InitializeComponent();

            this.dataGridViewStatesInDic.Rows.Clear();
        } 

        protected override void Dispose(bool disposing)
        {
            // Set before disposing, so the refresh thread stops invoking onto a control that is
            // going away.
            this.isStopped=true;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dataGridViewStatesInDic = new DataGridView();
            ((ISupportInitialize)(this.dataGridViewStatesInDic)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewStatesInDic
            // 
            this.dataGridViewStatesInDic.AllowUserToAddRows = false;
            this.dataGridViewStatesInDic.BackgroundColor = SystemColors.Control;
            this.dataGridViewStatesInDic.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewStatesInDic.Columns.Add("ColumnIPE", "IPE");
            this.dataGridViewStatesInDic.Columns.Add("ColumnPassiveLinksReceived", "PassiveLinksReceived");
            this.dataGridViewStatesInDic.Columns.Add("ColumnActiveCreatedLinks", "ActiveCreatedLinks");
            this.dataGridViewStatesInDic.Columns.Add("ColumnConnectedForUsing", "ConnectedForUsing");
            this.dataGridViewStatesInDic.Columns.Add("ColumnRW", "RW");
            this.dataGridViewStatesInDic.Columns.Add("ColumnSW", "SW");
            this.dataGridViewStatesInDic.Columns.Add("ColumnLocalPublicTag", "LocalPublicTag");
            this.dataGridViewStatesInDic.Columns.Add("ColumnLocalReservedTag", "LocalReservedTag");
            this.dataGridViewStatesInDic.Columns.Add("ColumnRemoteRandomPublicTag", "RemoteRandomPublicTag");
            this.dataGridViewStatesInDic.Columns.Add("ColumnRemoteRandomReservedTag", "RemoteRandomReservedTag");
            this.dataGridViewStatesInDic.Columns.Add("ColumnDetail", "Detail");
            this.dataGridViewStatesInDic.Columns["ColumnRW"].Width = 15;
            this.dataGridViewStatesInDic.Columns["ColumnSW"].Width = 15;
            this.dataGridViewStatesInDic.Columns["ColumnLocalPublicTag"].Width = 30;
            this.dataGridViewStatesInDic.Columns["ColumnLocalReservedTag"].Width = 30;
            this.dataGridViewStatesInDic.Dock = DockStyle.Fill;
            this.dataGridViewStatesInDic.Location = new Point(0, 0);
            this.dataGridViewStatesInDic.Name = "dataGridViewStatesInDic";
            this.dataGridViewStatesInDic.ReadOnly = true;
            this.dataGridViewStatesInDic.RowHeadersVisible = false;
            this.dataGridViewStatesInDic.Size = new Size(600, 300);
            this.dataGridViewStatesInDic.TabIndex = 0;
            // 
            // EnhancedUdpSessionStateViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dataGridViewStatesInDic);
            this.Name = "EnhancedUdpSessionStateViewer";
            this.Size = new Size(600, 300);
            ((ISupportInitialize)(this.dataGridViewStatesInDic)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Starts the thread what continuously refreshes the dataGridView.
        /// </summary>
        /// <param name="viewer">IUdpSessionStateViewer</param>
        /// <param name="_refreshSpanInSecs">Seconds</param>
        public void Initialize(IUdpSessionStateViewer viewer, int _refreshSpanInSecs)
        {
            this.udpSessionStateViewer = viewer;
            this.refreshSpanInSecs = _refreshSpanInSecs;

            Thread thd = new Thread(new ThreadStart(this.RefreshLoop));
            // A background thread, so it does not keep the process alive on exit.
            thd.IsBackground = true;
            thd.Start();
        }

        private void RefreshLoop()
        {
            while (!this.isStopped)
            {
                // The sleep comes before the first refresh, so with a span of 2 the grid stays
                // empty for 2 seconds. A stop is noticed only after the current sleep ends.
                Thread.Sleep(this.refreshSpanInSecs * 1000);

                try
                {
                    this.RefreshView();
                }
                catch (InvalidOperationException) when (this.isStopped)
                {
                    //The control was disposed between the handle check and Invoke.
                }
            }
        }

        private void RefreshView()
        {

            // Waiting for the handle keeps Invoke from failing before the control is shown. The
            // catch in RefreshLoop covers a disposal that happens after this check.
            if (this.IsHandleCreated && !this.isStopped)
            {
                // Invoke blocks the refresh thread until the UI thread has run the delegate.
                this.Invoke(new MethodInvoker(delegate()
                {
                    Dictionary<IPEndPoint, UdpSessionState> dictionaryStates = udpSessionStateViewer.UpdateSessionStateDictionary.Return();
                    if (dictionaryStates == null)
                    {
                        this.sessionStates = null;
                        this.dataGridViewStatesInDic.Rows.Clear();
                        return;
                    }

                    this.sessionStates = dictionaryStates;

                    // Rows are rebuilt from scratch on each pass, so any selection is lost.
                    this.dataGridViewStatesInDic.Rows.Clear();

                    foreach (IPEndPoint ipe in dictionaryStates.Keys)
                    {
                        UdpSessionState state = dictionaryStates[ipe];
                        this.dataGridViewStatesInDic.Rows.Add(ipe, state.PassiveLinksReceived, state.ActiveCreatedLinks, state.ConnectedForUsing,
                            state.Rw, state.Sw, state.LocalPublicTag, state.LocalReservedTag, state.RemoteRandomPublicTag, state.RemoteRandomReservedTag, "Detail...");
                    }

                    // The summary row puts "Count=" in the IPE column. For example, three sessions
                    // give three data rows plus this row showing 3.
                    this.dataGridViewStatesInDic.Rows.Add("Count=",dictionaryStates.Count);
                }));
                   
            }
        }

        /// <summary>
        /// Stop the thread what continuously refreshes the dataGridView.
        /// </summary>
        public void Stop()
        {
            // Only sets the flag. The loop ends after its current sleep, and the grid keeps its
            // last contents.
            this.isStopped = true;
        }

    }
}
