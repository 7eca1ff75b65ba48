/*
 * Tracks group session state and turns login, logout and broadcast events into flags and
 * callbacks. Setters inject the user manager, group manager, platform user manager, room and
 * status objects. SetUserManager also subscribes to login and disconnect events, which flag a
 * pending groupmate notification unless notifications are switched off. Start enables the
 * controller. After that, EngineAction, called repeatedly by an engine, marks it started and
 * clears the pending flag under stateLocker. Broadcasts are not sent anywhere here; they are
 * raised to BroadcastReceived subscribers.
 */
using ESFramework;
using ESFramework.Server.UserManagement;
using ESBasic.Threading.Engines;
using ESBasic;
using ESPlus.Application.Group.Server;
using ESPlus.Application.Group;
using ESBasic.ObjectManagement;
using ESFramework.Server;
using Policies;
using Requests;
using Timing;

namespace GroupControl
{
    internal class GroupSessionController : MessageProcessorBase, IGroupController, IEngineActor
    {
        /// <summary>
        /// Guards only the checking flag used by Start.
        /// </summary>
        private object syncLocker;
        /// <summary>
        /// Set while Start runs, so a concurrent second call returns at once instead of repeating
        /// the work.
        /// </summary>
        private bool checking;
        private GroupMessageTypeRoom messageRoom;
        /// <summary>
        /// Guards started and notifyPending, which NotifyGroupmates sets from event threads and
        /// EngineAction clears.
        /// </summary>
        private object stateLocker;
        private IUserManager userManager;
        private ChannelStatusInfo channelStatusInfo;
        private ChannelInfo roomState;
        private bool started;
        private bool notifyPending;
        private IGroupManager groupManager;
        private IPlatformUserManager platformUserManager;
        /// <summary>
        /// Stays false until Start; before then EngineAction does nothing.
        /// </summary>
        private bool enabled;
        private bool actionDone;
        private CircleQueue<string> notifyQueue;
        private CircleQueue<string> blobQueue;
        private int packetSpeed;

        #region Property

        public event CbGeneric<string, string, int, byte[]> BroadcastReceived;

        /// <summary>
        /// Must be called before login or disconnect events can be handled. Calling it twice
        /// subscribes the handlers twice, so each event would then be handled twice.
        /// </summary>
        public void SetUserManager(IUserManager um)
        {
            this.userManager = um;
            um.NewUserLogined += new CbGeneric<UserData>(um_NewUserLogined);
            um.UserDisconnected += new CbGeneric<UserData, DisconnectedType>(um_UserDisconnected);
        }

        public void SetMessageRoom(GroupMessageTypeRoom room)
        {
            this.messageRoom = room;
        }

        public void SetMessageHandler(ChannelStatusInfo statusInfo)
        {
            this.channelStatusInfo = statusInfo;
        }

        public ChannelInfo GetRoomState()
        {
            return this.roomState;
        }

        public void SetRoomState(ChannelInfo state)
        {
            this.roomState = state;
        }

        public bool GroupNotifyEnabled
        {
            get;
            set;
        }

        public bool GroupmateConnectedNotifyEnabled
        {
            get;
            set;
        }

        public void SetGroupManager(IGroupManager idependGpService)
        {
            this.groupManager = idependGpService;
        }

        public void SetPlatformUserManager(IPlatformUserManager um)
        {
            this.platformUserManager = um;
        }

        public bool UseGroupNotifyThread
        {
            get;
            set;
        }

        public bool BroadcastBlobListened
        {
            get;
            set;
        }

        public GroupSessionController()
        {
            this.GroupNotifyEnabled = true;
            this.GroupmateConnectedNotifyEnabled = true;
            this.UseGroupNotifyThread = true;

            this.BroadcastBlobListened = true;
            this.syncLocker = new object();
            this.stateLocker = new object();
            this.notifyQueue = new CircleQueue<string>();
            this.blobQueue = new CircleQueue<string>();
            this.packetSpeed = 100;
        }
        #endregion //Property

        /// <summary>
        /// 启动
        /// </summary>
        public void Start()
        {
            lock (this.syncLocker)
            {
                if (true == this.checking)
                {
                    return;
                }
                this.checking = true;
            }

            // Written outside the lock; only the checking flag is serialized by syncLocker.
            this.enabled = true;

            lock (this.syncLocker)
            {
                this.checking = false;
            }
        }

        private void um_UserDisconnected(UserData user, DisconnectedType disType)
        {
            #region 同步锁
            // Locks on the instance itself rather than on syncLocker or stateLocker, so it does
            // not exclude those sections.
            lock (this)
            {
                // A disconnect for a user this check rejects raises no notification.
                if (false == this.ExistUser(user.UserID))
                {
                    return;
                }
            }
            #endregion

            this.NotifyGroupmates(false, user.UserID, this.UseGroupNotifyThread);
        }

        private void um_NewUserLogined(UserData user)
        {
            this.NotifyGroupmates(true, user.UserID, this.UseGroupNotifyThread);
        }

        /// <summary>
        /// Returns false before Start so the engine sees no work. After Start, each call clears any
        /// pending notification and returns true.
        /// </summary>
        public bool EngineAction()
        {
            if (false == this.enabled)
            {
                return false;
            }

            lock (this.stateLocker)
            {
                // Only the first enabled call flips started; later calls leave it true.
                if (false == this.started)
                {
                    this.started = true;
                }

                this.notifyPending = false;
            }

            this.actionDone = true;

            return true;
        }

        private void NotifyGroupmates(bool online, string userID, bool useThread)
        {
            // The event is dropped when notifications are off or the user ID is null.
            if (false == this.GroupNotifyEnabled || null == userID)
            {
                return;
            }

            // Only logins are filtered by the second switch, so a disconnect still flags a
            // notification when connected notifications alone are off.
            if (true == online && false == this.GroupmateConnectedNotifyEnabled)
            {
                return;
            }

            lock (this.stateLocker)
            {
                this.notifyPending = true;
            }
        }

        public bool CanProcess(int messageType)
        {
            // Accepts every positive message type; zero and negative types are refused.
            return messageType > 0;
        }

        public ChannelMessage ProcessMessage(ChannelMessage message)
        {
            return null;
        }

        public void Broadcast(string groupID, int broadcastType, byte[] content, ActionTypeOnChannelIsBusy action)
        {
            if (null != this.BroadcastReceived)
            {
                // The first argument is always null here; listeners receive the group ID,
                // broadcast type and content.
                this.BroadcastReceived(null, groupID, broadcastType, content);
            }
        }

        public void BroadcastBlob(string groupID, int broadcastType, byte[] blobContent, int fragmentSize)
        {
            // When blob listening is off, the blob is dropped without raising any event.
            if (false == this.BroadcastBlobListened)
            {
                return;
            }

            // The whole blob is passed on as a single broadcast with Continue, so listeners
            // receive it in one piece.
            this.Broadcast(groupID, broadcastType, blobContent, ActionTypeOnChannelIsBusy.Continue);
        }
    }
}
