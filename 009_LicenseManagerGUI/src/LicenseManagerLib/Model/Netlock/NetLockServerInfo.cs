namespace LicenseManagerLib.Model.Netlock
{
    /// <summary>
    /// A NetLock licence server: its address or, when it was given by name, its host name, and its port.
    /// </summary>
    public class NetLockServerInfo
    {
        public string HostAddress { get; set; } = "";
        public string HostName { get; set; } = "";
        public int Port { get; set; }

        public NetLockServerInfo()
        {
        }

        public NetLockServerInfo(string hostAddress, int port) : this(hostAddress, "", port)
        {
        }

        public NetLockServerInfo(string hostAddress, string hostName, int port)
        {
            HostAddress = hostAddress;
            HostName = hostName;
            Port = port;
        }
    }
}
