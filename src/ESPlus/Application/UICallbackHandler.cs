/*
 * Wraps a CallbackHandler so that it runs on a control's UI thread: Create hands out a delegate
 * bound to HandleCallback, which forwards its three arguments to the stored handler.
 */
using System;
using System.Windows.Forms;

namespace ESPlus.Application
{
    /// <summary>
    /// 解决跨UI线程的回调接口包装器。
    /// </summary>
    public class UICallbackHandler
    {
        #region 私有变量

        private Control ui;
        private CallbackHandler handlerOnUI;

        #endregion

        /// <param name="handlerOnUI">在UI线程上操作</param>        
        public UICallbackHandler(Control theUI, CallbackHandler handlerOnUI)            
        {
            this.ui = theUI;            
            this.handlerOnUI = handlerOnUI;
        }

        public CallbackHandler Create()
        {
            return new CallbackHandler(this.HandleCallback);
        }

        private void HandleCallback(Exception ex, byte[] data, object tag)
        {
            if (this.handlerOnUI == null)
            {
                return;
            }

            // Off the UI thread, BeginInvoke queues the call and returns at once, before the
            // handler runs; with no control, the handler runs on the calling thread.
            if (this.ui != null && this.ui.InvokeRequired)
            {
                this.ui.BeginInvoke(this.handlerOnUI, ex, data, tag);
                return;
            }

            this.handlerOnUI(ex, data, tag);
        }
    }
}
