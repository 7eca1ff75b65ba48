/*
 * Passive-side file transfer endpoint. It stamps each outgoing channel message with its user ID
 * and station before the base client sends it. It also exposes a lock-guarded auto-negotiate flag.
 * Initialize registers a file transfer processor and then runs the base initialization with the
 * server argument.
 */
using System;
using ESBasic;
using ESFramework.Server;
using ESFramework;
using ESFramework.Server.UserManagement;
using ESPlus.FileTransceiver;
using ESBasic.ObjectManagement.Managers;
using ESPlus.Application.FileTransfering.Protocol;
using ESPlus.Application.FileTransfering.Server;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.Application.Basic;
using ESPlus.Application.Basic.Protocol; 

/// <summary>
/// 文件的控制端(被动端)
/// </summary>
internal class PassiveFileReceiver : FileTransferCore.FileTransferBase, ESPlus.Application.FileTransfering.Passive.IFileOutter, ESPlus.Application.FileTransfering.IBaseFileController
{
    #region 已实现

    protected override void SendMessage(Requests.ChannelMessage message, bool enable)
    {
        // The sender identity is set before sending, and enable is passed through unchanged.
        message.SetUserID(this.UserID, this.FromStation);
        this.baseClient.BaseSendMessage(message, enable);
    }

    #region IFileOutter 成员
    /// <summary>
    /// Defaults to true, so negotiation is automatic unless a caller turns it off.
    /// </summary>
    private Boolean isAutoNegotiate = true; 
    private object isAutoNegotiateLocker = new object();
    /// <summary>
    /// 是否自动协商
    /// </summary>
    public Boolean IsAutoNegotiate
    {
        get
        {
            // Reads and writes share one lock object, so the flag can be changed from another
            // thread.
            lock (this.isAutoNegotiateLocker)
            {
                return this.isAutoNegotiate;
            }
        }
        set
        {
            lock (this.isAutoNegotiateLocker)
            {
                this.isAutoNegotiate = value;
            }
        }
    }

    #endregion

    public virtual void Initialize(string server)
    {
        // Registering before base.Initialize puts the processor in the registry before the base
        // setup runs.
        this.MessageRegistry.RegisterDevice("FileTransferProcessor", new FileTransferProcessor());
        base.Initialize(server);
    }
    #endregion
}
