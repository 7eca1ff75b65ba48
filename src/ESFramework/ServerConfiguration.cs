/*
 * Holds a server's IP, port, identifier and name as a serializable record, filled either through
 * the three-argument constructor or by setting properties after the empty one. ServerName is set
 * by neither constructor.
 */
using System;

namespace ESFramework
{
    [Serializable]
    public class ServerConfiguration
    {
        public ServerConfiguration()
        {
        }



        public ServerConfiguration(string _ip, int _port, string _serverID)
        {
            this.IP = _ip;
            this.Port = _port;
            this.ServerID = _serverID;
        }



        public string IP
        {
            get;set;
        }



        public int Port
        {
            get;set;
        }

        /// <summary>
        /// used for identifing a server.
        /// </summary>
        public string ServerID
        {
            get;set;
        }


        /// <summary>
        /// the server's name.
        /// </summary>
        public string ServerName
        {
            get;
            set;
        }



        public override string ToString()
        {
            // Concatenation treats null as empty, so an unset ServerName gives text that starts
            // with a colon.
            return this.ServerName + ":" + this.IP + ":" + this.Port;
        }
    }
}
