/*
 * Carries a list of user name strings in UserList as a response object.
 */
using System.Collections.Generic;
using ESBasic;

namespace ESPlus.Application.Friends
{
    public class ResFriendsContract
    {
        public List<string> UserList
        {
            get { return userList; }
            set { userList = value; }
        }
        private List<string> userList;

        public ResFriendsContract()
        {
        }
        /// <summary>
        /// Stores the given list reference itself, so later changes by the caller show through
        /// UserList, and null is accepted.
        /// </summary>
        public ResFriendsContract(List<string> users)
        {
            this.userList = users;
        }
    }
}
