// Stand-in for a printer (a device): at the loopback address given on its command line it answers
// SNMP v1 GET on UDP 161 from a values file, with hrSystemDate from its clock unless the file
// sets it, and serves the files of a folder over HTTP on port 80 (the job accounting files).
//   UATPrinterStandIn <address> <values file> [<folder served over HTTP>]
// Values file: one "<oid> <int|string|oid|hex> <value>" a line; hex is bytes as 00:11:22.
// It prints "ready" once both ports are bound. It needs root for the ports below 1024.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal static class Program
{
    private const string HrSystemDate = "1.3.6.1.2.1.25.1.2.0";

    private static int Main(string[] args)
    {
        if (args.Length < 2 || !IPAddress.TryParse(args[0], out IPAddress address) || !IPAddress.IsLoopback(address))
        {
            Console.Error.WriteLine("usage: UATPrinterStandIn <loopback address> <values file> [<folder>]");
            return 2;
        }
        Dictionary<string, byte[]> values = ReadValues(args[1]);
        UdpClient snmp = new UdpClient(new IPEndPoint(address, 161));
        TcpListener http = new TcpListener(address, 80);
        http.Start();
        string folder = args.Length > 2 ? args[2] : null;
        new Thread(() => ServeHttp(http, folder)) { IsBackground = true }.Start();
        // One request answered before it says it is ready, so that the first real one is answered at once.
        Answer(Tlv(0x30, Concat(Integer(0x02, 0), Tlv(0x04, new byte[0]), Tlv(0xA0, Concat(Integer(0x02, 1), Integer(0x02, 0), Integer(0x02, 0),
            Tlv(0x30, Tlv(0x30, Concat(Tlv(0x06, EncodeOid(HrSystemDate)), new byte[] { 0x05, 0x00 }))))))), values);
        Console.WriteLine("ready");
        while (true)
        {
            IPEndPoint client = null;
            byte[] request = snmp.Receive(ref client);
            byte[] response = Answer(request, values);
            if (response != null)
            {
                snmp.Send(response, response.Length, client);
            }
        }
    }

    /// <summary>The values file, each value BER-encoded.</summary>
    private static Dictionary<string, byte[]> ReadValues(string file)
    {
        Dictionary<string, byte[]> values = new Dictionary<string, byte[]>();
        foreach (string line in File.ReadAllLines(file))
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 3);
            if (parts.Length < 3 || parts[0].StartsWith("#"))
            {
                continue;
            }
            switch (parts[1])
            {
                case "int": values[parts[0]] = Integer(0x02, long.Parse(parts[2])); break;
                case "string": values[parts[0]] = Tlv(0x04, Encoding.UTF8.GetBytes(parts[2])); break;
                case "oid": values[parts[0]] = Tlv(0x06, EncodeOid(parts[2])); break;
                case "hex": values[parts[0]] = Tlv(0x04, parts[2].Split(':').Select(b => Convert.ToByte(b, 16)).ToArray()); break;
                default: throw new InvalidDataException("unknown type " + parts[1]);
            }
        }
        return values;
    }

    /// <summary>The GetResponse to a GetRequest; noSuchName for the first OID it lacks.</summary>
    private static byte[] Answer(byte[] request, Dictionary<string, byte[]> values)
    {
        try
        {
            int position = 0;
            byte[] message = Read(request, ref position, out _);
            position = 0;
            byte[] version = Read(message, ref position, out _);
            // The community string is copied back into the response but never checked, so every
            // community gets an answer; a real SNMP v1 agent drops requests whose community it
            // does not know.
            byte[] community = Read(message, ref position, out _);
            byte[] pdu = Read(message, ref position, out byte pduType);
            // Only GetRequest is answered. GetNextRequest and SetRequest get no reply at all,
            // where a real SNMP v1 agent answers both.
            if (pduType != 0xA0)
            {
                return null;
            }
            position = 0;
            byte[] requestId = Read(pdu, ref position, out _);
            Read(pdu, ref position, out _);
            Read(pdu, ref position, out _);
            byte[] bindings = Read(pdu, ref position, out _);
            List<byte[]> answers = new List<byte[]>();
            int errorStatus = 0, errorIndex = 0;
            position = 0;
            while (position < bindings.Length)
            {
                byte[] binding = Read(bindings, ref position, out _);
                int inner = 0;
                byte[] oid = Read(binding, ref inner, out _);
                string name = DecodeOid(oid);
                byte[] value;
                if (!values.TryGetValue(name, out value))
                {
                    value = name == HrSystemDate ? Tlv(0x04, DateAndTime(DateTime.Now)) : null;
                }
                if (value == null && errorStatus == 0)
                {
                    errorStatus = 2;
                    errorIndex = answers.Count + 1;
                }
                // On noSuchName, a real SNMP v1 agent returns the bindings just as they came in
                // the request. This one instead fills in the values it has and puts NULL only for
                // the missing names.
                answers.Add(Tlv(0x30, Concat(Tlv(0x06, oid), value ?? new byte[] { 0x05, 0x00 })));
            }
            byte[] responsePdu = Tlv(0xA2, Concat(Tlv(0x02, requestId), Integer(0x02, errorStatus), Integer(0x02, errorIndex),
                Tlv(0x30, Concat(answers.ToArray()))));
            return Tlv(0x30, Concat(Tlv(0x02, version), Tlv(0x04, community), responsePdu));
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static byte[] DateAndTime(DateTime now)
    {
        return new[] { (byte)(now.Year >> 8), (byte)now.Year, (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second, (byte)0 };
    }

    private static void ServeHttp(TcpListener listener, string folder)
    {
        while (true)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    string path = requestLine.Length > 1 && folder != null
                        ? Path.Combine(folder, Uri.UnescapeDataString(requestLine[1].TrimStart('/'))) : null;
                    bool found = path != null && !path.Contains("..") && File.Exists(path);
                    byte[] body = found ? File.ReadAllBytes(path) : Encoding.ASCII.GetBytes("not found");
                    byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                        "\r\nContent-Length: " + body.Length + "\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
                catch (IOException)
                {
                }
            }
        }
    }

    private static byte[] Read(byte[] data, ref int position, out byte tag)
    {
        tag = data[position++];
        int length = data[position++];
        if ((length & 0x80) != 0)
        {
            int octets = length & 0x7F;
            length = 0;
            for (int i = 0; i < octets; i++)
            {
                length = (length << 8) | data[position++];
            }
        }
        byte[] content = new byte[length];
        Array.Copy(data, position, content, 0, length);
        position += length;
        return content;
    }

    private static byte[] Tlv(byte tag, byte[] content)
    {
        List<byte> result = new List<byte> { tag };
        if (content.Length < 0x80)
        {
            result.Add((byte)content.Length);
        }
        else
        {
            byte[] length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
            result.Add((byte)(0x80 | length.Length));
            result.AddRange(length);
        }
        result.AddRange(content);
        return result.ToArray();
    }

    private static byte[] Integer(byte tag, long value)
    {
        List<byte> bytes = new List<byte>();
        do
        {
            bytes.Insert(0, (byte)value);
            value >>= 8;
        }
        while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
        return Tlv(tag, bytes.ToArray());
    }

    private static byte[] EncodeOid(string text)
    {
        uint[] arcs = text.Split('.').Select(uint.Parse).ToArray();
        List<byte> bytes = new List<byte> { (byte)(arcs[0] * 40 + arcs[1]) };
        foreach (uint arc in arcs.Skip(2))
        {
            List<byte> encoded = new List<byte> { (byte)(arc & 0x7F) };
            for (uint rest = arc >> 7; rest != 0; rest >>= 7)
            {
                encoded.Insert(0, (byte)(0x80 | (rest & 0x7F)));
            }
            bytes.AddRange(encoded);
        }
        return bytes.ToArray();
    }

    private static string DecodeOid(byte[] oid)
    {
        List<ulong> arcs = new List<ulong> { (ulong)(oid[0] / 40), (ulong)(oid[0] % 40) };
        ulong arc = 0;
        for (int i = 1; i < oid.Length; i++)
        {
            arc = (arc << 7) | (ulong)(oid[i] & 0x7F);
            if ((oid[i] & 0x80) == 0)
            {
                arcs.Add(arc);
                arc = 0;
            }
        }
        return string.Join(".", arcs);
    }

    private static byte[] Concat(params byte[][] parts)
    {
        return parts.SelectMany(p => p).ToArray();
    }
}
