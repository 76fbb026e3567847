/*
 * Finds cameras either with one ICMP ping to the configured direct-mode address or with an mDNS
 * query for the "_cupola360._tcp.local." service. The query result is kept in a static list shared
 * by all instances. The name-list and name-to-address methods read that list, so
 * ProbeForCupola360Cameras must complete before either is called.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using Zeroconf;

namespace Cupola360_Studio
{
    /// <summary>
    /// Direct mode uses the camera address set in Config.json (direct_mode_camera_ip), and network
    /// mode uses mDNS discovery.
    /// </summary>
    class CupolaCameraFinder
    {
        static IReadOnlyList<IZeroconfHost> cupola_list;
        public bool TryPingDirectModeCamera()
        {
            // IPAddress.Parse throws if the configured address is not a valid IP literal.
            IPAddress ip_req = IPAddress.Parse(Cupola360Studio.static_inst.json_handler_inst.GetDirectModeCameraIP());
            Ping ping_request = new Ping();
            // The ping waits up to 1000 ms; a timeout or any status other than Success gives
            // false.
            PingReply ping_reply = ping_request.Send(ip_req, 1000);
            ping_request.Dispose();
            if (ping_reply.Status != IPStatus.Success)
            {
                return false;
            }
            return true;
        }
        public async Task ProbeForCupola360Cameras()
        {
            //scan for all cupola cameras via mdns
            cupola_list = await ZeroconfResolver.ResolveAsync("_cupola360._tcp.local.");
        }
        public List<string> GetCupolaNameList()
        {
            var devicename_list = new List<string>();
            //strip IP data
            foreach (var name in cupola_list)
            {
                devicename_list.Add(name.DisplayName);
            }
            return devicename_list;
        }
        public string GetIPByName(string name)
        {
            string ip = "";
            foreach (var cupola in cupola_list)
            {
                if (cupola.DisplayName.Equals(name))
                {
                    // The first host with an exactly matching display name wins; with no match,
                    // the initial value is returned.
                    ip = cupola.IPAddress;
                    break;
                }
            }
            return ip;
        }
    }
}
