/*
 * Checks a host's TLS certificate from a Windows Forms window and writes a colored report into the
 * result box. The check button normalizes the typed domain. CheckSslCertificateAsync then connects
 * to port 443 and prints the certificate's subject, issuer, validity, alternative names and issuer
 * chain. After that come the domain's CAA records and the host's IPv4 address, reverse name and AS
 * data. Every report line goes through AppendTextRich, and any exception along that path reaches
 * btnCheck_Click, which appends its message after the part of the report already written.
 */
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DnsClient;
using System.Net;
using DnsClient.Protocol;
using System.Formats.Asn1;
using System.Diagnostics;

namespace Code_check_SSL
{
    public partial class Form1 : Form
    {
        public Form1()
        {         // Inicializuj komponenty před přidáním event handleru.
            InitializeComponent();
            // Přidej event handler pro LinkClicked.
            txtResult.LinkClicked += new LinkClickedEventHandler(TxtResult_LinkClicked);

        }

        // Pouze výchozí odkaz pro načítání formuláře
        private void Form1_Load(object sender, EventArgs e)
        {
        }
        private void btnExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        private void txtDomain_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the domain box replaces its whole content with the clipboard text;
            // without text on the clipboard the box is left as it is.
            if (Clipboard.ContainsText())
            {
                this.txtDomain.Text = Clipboard.GetText();
            }
        }

