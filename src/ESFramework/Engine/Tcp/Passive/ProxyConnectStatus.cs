namespace ESFramework.Engine.Tcp.Passive
{
    /// <summary>
    /// 通过代理打开隧道的结果。
    /// </summary>
    public enum ProxyConnectStatus
    {
        Succeed,
        Failed
    }
}
