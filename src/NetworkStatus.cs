/*
 * Decides once whether the machine has a working network connection and exposes the answer as a
 * read-only flag. The check runs in the static constructor on first use and is never refreshed, so
 * a later change in connectivity is not reflected.
 */
using System.Net.NetworkInformation;

namespace TeltaDex
{
    public static class NetworkStatus
    {
        static NetworkStatus()
        {
            IsAvailable = IsNetworkAvailable();
        }

        public static bool IsAvailable { get; private set; }

        private static bool IsNetworkAvailable()
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface ni in interfaces)
                {
                    // Tunnel and loopback adapters can be Up without reaching a real network, so
                    // they are skipped.
                    if ((ni.OperationalStatus == OperationalStatus.Up) &&
                        (ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel) &&
                        (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                    {
                        IPv4InterfaceStatistics stats = ni.GetIPv4Statistics();

                        // Both counters must be non-zero, so an adapter that has only received or
                        // only sent traffic does not count.
                        if (stats.BytesReceived > 0 && stats.BytesSent > 0)
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
