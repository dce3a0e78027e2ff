// Stand-in for the servers the app reaches over the network. HTTP on JALVIFEN_SERVERS' host:port answers
// as the email list service, the warranty table and the firmware service; the support mail relay speaks
// SMTP on the next port. What they are sent is kept in a folder and read back by the members below.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace JalviFen.Servers
{
    /// <summary>
    /// Start takes host and port from an existing JALVIFEN_SERVERS, split at the last colon, or
    /// else probes a free loopback port, releases it and tries again whenever binding then fails;
    /// SMTP always gets that port plus one, on the host's address or on loopback when the host is
    /// not an IP literal. The constructor stops SMTP again if HTTP cannot start, then serves both
    /// on background tasks. Kept lists and mails are JSON files under Folder, read and rewritten
    /// under _gate, and a missing file reads as empty. Dispose restores the setting found at start.
    /// </summary>
    public record Subscription(string List, string Email, string Source);
    public record TableRecord(string Id, DateTime CreatedTime, Dictionary<string, string> Fields);
    public record FirmwareReport(string Product, DateTime Time);
    public record Mail(string From, string[] To, string Subject, string Body);

    public sealed partial class StandIns : IDisposable
    {
        public const string Setting = "JALVIFEN_SERVERS";

        private readonly HttpListener _http = new HttpListener();
        private readonly TcpListener _smtp;
        private readonly string _settingBefore;
        private readonly object _gate = new object();

        /// <summary>host:port, the form JALVIFEN_SERVERS takes.</summary>
        public string Address { get; }
        public int SmtpPort { get; }
        public string Folder { get; }
        public string FirmwareFolder { get; } = Path.Combine(AppContext.BaseDirectory, "firmware");

        public IReadOnlyList<Subscription> Subscriptions => Load<Subscription>("subscriptions.json");
        public IReadOnlyList<TableRecord> Table(string name) => Load<TableRecord>(name + ".json");
        public IReadOnlyList<FirmwareReport> FirmwareReports => Load<FirmwareReport>("firmware-reports.json");
        public IReadOnlyList<Mail> Mails
        {
            get
            {
                lock (_gate)
                {
                    var dir = Path.Combine(Folder, "mail");
                    return Directory.Exists(dir)
                        ? Directory.GetFiles(dir, "*.json").OrderBy(f => f).Select(f => JsonSerializer.Deserialize<Mail>(File.ReadAllText(f))).ToList()
                        : new List<Mail>();
                }
            }
        }

        /// <summary>
        /// Starts every server on JALVIFEN_SERVERS' address; when it is unset, on free ports of 127.0.0.1,
        /// and sets it for this process until disposed. State goes to folder (default $JALVIFEN_DATA/servers,
        /// else the temp folder's jalvifen-servers).
        /// </summary>
        public static StandIns Start(string folder = null)
        {
            folder ??= Environment.GetEnvironmentVariable("JALVIFEN_DATA") is string data
                ? Path.Combine(data, "servers")
                : Path.Combine(Path.GetTempPath(), "jalvifen-servers");
            var setting = Environment.GetEnvironmentVariable(Setting);
            if (setting != null)
            {
                var at = setting.LastIndexOf(':');
                return new StandIns(setting.Substring(0, at), int.Parse(setting.Substring(at + 1)), folder, setting);
            }
            while (true)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                try
                {
                    var servers = new StandIns("127.0.0.1", port, folder, null);
                    Environment.SetEnvironmentVariable(Setting, servers.Address);
                    return servers;
                }
                catch (Exception e) when (e is SocketException || e is HttpListenerException)
                {
                }
            }
        }

        private StandIns(string host, int port, string folder, string settingBefore)
        {
            Address = host + ":" + port;
            SmtpPort = port + 1;
            Folder = folder;
            _settingBefore = settingBefore;
            Directory.CreateDirectory(folder);
            _smtp = new TcpListener(IPAddress.TryParse(host, out var ip) ? ip : IPAddress.Loopback, SmtpPort);
            _smtp.Start();
            try
            {
                _http.Prefixes.Add("http://" + Address + "/");
                _http.Start();
            }
            catch
            {
                _smtp.Stop();
                throw;
            }
            Task.Run(ServeHttp);
            Task.Run(ServeSmtp);
        }

        public void Dispose()
        {
            _http.Close();
            _smtp.Stop();
            Environment.SetEnvironmentVariable(Setting, _settingBefore);
        }

        public static void Main(string[] args)
        {
            if (Environment.GetEnvironmentVariable(Setting) == null)
            {
                Environment.SetEnvironmentVariable(Setting, "127.0.0.1:5080");
            }
            using var servers = Start(args.FirstOrDefault());
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            Console.WriteLine($"{Setting}={servers.Address}");
            Console.WriteLine($"list service, warranty table, firmware service: http://{servers.Address}/");
            Console.WriteLine($"SMTP relay: {servers.Address.Substring(0, servers.Address.LastIndexOf(':'))}:{servers.SmtpPort}");
            Console.WriteLine($"kept in {servers.Folder}; Ctrl+C stops");
            stop.Wait();
        }

        private List<T> Load<T>(string file)
        {
            lock (_gate)
            {
                var path = Path.Combine(Folder, file);
                return File.Exists(path) ? JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path)) : new List<T>();
            }
        }

        /// <summary>Reads a kept list, lets change alter it and writes it back, all under one lock.</summary>
        private T Update<T>(string file, Func<List<T>, T> change)
        {
            lock (_gate)
            {
                var list = Load<T>(file);
                var result = change(list);
                File.WriteAllText(Path.Combine(Folder, file), JsonSerializer.Serialize(list));
                return result;
            }
        }
    }
}
