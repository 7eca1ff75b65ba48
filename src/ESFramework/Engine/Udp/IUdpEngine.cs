/*
 * Internal contract for the ServerID that BaseUdpEngine passes to its contract session.
 */
namespace ESFramework.Engine.Udp
{
    /// <summary>
    /// Udp引擎
    /// </summary>
    internal interface IUdpEngine
    {
        int ServerID { get; set; }
    }
}
