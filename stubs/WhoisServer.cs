// Stand-in for the whois server whois.cymru.com (port 43) that Form1.GetAsnInfo asks, for runs
// without internet (stubs/offline.sh starts it). For each connection it reads the one query line
// (" -v <ip>") and answers with the header line and then, for the longest prefix in the table
// that holds the address, "AS | IP | BGP Prefix | CC | Registry | Allocated | AS Name"; for an
// address in no prefix it sends the header alone.
// Usage: mono WhoisServer.exe <prefix table> <listen address> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

static class WhoisServer
{
    const string Header = "AS      | IP               | BGP Prefix          | CC | Registry | Allocated  | AS Name";

    static void Main(string[] args)
    {
        // Table rows: BGP Prefix | AS | CC | Registry | Allocated | AS Name
        var table = File.ReadAllLines(args[0])
            .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
            .Select(line => line.Split('|').Select(part => part.Trim()).ToArray())
            .ToList();
        var listener = new TcpListener(IPAddress.Parse(args[1]), int.Parse(args[2]));
        listener.Start();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            Task.Run(() => Answer(client, table));
        }
    }

    static void Answer(TcpClient client, List<string[]> table)
    {
        using (client)
        using (var stream = client.GetStream())
        using (var reader = new StreamReader(stream))
        using (var writer = new StreamWriter(stream) { NewLine = "\n" })
        {
            var words = (reader.ReadLine() ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            writer.WriteLine(Header);
            IPAddress ip;
            if (words.Length == 0 || !IPAddress.TryParse(words.Last(), out ip))
                return;
            var row = table.Where(r => Holds(r[0], ip)).OrderByDescending(r => PrefixLength(r[0])).FirstOrDefault();
            if (row != null)
                writer.WriteLine($"{row[1],-7} | {ip,-16} | {row[0],-19} | {row[2]} | {row[3],-8} | {row[4],-10} | {row[5]}");
        }
    }

    static int PrefixLength(string prefix) => int.Parse(prefix.Split('/')[1]);

    // True when the first PrefixLength bits of the address equal those of the prefix.
    static bool Holds(string prefix, IPAddress ip)
    {
        var network = IPAddress.Parse(prefix.Split('/')[0]).GetAddressBytes();
        var address = ip.GetAddressBytes();
        if (network.Length != address.Length)
            return false;
        for (int bit = 0; bit < PrefixLength(prefix); bit++)
        {
            int mask = 0x80 >> (bit % 8);
            if ((network[bit / 8] & mask) != (address[bit / 8] & mask))
                return false;
        }
        return true;
    }
}
