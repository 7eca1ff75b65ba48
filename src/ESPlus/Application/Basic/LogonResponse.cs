namespace ESPlus.Application.Basic
{
    public enum LogonResult
    {
        Succeed,
        Failed
    }

    public class LogonResponse
    {
        public LogonResponse()
        {
        }

        public LogonResponse(LogonResult result, string _failureCause)
        {
            this.LogonResult = result;
            this.FailureCause = _failureCause;
        }

        public LogonResult LogonResult { get; set; }

        /// <summary>
        /// 登录失败的原因
        /// </summary>
        public string FailureCause { get; set; }
    }
}
