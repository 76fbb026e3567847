// Replacement for the Zeroconf package, which the registry does not serve: real mDNS browsing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Zeroconf
{
    /// <summary>
    /// The library's IZeroconfHost also has Id, IPAddresses and Services; this stub exposes only
    /// DisplayName and IPAddress.
    /// </summary>
    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
    }

    class ZeroconfHost : IZeroconfHost
    {
        public string DisplayName { get; set; }
        public string IPAddress { get; set; }
    }

    public static class ZeroconfResolver
    {
        static readonly IPEndPoint multicast_group = new IPEndPoint(System.Net.IPAddress.Parse("224.0.0.251"), 5353);
        /// <summary>
        /// Fixed here; the library's ResolveAsync takes the scan time as an optional argument.
        /// </summary>
        const int scan_time_ms = 3000;

        /// <summary>
        /// Sends one PTR query for the service type from the ZEROCONF_LOCAL_ADDRESS setting
        /// (127.0.0.1 when unset), collects answers for a few seconds and joins PTR, SRV and A
        /// records into hosts named by their instance label.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol)
        {
            // This stub sends from the one address in ZEROCONF_LOCAL_ADDRESS, while the library
            // sends on every usable network interface by default.
            IPAddress local = System.Net.IPAddress.Parse(Environment.GetEnvironmentVariable("ZEROCONF_LOCAL_ADDRESS") ?? "127.0.0.1");
            List<DnsRecord> records = new List<DnsRecord>();
            using (UdpClient client = new UdpClient(new IPEndPoint(local, 0)))
            {
                client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
                byte[] query = DnsMessage.Query(protocol);
                await client.SendAsync(query, query.Length, multicast_group);

                DateTime deadline = DateTime.Now.AddMilliseconds(scan_time_ms);
                Task<UdpReceiveResult> receive = client.ReceiveAsync();
                while (DateTime.Now < deadline)
                {
                    Task timeout = Task.Delay(deadline - DateTime.Now);
                    if (await Task.WhenAny(receive, timeout) != receive)
                    {
                        break;
                    }
                    try
                    {
                        records.AddRange(DnsMessage.ReadRecords(receive.Result.Buffer));
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // a truncated packet is dropped
                    }
                    receive = client.ReceiveAsync();
                }
            }

            string service = DnsMessage.Normalize(protocol);
            List<IZeroconfHost> hosts = new List<IZeroconfHost>();
            foreach (DnsRecord ptr in records.Where(r => r.Type == DnsRecord.TypePTR && DnsMessage.Normalize(r.Name) == service))
            {
                string instance = DnsMessage.Normalize(ptr.Data);
                DnsRecord srv = records.FirstOrDefault(r => r.Type == DnsRecord.TypeSRV && DnsMessage.Normalize(r.Name) == instance);
                DnsRecord a = srv == null ? null : records.FirstOrDefault(r => r.Type == DnsRecord.TypeA && DnsMessage.Normalize(r.Name) == DnsMessage.Normalize(srv.Data));
                string name = ptr.Data.EndsWith("." + protocol.TrimEnd('.'), StringComparison.OrdinalIgnoreCase) ? ptr.Data.Substring(0, ptr.Data.Length - protocol.TrimEnd('.').Length - 1) : ptr.Data;
                if (a != null && !hosts.Any(h => h.DisplayName == name))
                {
                    hosts.Add(new ZeroconfHost { DisplayName = name, IPAddress = a.Data });
                }
            }
            return hosts;
        }
    }
}
