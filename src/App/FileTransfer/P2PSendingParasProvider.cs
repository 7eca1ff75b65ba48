/*
 * Chooses a package size for file sending from the state of the P2P channel to the given device.
 * It falls back to 2048 when there is no channel state or when any step throws.
 */
#region using

using System;
using ESPlus.Application.P2PSession.Passive;
using ESFramework.Core;
using ESPlus.FileTransceiver;
using gWA4VArVlVRXjaTJoZI;
using vpby2j2WaR6wNCcZZQl;
using o3hoLVLR1r4DHpHTFf9;

#endregion

namespace App.FileTransfer
{
    internal class P2PSendingParasProvider : FileParasProviderBase
    {
        IP2PController controller;
        public P2PSendingParasProvider(IP2PController controller)
        {
            this.controller = controller;
        }
        #region FileParasProviderBase 成员
        public SendingFileParas GetSendingParas(string deviceName)
        {
            try
            {
                P2PChannelState state = controller.GetP2PChannelState(deviceName);
                if (state == null)
                    return new SendingFileParas(2048, 0);
                if (state.ProtocolType == ProtocolType.UDP)
                {
                    // The cast to UdpChannelHost throws if the controller is of another type, and
                    // the catch below turns that into the 2048 fallback.
                    UdpSessionState sessionState = ((UdpChannelHost)controller).Engine().SessionManager().GetUdpSessionState(state.DestIPE.IPEndPoint);
                    // The size is the UDP session's maximum packet size less 120; for example,
                    // 1400 gives 1280.
                    return new SendingFileParas(sessionState.MaxPacketSize() - 120, 0);
                }
                else
                {
                    return new SendingFileParas(40960, 0);
                }
            }
            catch (System.Exception)
            {
                return new SendingFileParas(2048, 0);
            }
        }

        #endregion
    }
}