        // Kontrola SSL
        private async void btnCheck_Click(object sender, EventArgs e)
        {
            // Clearing first keeps a new report or error from following an earlier one.
            txtResult.Clear();

            // Input that can't be reduced to a host name stops here with TryNormalizeDomain's
            // message, and no connection is attempted.
            if (!TryNormalizeDomain(txtDomain.Text, out string domain, out string error))
            {
                txtResult.Text = error;
                return;
            }
            txtResult.AppendText($"Domain: {domain}\n\n");
            // Time-outs, connect and handshake errors, and a failed address lookup in
            // PrintServerInfo all land in this catch.
            try
            {
                await CheckSslCertificateAsync(domain);
            }
            catch (Exception ex)
            {
                txtResult.AppendText("Chyba: " + ex.Message);
            }
        }
        private bool TryNormalizeDomain(string input, out string domain, out string error)
        {
            domain = string.Empty;
            error = string.Empty;

            if (string.IsNullOrWhiteSpace(input))
            {
                error = "Doména není vyplněna.";
                return false;
            }

            input = input.Trim();

            // Pokud je zadána celá URL, odstraň protokol
            if (input.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                input = input.Substring(8);
            else if (input.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                input = input.Substring(7);

            // Ořízni možné cesty za doménou (např. /login)
            int slashIndex = input.IndexOf('/');
            if (slashIndex > -1)
                input = input.Substring(0, slashIndex);

            // Odstraň wildcard prefix, pokud existuje (je to validní pro certifikát, ale ne pro connect)
            if (input.StartsWith("*."))
                input = input.Substring(2);

            // Ověř, že je to validní doménové jméno
            var uriHostType = Uri.CheckHostName(input);
            if (!uriHostType.Equals(UriHostNameType.Dns))
            {
                error = "Neplatný tvar domény.";
                return false;
            }

            domain = input;
            return true;
        }
        /// <summary>
        /// Connects to port 443, runs the TLS handshake and prints the report sections in a fixed
        /// order. Each of the two network steps is raced against its own 5000 ms Task.Delay, and
        /// losing the race throws a TimeoutException to btnCheck_Click. The TcpClient and SslStream
        /// are disposed when the method leaves, also on those exceptions.
        /// </summary>
        private async Task CheckSslCertificateAsync(string domain)
        {
            using (TcpClient client = new TcpClient())
            {
                var connectTask = client.ConnectAsync(domain, 443);
                var timeoutTask = Task.Delay(5000);
                if (await Task.WhenAny(connectTask, timeoutTask) != connectTask)
                {
                    throw new TimeoutException("Vypršel čas připojení k serveru.");
                }
                // A failed connect throws its own error here, such as an unknown host or a refused
                // connection.
                await connectTask;

                // Passing false for leaveInnerStreamOpen makes disposing the SslStream also close
                // the network stream.
                using (SslStream sslStream = new SslStream(
                    client.GetStream(),
                    false,
                    (sender, cert, chain, errors) => true //忽略证书验证错误
                ))
                {
                    // The domain is the target host, so it is also sent as the SNI name and the
                    // server can present the certificate for that host.
                    var authTask = sslStream.AuthenticateAsClientAsync(domain);
                    if (await Task.WhenAny(authTask, Task.Delay(5000)) != authTask)
                    {
                        throw new TimeoutException("Vypršel čas SSL handshaku.");
                    }

                    X509Certificate2 cert = new X509Certificate2(sslStream.RemoteCertificate);

                    AppendTextRich("SSL certificate:\n", Color.Black);

                    PrintSubjectInfo(cert);

                    AppendTextRich("\n", Color.Black);

                    AppendTextRich($"Issuer: {cert.Issuer}\n", Color.Black);
                    AppendTextRich($"Serial Number: {cert.SerialNumber}\n", Color.Black);
                    AppendTextRich($"Signature Algorithm: {cert.SignatureAlgorithm.FriendlyName}\n\n", Color.Black);


                    // Platnost
                    DateTime notBefore = cert.NotBefore;
                    DateTime notAfter = cert.NotAfter;
                    AppendTextRich($"Valid FROM: {notBefore}\n", Color.Black);

                    // TimeSpan.Days truncates toward zero: 30 days and 20 hours left gives 30 and
                    // WARNING, while a certificate that ended 10 hours ago gives 0 but is marked
                    // EXPIRED by the date comparison, which is tested first.
                    var daysLeft = (notAfter - DateTime.Now).Days;
                    string status;
                    Color statusColor;

                    if (notAfter < DateTime.Now)
                    {
                        status = "EXPIRED";
                        statusColor = Color.Red;
                    }
                    else if (daysLeft <= 30)
                    {
                        status = "WARNING";
                        statusColor = Color.OrangeRed;
                    }
                    else
                    {
                        status = "OK";
                        statusColor = Color.Green;
                    }

                    AppendTextRich($"Valid TO: {notAfter} ({daysLeft} days) \nStatus: {status}\n\n", statusColor);

                    // Alternativní jména
                    List<string> sanList = GetSubjectAlternativeNames(cert);
                    if (sanList.Any())
                    {
                        AppendTextRich("Alternative names:\n", Color.Black);
                        foreach (var san in sanList)
                        {
                            AppendTextRich(san + "\n", Color.Black);
                        }
                    }

                    PrintCertificateChainCa(cert);

                    await PrintCaaRecordsAsync(domain);

                    PrintServerInfo(domain);
                }
            }
        }
        /// <summary>
        /// Returns the DNS names from the SAN extension in the order they stand there; the list
        /// is empty when there are none.
        /// </summary>
        private List<string> GetSubjectAlternativeNames(X509Certificate2 cert)
        {
            List<string> sanList = new List<string>();
            foreach (X509Extension extension in cert.Extensions)
            {
                // The extension is found by its OID and read from its DER data, since Windows
                // gives its name and text in the display language; non-DNS entries such as IP
                // addresses are skipped below.
                if (extension.Oid.Value == "2.5.29.17")
                {
                    var names = new AsnReader(extension.RawData, AsnEncodingRules.DER).ReadSequence();
                    // In the RFC 5280 GeneralName choice a dNSName is context-specific tag 2 over
                    // an IA5String, so that tag is given when reading it.
                    var dnsName = new Asn1Tag(TagClass.ContextSpecific, 2);
                    while (names.HasData)
                    {
                        if (names.PeekTag().HasSameClassAndValue(dnsName))
                        {
                            sanList.Add(names.ReadCharacterString(UniversalTagNumber.IA5String, dnsName));
                        }
                        else
                        {
                            // Skipping the whole encoded entry keeps the reader aligned on the
                            // next name.
                            names.ReadEncodedValue();
                        }
                    }
                }
            }
            return sanList;
        }
        /// <summary>
        /// Splits the subject at commas and each part at its first equals sign, so "CN=a.example,
        /// O=Org" yields CN and O. Keys match case-insensitively, a repeated key keeps its last
        /// value, and a part without "=" is dropped.
        /// </summary>
        private Dictionary<string, string> ParseSubject(X509Certificate2 cert)
        {
            var subjectDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var parts = cert.Subject.Split(',');

            foreach (var part in parts)
            {
                var kv = part.Split(new[] { '=' }, 2);
                if (kv.Length == 2)
                {
                    string key = kv[0].Trim();
                    string value = kv[1].Trim();
                    subjectDict[key] = value;
                }
            }

            return subjectDict;
        }
        /// <summary>
        /// Prints at most five attributes in the fixed order CN, O, OU, L, C, skipping those the
        /// subject lacks.
        /// </summary>
        private void PrintSubjectInfo(X509Certificate2 cert)
        {
            var subjectDict = ParseSubject(cert);

            if (subjectDict.ContainsKey("CN"))
                AppendTextRich($"(CN): {subjectDict["CN"]}\n", Color.Black);
            if (subjectDict.ContainsKey("O"))
                AppendTextRich($"(O): {subjectDict["O"]}\n", Color.Black);
            if (subjectDict.ContainsKey("OU"))
                AppendTextRich($"(OU): {subjectDict["OU"]}\n", Color.Black);
            if (subjectDict.ContainsKey("L"))
                AppendTextRich($"(L): {subjectDict["L"]}\n", Color.Black);
            if (subjectDict.ContainsKey("C"))
                AppendTextRich($"(C): {subjectDict["C"]}\n", Color.Black);
        }
        /// <summary>
        /// Builds the chain without revocation checks and returns the simple names of the
        /// certificates above the leaf, from its issuer upward. When Build reports the chain as not
        /// valid, for example with an unknown root, the list is empty even if elements were found.
        /// </summary>
        private List<string> GetCertificateChainCaNames(X509Certificate2 leafCert)
        {
            List<string> chainInfo = new List<string>();

            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

            bool isChainValid = chain.Build(leafCert);
            if (!isChainValid)
            {
                return chainInfo; // Vrací prázdný seznam pokud řetěz nelze sestavit
            }

            // Element 0 is the leaf itself, so counting starts at 1.
            for (int i = 1; i < chain.ChainElements.Count; i++)
            {
                string name = chain.ChainElements[i].Certificate.GetNameInfo(X509NameType.SimpleName, false);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    chainInfo.Add(name);
                }
            }

            return chainInfo;
        }
        /// <summary>
        /// An empty list, from a failed build or a chain holding only the leaf, is shown in red as
        /// not available.
        /// </summary>
        private void PrintCertificateChainCa(X509Certificate2 cert)
        {
            List<string> caNames = GetCertificateChainCaNames(cert);

            if (caNames.Count == 0)
            {
                AppendTextRich("Certificate chain: not available\n", Color.Red);
                return;
            }

            AppendTextRich("Certificate chain (Root → Leaf CA):\n", Color.Black);
            foreach (var name in caNames)
            {
                AppendTextRich(" - " + name + "\n", Color.Black);
            }
        }
        // Pomocná metoda pro barevný výstup do RichTextBox
        private void AppendTextRich(string text, Color color)
        {
            // A zero-length selection at the end with a color set makes AppendText insert in that
            // color; resetting it afterwards keeps later plain AppendText calls in the default
            // color.
            txtResult.SelectionStart = txtResult.TextLength;
            txtResult.SelectionLength = 0;
            txtResult.SelectionColor = color;
            txtResult.AppendText(text);
            txtResult.SelectionColor = txtResult.ForeColor;
        }

        
        private void btnAbout_Click(object sender, EventArgs e)
        {
            txtResult.Clear();
            this.txtResult.AppendText($"This tool was created by Northbeam Software Ltd.\n");
            this.txtResult.AppendText($"We have been offering SSL certificates to our customers since 2017.\n\n");
            this.txtResult.AppendText("Don't forget to visit our project https://DorteLor.com.\n");
            this.txtResult.AppendText("The best offer of SSL certificates and CODE certificates for developers!\n");
        }
        // Handler pro otevření odkazu ve výchozím prohlížeči.
        private void TxtResult_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Only absolute http and https links are opened; anything else clicked in the box is
            // ignored.
            if (!Uri.TryCreate(e.LinkText, UriKind.Absolute, out Uri uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return;

            // Mono on Linux does not pass a URL on to xdg-open itself, so it is named there.
            bool unix = Environment.OSVersion.Platform == PlatformID.Unix;
            Process.Start(new ProcessStartInfo
            {
                FileName = unix ? "xdg-open" : e.LinkText,
                Arguments = unix ? e.LinkText : "",
                UseShellExecute = true
            });
        }
        private void btnCopy_Click(object sender, EventArgs e)
        {
            // An empty or whitespace-only box copies nothing, leaving the clipboard unchanged.
            if (!string.IsNullOrWhiteSpace(txtResult.Text))
                Clipboard.SetText(txtResult.Text);
        }
        private async Task<List<string>> GetCaaRecordsAsync(string domain)
        {
            List<string> result = new List<string>();

            try
            {
                var lookup = new LookupClient();
                // The records of the nearest name, going up from the domain towards the root, apply
                // to it (RFC 8659).
                var labels = domain.Split('.');
                for (int i = 0; i < labels.Length && result.Count == 0; i++)
                {
                    var caaResponse = await lookup.QueryAsync(string.Join(".", labels, i, labels.Length - i), QueryType.CAA);

                    var caaRecords = caaResponse.Answers.CaaRecords();

                    foreach (var record in caaRecords)
                    {
                        result.Add($"{record.Flags} {record.Tag} \"{record.Value}\"");
                    }
                }
            }
            catch
            {
                // Chyba dotazu → null, aby se nezaměnila za doménu bez CAA záznamů
                return null;
            }

            return result;
        }
        /// <summary>
        /// Keeps three outcomes apart: null means the lookup failed, an empty list means no
        /// records, otherwise each record is listed.
        /// </summary>
        private async Task PrintCaaRecordsAsync(string domain)
        {
            AppendTextRich("\nCAA records:\n", Color.Black);

            var caaRecords = await GetCaaRecordsAsync(domain);

            if (caaRecords == null)
            {
                AppendTextRich(" - not available (lookup failed)\n", Color.Red);
                return;
            }

            if (caaRecords.Count == 0)
            {
                AppendTextRich(" - none (any CA allowed)\n", Color.Gray);
                return;
            }

            foreach (var record in caaRecords)
            {
                AppendTextRich(" - " + record + "\n", Color.Black);
            }
        }
        /// <summary>
        /// GetIpAddress throws on an unresolvable name, which is not caught here and ends in
        /// btnCheck_Click's message; a name with only IPv6 addresses gives null and the red line
        /// below.
        /// </summary>
        private void PrintServerInfo(string domain)
        {
            AppendTextRich("\nServer / Hosting info:\n", Color.Black);

            IPAddress ip = GetIpAddress(domain);
            if (ip == null)
            {
                AppendTextRich("IP address: not found\n", Color.Red);
                return;
            }

            AppendTextRich($"IP address: {ip}\n", Color.Black);

            // Reverse DNS
            string reverse = GetReverseDns(ip);
            // A failed reverse lookup returns an empty string, so this line is just left out.
            if (!string.IsNullOrWhiteSpace(reverse))
                AppendTextRich($"Reverse DNS: {reverse}\n", Color.Black);

            // ASN + ISP + Country
            var asnInfo = GetAsnInfo(ip);
            if (asnInfo != null)
            {
                AppendTextRich($"ASN: {asnInfo.AsNumber}\n", Color.Black);
                AppendTextRich($"ISP / AS name: {asnInfo.AsName}\n", Color.Black);
                AppendTextRich($"Country: {asnInfo.Country}\n", Color.Black);
            }
            else
            {
                AppendTextRich("ASN info: not available\n", Color.OrangeRed);
            }
        }
        /// <summary>
        /// Sends " -v &lt;ip&gt;" to the whois server on port 43 and reads two lines: a header,
        /// skipped, and one pipe-separated data row. Fields 0, 3 and 6 become AS number, country
        /// code and AS name, and a shorter row leaves the missing ones empty. A network error or an
        /// empty row returns null.
        /// </summary>
        private AsnInfo GetAsnInfo(IPAddress ip)
        {
            try
            {
                using var client = new TcpClient("whois.cymru.com", 43);
                using var stream = client.GetStream();
                using var writer = new StreamWriter(stream);
                using var reader = new StreamReader(stream);

                writer.WriteLine($" -v {ip}");
                // Without the flush the query would stay in the writer's buffer while ReadLine
                // waits for a reply.
                writer.Flush();

                // read header
                reader.ReadLine();

                var response = reader.ReadLine();
                if (string.IsNullOrWhiteSpace(response))
                    return null;

                // response format:
                // AS | IP | BGP Prefix | CC | Registry | Allocated | AS Name

                var parts = response.Split('|').Select(p => p.Trim()).ToArray();

                return new AsnInfo
                {
                    AsNumber = parts.Length > 0 ? parts[0] : "",
                    Country = parts.Length > 3 ? parts[3] : "",
                    AsName = parts.Length > 6 ? parts[6] : ""
                };
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Any lookup error is turned into an empty string instead of an exception.
        /// </summary>
        private string GetReverseDns(IPAddress ip)
        {
            try
            {
                var hostEntry = Dns.GetHostEntry(ip);
                return hostEntry.HostName;
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Picks the first IPv4 address and gives null when there is none; a failed lookup throws
        /// to the caller.
        /// </summary>
        private IPAddress GetIpAddress(string domain)
        {
            return Dns
                .GetHostAddresses(domain)
                .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        }
        private class AsnInfo
        {
            public string AsNumber { get; set; }
            public string AsName { get; set; }
            public string Country { get; set; }
        }
    }
}
