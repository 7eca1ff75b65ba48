/*
 * Carries a friends request made of a JustOnline flag and a Tag string, set through properties or
 * the two-argument constructor.
 */
using ESBasic;

namespace ESPlus.Application.Friends
{
    public class ReqFriendsContract
    {
        public bool JustOnline
        {
            get { return justOnline; }
            set { justOnline = value; }
        }
        private bool justOnline;

        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        private string tag;

        /// <summary>
        /// Defaults are JustOnline false and Tag null.
        /// </summary>
        public ReqFriendsContract()
        {
        }
        public ReqFriendsContract(bool _justOnline, string _tag)
        {
            this.justOnline = _justOnline;
            this.tag = _tag;
        }
    }
}
