// Replacement for the Zeroconf package, which the registry does not serve: DNS message coding.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Zeroconf
{
    /// <summary>One resource record; Data is the PTR/SRV target name or the A address.</summary>
    class DnsRecord
    {
        public const ushort TypeA = 1, TypePTR = 12, TypeSRV = 33;
        public string Name;
        public ushort Type;
        public string Data;
        public ushort Port;
    }

    static class DnsMessage
    {
        public static string Normalize(string name)
        {
            return name.TrimEnd('.').ToLowerInvariant();
        }

        public static void WriteName(List<byte> message, string name)
        {
            foreach (string label in name.TrimEnd('.').Split('.'))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(label);
                message.Add((byte)bytes.Length);
                message.AddRange(bytes);
            }
            message.Add(0);
        }

        public static void WriteUInt16(List<byte> message, int value)
        {
            message.Add((byte)(value >> 8));
            message.Add((byte)value);
        }

        /// <summary>A message with a 12-byte header: id 0, the flags and the four section counts.</summary>
        public static List<byte> Header(int flags, int questions, int answers)
        {
            List<byte> message = new List<byte>();
            foreach (int value in new[] { 0, flags, questions, answers, 0, 0 })
            {
                WriteUInt16(message, value);
            }
            return message;
        }

        /// <summary>A PTR question for the service type, asking for a unicast answer.</summary>
        public static byte[] Query(string protocol)
        {
            List<byte> message = Header(0, 1, 0);
            WriteName(message, protocol);
            WriteUInt16(message, DnsRecord.TypePTR);
            WriteUInt16(message, 0x8001);
            return message.ToArray();
        }

        static int ReadUInt16(byte[] data, int offset)
        {
            return (data[offset] << 8) | data[offset + 1];
        }

        /// <summary>Reads a name at offset, following compression pointers; offset moves past it.</summary>
        public static string ReadName(byte[] data, ref int offset)
        {
            List<string> labels = new List<string>();
            int position = offset;
            bool jumped = false;
            for (int hops = 0; hops < 64; hops++)
            {
                int length = data[position];
                if (length == 0)
                {
                    position++;
                    break;
                }
                if ((length & 0xC0) == 0xC0)
                {
                    if (!jumped)
                    {
                        offset = position + 2;
                    }
                    jumped = true;
                    position = ((length & 0x3F) << 8) | data[position + 1];
                    continue;
                }
                labels.Add(Encoding.UTF8.GetString(data, position + 1, length));
                position += length + 1;
            }
            if (!jumped)
            {
                offset = position;
            }
            return string.Join(".", labels);
        }

        /// <summary>The question names of a message.</summary>
        public static List<string> ReadQuestions(byte[] data, List<ushort> types)
        {
            List<string> names = new List<string>();
            int offset = 12;
            for (int i = 0; i < ReadUInt16(data, 4); i++)
            {
                names.Add(ReadName(data, ref offset));
                types.Add((ushort)ReadUInt16(data, offset));
                offset += 4;
            }
            return names;
        }

        /// <summary>The PTR, SRV and A records of every answer section; other types are skipped.</summary>
        public static List<DnsRecord> ReadRecords(byte[] data)
        {
            // Only PTR, SRV and A records are kept here; the Zeroconf library also reads TXT
            // records into each service's properties, which this stub drops.
            List<DnsRecord> records = new List<DnsRecord>();
            int offset = 12;
            int questions = ReadUInt16(data, 4);
            int count = ReadUInt16(data, 6) + ReadUInt16(data, 8) + ReadUInt16(data, 10);
            for (int i = 0; i < questions; i++)
            {
                ReadName(data, ref offset);
                offset += 4;
            }
            for (int i = 0; i < count; i++)
            {
                DnsRecord record = new DnsRecord { Name = ReadName(data, ref offset), Type = (ushort)ReadUInt16(data, offset) };
                int length = ReadUInt16(data, offset + 8);
                int rdata = offset + 10;
                offset = rdata + length;
                if (record.Type == DnsRecord.TypePTR)
                {
                    record.Data = ReadName(data, ref rdata);
                }
                else if (record.Type == DnsRecord.TypeSRV)
                {
                    record.Port = (ushort)ReadUInt16(data, rdata + 4);
                    rdata += 6;
                    record.Data = ReadName(data, ref rdata);
                }
                else if (record.Type == DnsRecord.TypeA && length == 4)
                {
                    record.Data = new IPAddress(new[] { data[rdata], data[rdata + 1], data[rdata + 2], data[rdata + 3] }).ToString();
                }
                else
                {
                    continue;
                }
                records.Add(record);
            }
            return records;
        }
    }
}
