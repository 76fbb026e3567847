// mDNS responder for runs and tests of the Zeroconf replacement: it answers PTR queries for
// _cupola360._tcp.local. with one camera name and address.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Zeroconf
{
    static class Responder
    {
        const string service = "_cupola360._tcp.local";

        /// <summary>Usage: ZeroconfResponder.exe camera_name camera_ip [interface_address]</summary>
        static void Main(string[] args)
        {
            string name = args[0];
            IPAddress camera_ip = IPAddress.Parse(args[1]);
            IPAddress local = IPAddress.Parse(args.Length > 2 ? args[2] : "127.0.0.1");

            UdpClient socket = new UdpClient();
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Client.Bind(new IPEndPoint(IPAddress.Any, 5353));
            socket.JoinMulticastGroup(IPAddress.Parse("224.0.0.251"), local);
            Console.WriteLine("answering for {0} at {1}", name, camera_ip);

            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] query = socket.Receive(ref sender);
                List<ushort> types = new List<ushort>();
                List<string> questions;
                try
                {
                    questions = DnsMessage.ReadQuestions(query, types);
                }
                catch (IndexOutOfRangeException)
                {
                    continue;
                }
                int asked = questions.FindIndex(q => DnsMessage.Normalize(q) == service);
                if (asked < 0 || types[asked] != DnsRecord.TypePTR || (query[2] & 0x80) != 0)
                {
                    continue;
                }
                byte[] answer = Answer(name, camera_ip);
                // a query from a port other than 5353 gets its answer by unicast
                socket.Send(answer, answer.Length, sender.Port == 5353 ? new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353) : sender);
            }
        }

        static byte[] Answer(string name, IPAddress camera_ip)
        {
            string instance = name + "." + service;
            string host = name.Replace(' ', '-') + ".local";
            List<byte> message = DnsMessage.Header(0x8400, 0, 3);

            List<byte> rdata = new List<byte>();
            DnsMessage.WriteName(rdata, instance);
            Record(message, service, DnsRecord.TypePTR, rdata);

            rdata = new List<byte>();
            DnsMessage.WriteUInt16(rdata, 0);
            DnsMessage.WriteUInt16(rdata, 0);
            // The SRV record always gives priority 0, weight 0 and port 80, whatever camera name
            // it is started with.
            DnsMessage.WriteUInt16(rdata, 80);
            DnsMessage.WriteName(rdata, host);
            Record(message, instance, DnsRecord.TypeSRV, rdata);

            Record(message, host, DnsRecord.TypeA, new List<byte>(camera_ip.GetAddressBytes()));
            return message.ToArray();
        }

        static void Record(List<byte> message, string name, ushort type, List<byte> rdata)
        {
            DnsMessage.WriteName(message, name);
            DnsMessage.WriteUInt16(message, type);
            DnsMessage.WriteUInt16(message, 1);
            DnsMessage.WriteUInt16(message, 0);
            DnsMessage.WriteUInt16(message, 120);
            DnsMessage.WriteUInt16(message, rdata.Count);
            message.AddRange(rdata);
        }
    }
}
