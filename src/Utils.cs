using System.Net.NetworkInformation;

namespace RalleRa
{
    public class StatusInfo
    {
        /// <summary>
        /// 사용 가능한 작업 쓰레드 수
        /// </summary>
        public int AvailableWorkingThreads { get; set; }

        /// <summary>
        /// 사용 가능한 IOCP쓰레드 수
        /// </summary>
        public int AvailableCompletionPortThreads { get; set; }

        /// <summary>
        /// 최대 IOCP쓰레드 수
        /// </summary>
        public int MaxCompletionPortThreads { get; set; }

        /// <summary>
        /// 최대 작업 쓰레드 수
        /// </summary>
        public int MaxWorkingThreads { get; set; }

        /// <summary>
        /// 전체 쓰레드 수
        /// </summary>
        public int TotalThreadCount { get; set; }

        /// <summary>
        /// CPU 사용율
        /// </summary>
        public float CpuUsage { get; set; }

        /// <summary>
        /// 메모리 사용량
        /// </summary>
        public long MemoryUsage { get; set; }
    }

    public class NetworkAdapter
    {
        public string Name { get; set; }
        /// <summary>
        /// Stored as the numeric value of the NetworkInterfaceType enum.
        /// </summary>
        public int NetworkInterfaceType { get; set; }
        /// <summary>
        /// The speed is in bits per second, as NetworkInterface reports it; it can be -1 or 0 for
        /// some adapters.
        /// </summary>
        public long Speed { get; set; }
        public string PhysicalAddress { get; set; }
        public string[] dnsIPs { get; set; }


        public NetworkAdapter(NetworkInterface adapter)
        {
            this.Name = adapter.Name;
            this.NetworkInterfaceType = (int)adapter.NetworkInterfaceType;
            this.Speed = adapter.Speed;
            // Hex digits with no separators, and empty when the adapter has no hardware address.
            this.PhysicalAddress = adapter.GetPhysicalAddress().ToString();
            var dnsAddresses = adapter.GetIPProperties().DnsAddresses;
            // An adapter with no DNS servers gets an empty array, never null.
            this.dnsIPs = new string[dnsAddresses.Count];
            if (dnsAddresses.Count > 0)
            {
                int idx = 0;
                foreach (var dns in dnsAddresses)
                {
                    this.dnsIPs[idx] = dns.ToString();
                    idx++;
                }
            }
        }

        public string GetSpeed()
        {
            return StringExtension.GetSpeed(this.Speed);
        }
    }
}
