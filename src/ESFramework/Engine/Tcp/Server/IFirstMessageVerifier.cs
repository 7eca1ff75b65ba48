/*
 * Decides, from a user's address and first message, whether that message passes.
 */
using ESFramework.Core;
namespace ESFramework.Engine.Tcp.Server
{
    public interface IFirstMessageVerifier
    {
        bool VerifyFirstMessage(UserAddress address,IMessage firstMessage);
    }
}
