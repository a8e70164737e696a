namespace iMX.Properties
{
    /// <summary>
    /// Settings of the iMX library: the cloud relays that Core's cloud mode connects to. The hosts
    /// are tried in order, separated by ';'.
    /// </summary>
    public sealed class Settings
    {
        static readonly Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        public string CloudRelayHosts { get; set; } = "relay1.example;relay2.example";

        public int CloudRelayPort { get; set; } = 1007;
    }
}
