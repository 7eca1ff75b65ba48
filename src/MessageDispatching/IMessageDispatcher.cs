/*
 * Declares a contract for delivering a Channel, where each call also says what to do when the
 * channel is busy, either broadcast with no target, to one user ID, to a list of user IDs, or to a
 * remote IP endpoint, in both SendMessage and Dispatch forms.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net;
using ESFramework;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ESBasic.ObjectManagement.Pools;
using ESFramework.Core.Configurations;
using ESFramework.Core.TransceiverDispatching;
using ESFramework.Core;

namespace MessageDispatching
{
    interface IMessageDispatcher
    {
        bool SendMessage(Channel channel, ActionTypeOnChannelIsBusy actionType);
        bool SendMessage(Channel channel, string userID, ActionTypeOnChannelIsBusy actionType);
        /// <summary>
        /// The list overload returns void, so per-user results are not reported to the caller.
        /// </summary>
        void SendMessage(Channel channel, IEnumerable<string> userIDList, ActionTypeOnChannelIsBusy actionType);
        bool SendMessage(Channel channel, IPEndPoint remoteEndPoint, ActionTypeOnChannelIsBusy actionType);
        /// <summary>
        /// Dispatch repeats the four SendMessage target forms with the same parameters and return
        /// types.
        /// </summary>
        bool Dispatch(Channel channel, ActionTypeOnChannelIsBusy actionType);
        bool Dispatch(Channel channel, string userID, ActionTypeOnChannelIsBusy actionType);
        void Dispatch(Channel channel, IEnumerable<string> userIDList, ActionTypeOnChannelIsBusy actionType);
        bool Dispatch(Channel channel, IPEndPoint remoteEndPoint, ActionTypeOnChannelIsBusy actionType);
    }
}
