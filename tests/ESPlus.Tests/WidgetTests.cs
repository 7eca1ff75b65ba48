using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ESBasic;
using ESFramework.Engine.Udp.EnhancedP2P;
using ESPlus.Application;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.Widgets;
using Xunit;

namespace ESPlus.Tests
{
    // The controls run in real forms on the test's thread, which pumps their messages while it waits.
    public class WidgetTests : IDisposable
    {
        private Form form = new Form();

        public WidgetTests()
        {
            this.form.Show();
        }

        public void Dispose()
        {
            this.form.Dispose();
        }

        private static bool Pump(Func<bool> condition, int timeoutMSecs = 5000)
        {
            return Wait.Until(() => { System.Windows.Forms.Application.DoEvents(); return condition(); }, timeoutMSecs);
        }

        private class StateSource : IUdpSessionStateViewer, IUdpSessionStateSource
        {
            public volatile Dictionary<IPEndPoint, UdpSessionState> States;

            public IUdpSessionStateSource UpdateSessionStateDictionary
            {
                get { return this; }
            }

            public Dictionary<IPEndPoint, UdpSessionState> Return()
            {
                return this.States;
            }
        }

        [Fact]
        public void SessionStateViewerShowsAndRefreshesTheStates()
        {
            IPEndPoint one = new IPEndPoint(IPAddress.Loopback, 1000), two = new IPEndPoint(IPAddress.Loopback, 2000);
            StateSource source = new StateSource();
            source.States = new Dictionary<IPEndPoint, UdpSessionState>
            {
                { one, new UdpSessionState { PassiveLinksReceived = 1, ActiveCreatedLinks = 2, ConnectedForUsing = true, Rw = 3, Sw = 4, LocalPublicTag = 5, LocalReservedTag = 6, RemoteRandomPublicTag = 7, RemoteRandomReservedTag = 8 } },
                { two, new UdpSessionState { Rw = 30 } }
            };
            EnhancedUdpSessionStateViewer viewer = new EnhancedUdpSessionStateViewer();
            this.form.Controls.Add(viewer);
            DataGridView grid = viewer.Controls.OfType<DataGridView>().Single();
            viewer.Initialize(source, 1);

            Assert.True(Pump(() => grid.Rows.Count == 3));
            Assert.Equal(new object[] { one, 1, 2, true, 3, 4, 5, 6, 7, 8, "Detail..." }, grid.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value));
            Assert.Equal(two, grid.Rows[1].Cells[0].Value);
            Assert.Equal(30, grid.Rows[1].Cells["ColumnRW"].Value);
            Assert.Equal(new object[] { "Count=", 2 }, grid.Rows[2].Cells.Cast<DataGridViewCell>().Take(2).Select(c => c.Value));

            source.States = null;
            Assert.True(Pump(() => grid.Rows.Count == 0));
            viewer.Stop();
            source.States = new Dictionary<IPEndPoint, UdpSessionState> { { one, new UdpSessionState() } };
            Assert.False(Pump(() => grid.Rows.Count > 0, 2500));
        }

        private class Outter : IFileOutter
        {
            public event CbGeneric<TransferingProject> TransStarted;
            public event CbGeneric<TransferingProject> SimpleTransStarted;
            public event CbGeneric<TransferingProject> ResumedFileTransStarted;
            public event CbGeneric<string, ulong, ulong> TransferingProgress;
            public event CbGeneric<TransferingProject, FileTransDisrupttedType> SimpleTransCompleted;
            public event CbGeneric<TransferingProject, FileTransDisrupttedType> SimpleTransDisrupted;
            public event CbGeneric<TransferingProject, FileTransDisrupttedType> TransCancelled;

            public void Start(TransferingProject project) { this.TransStarted(project); }
            public void Resume(TransferingProject project) { this.ResumedFileTransStarted(project); }
            public void Progress(TransferingProject project, ulong transmitted) { this.TransferingProgress(project.FileID, transmitted, project.TotalLength); }
            public void Complete(TransferingProject project) { this.SimpleTransCompleted(project, FileTransDisrupttedType.ActiveCancel); }
            public void Disrupt(TransferingProject project) { this.SimpleTransDisrupted(project, FileTransDisrupttedType.NetworkError); }
        }

