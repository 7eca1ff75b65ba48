/*
 * Wraps a ResultHandler so that the delegate from Create forwards the success flag and tag to it,
 * moving the call onto the given control's UI thread when needed.
 */
using System.Windows.Forms;

namespace ESPlus.Application
{
    /// <summary>
    /// 跨UI线程Control类。
    /// </summary>
    public class UIResultHandler
    {
        #region 私有变量

        private Control ui;
        private ResultHandler handlerOnUI;
        
        #endregion


        /// <param name="handlerOnUI">在UI线程上操作</param>        
        public UIResultHandler(Control theUI, ResultHandler handlerOnUI)            
        {
            this.ui = theUI;            
            this.handlerOnUI = handlerOnUI;
        }

        public ResultHandler Create()
        {
            return new ResultHandler(this.HandleResult);
        }

        private void HandleResult(bool succeed, object tag)
        {
            // A null handler turns every call into a no-op.
            if (this.handlerOnUI == null)
            {
                return;
            }

            // Off the UI thread, the call is queued with BeginInvoke and not waited on; on it, or
            // with no control, the handler runs synchronously.
            if (this.ui != null && this.ui.InvokeRequired)
            {
                this.ui.BeginInvoke(this.handlerOnUI, succeed, tag);
                return;
            }

            this.handlerOnUI(succeed, tag);
        }
    }
}
