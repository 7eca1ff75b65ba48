using System.Collections.Generic;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Friends.Server;
using Xunit;

namespace ESPlus.Tests
{
    public class FriendsManagerTests
    {
        private class Users : IUserManager
        {
            public List<string> GetOnlineUserList()
            {
                return new List<string> { "a", "b", "c" };
            }
        }

        [Fact]
        public void DefaultManagerListsTheOtherOnlineUsers()
        {
            IFriendsManager manager = new DefaultFriendsManager(new Users());
            Assert.Equal(new[] { "a", "c" }, manager.GetFriendsList("b", null));
            Assert.Empty(new EmptyFriendsManager().GetFriendsList("b", null));
        }
    }
}
