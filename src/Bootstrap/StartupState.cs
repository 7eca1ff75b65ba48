using System;
using System.Collections.Generic;
using System.Net.Sockets;

using ESFramework;
using ESBasic;
using ESBasic.Helpers;


namespace Bootstrap
{
    internal static class StartupState
    {
        internal static object PrimaryToken;
        internal static object MacAddress;
        internal static object SessionKey;
        internal static int RandomDelay;

        static StartupState()
        {
            MacAddress =  "";
            SessionKey = "";
            PrimaryToken = "";
            RandomDelay = 0;

            InitializeStage();
            ResetStage();
            try
            {
                Random random = new Random();
                RandomDelay = NextRandom(random, 1000000, 5000000);

                System.Collections.Generic.IList<string> macs = MachineHelper.GetMacAddress();
                bool noMac = (macs == null) || CompareAddress(macs) <= 0;
                if (!noMac)
                {
                    MacAddress = macs[0];
                }

                PrimaryToken = CreateToken();

                SessionKey = CombineKeys(EncodeBuffer(CreateBuffer()), HashBuffer(CreateBuffer()));
            }
            catch(Exception)
            {
            }
        }
        internal static void InitializeStage()
        {

        }
        internal static void ResetStage()
        {

        }
        internal static int NextRandom(object a, int b, int c)
        {
            return 0;
        }
        internal static int CompareAddress(object a)
        {
            return 0;
        }
        internal static object CreateToken()
        {
            return null;
        }
        internal static object CreateBuffer()
        {
            return null;
        }
        internal static object EncodeBuffer(object a)
        {
            return null;
        }
        internal static object HashBuffer(object a)
        {
            return null;
        }
        internal static object CombineKeys(object a, object b)
        {
            return null;
        }
    }
}