        [Fact]
        public void FileTransferingViewerFollowsTheTransfers()
        {
            FileTransferingViewer viewer = new FileTransferingViewer();
            this.form.Controls.Add(viewer);
            Outter outter = new Outter();
            viewer.Initialize("friend", outter);
            List<string> raised = new List<string>();
            viewer.FileTransStarted += (id, sending) => raised.Add("started " + id + " " + sending);
            viewer.FileResumedTransStarted += (id, sending) => raised.Add("resumed " + id);
            viewer.FileTransCompleted += (id, sending) => raised.Add("completed " + id);
            viewer.FileTransDisruptted += (id, sending, type) => raised.Add("disrupted " + id + " " + type);
            viewer.AllTaskFinished += () => raised.Add("all finished");
            FlowLayoutPanel panel = viewer.Controls.OfType<FlowLayoutPanel>().Single();
            Func<string, FileTransferItem> item = id => panel.Controls.OfType<FileTransferItem>().SingleOrDefault(i => i.FileID == id);

            TransferingProject a = new TransferingProject { FileID = "a", FileName = "/tmp/a.txt", TotalLength = 100, IsSender = true };
            TransferingProject b = new TransferingProject { FileID = "b", FileName = "b.bin", TotalLength = 200 };
            outter.Start(a);
            outter.Start(b);
            Assert.Equal(new[] { "started a True", "started b False" }, raised);
            Assert.Equal("a.txt", item("a").Controls.OfType<Label>().Single().Text);
            Assert.True(item("b").Top >= item("a").Bottom);

            outter.Progress(a, 50);
            Assert.Equal(50, item("a").Controls.OfType<ProgressBar>().Single().Value);
            outter.Disrupt(b);
            Assert.False(item("b").IsWorking);
            outter.Resume(b);
            Assert.True(item("b").IsWorking);
            Assert.Equal(new[] { "disrupted b NetworkError", "resumed b" }, raised.Skip(2));

            int width = item("a").Width;
            viewer.Width += 100;
            Pump(() => false, 200);
            Assert.Equal(width + 100, item("a").Width);
            Assert.All(panel.Controls.OfType<FileTransferItem>(), i => Assert.Equal(panel.Width - 20, i.Width));

            a.FileFinished = b.FileFinished = true;
            outter.Progress(a, 100);
            outter.Complete(a);
            Assert.Null(item("a"));
            Assert.True(item("b").Top < item("b").Height);
            Assert.NotNull(item("b"));
            outter.Complete(b);
            Assert.NotNull(item("b"));
            outter.Progress(b, 200);
            Assert.Null(item("b"));
            Assert.Equal(new[] { "completed a", "completed b", "all finished" }, raised.Skip(4));
        }

        [Fact]
        public void HandlersRunOnTheUIThread()
        {
            List<object[]> calls = new List<object[]>();
            CallbackHandler callback = new UICallbackHandler(this.form, (ex, bytes, tag) => calls.Add(new object[] { Thread.CurrentThread, ex, bytes, tag })).Create();
            ResultHandler result = new UIResultHandler(this.form, (succeed, tag) => calls.Add(new object[] { Thread.CurrentThread, succeed, tag })).Create();
            Exception error = new Exception();
            byte[] data = new byte[] { 1 };

            Thread worker = new Thread(() => { callback(error, data, "c"); result(true, "r"); });
            worker.Start();
            worker.Join();
            Assert.True(Pump(() => calls.Count == 2));
            Assert.Equal(new object[] { Thread.CurrentThread, error, data, "c" }, calls[0]);
            Assert.Equal(new object[] { Thread.CurrentThread, true, "r" }, calls[1]);

            callback(null, null, null);
            result(false, null);
            Assert.Equal(4, calls.Count);

            new UICallbackHandler(this.form, null).Create()(error, data, null);
            new UIResultHandler(this.form, null).Create()(true, null);
            Pump(() => false, 200);
            Assert.Equal(4, calls.Count);
        }
    }
}
