using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace JalviFen.Tests
{
    /// <summary>
    /// Runs the program as its user does (dotnet run --project stubs/Phone): the phone stand-in in its own
    /// process, commands on its standard input, the screens it prints read back. One data folder a test.
    /// </summary>
    public sealed class PhoneRun : IDisposable
    {
        readonly StringBuilder output = new StringBuilder();
        readonly StringBuilder errors = new StringBuilder();
        Process process;
        int mark;

        public string DataFolder { get; }

        /// <param name="devices">the devices nearby, as the lines of a devices.json list; null: the default list</param>
        public PhoneRun(string devices = null, string servers = null)
        {
            DataFolder = Directory.CreateTempSubdirectory("jalvifen-").FullName;
            if (devices != null)
            {
                File.WriteAllText(Path.Combine(DataFolder, "devices.json"), "[" + devices + "]");
            }
            Servers = servers;
            Start();
        }

        public string Servers { get; }

        /// <summary>The phone's log (standard error): analytics, crash reports.</summary>
        public string Log
        {
            get { lock (errors) return errors.ToString(); }
        }

        /// <summary>Everything the phone printed so far.</summary>
        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>The last screen the phone printed.</summary>
        public string Screen
        {
            get
            {
                var all = Output;
                var start = all.LastIndexOf("== ", StringComparison.Ordinal);
                return start < 0 ? "" : all.Substring(start);
            }
        }

        void Start()
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "JalviFen.Phone.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.Environment["JALVIFEN_DATA"] = DataFolder;
            info.Environment["TZ"] = "America/New_York";
            if (File.Exists(Path.Combine(DataFolder, "devices.json")))
            {
                info.Environment["JALVIFEN_DEVICES"] = Path.Combine(DataFolder, "devices.json");
            }
            if (Servers != null)
            {
                info.Environment["JALVIFEN_SERVERS"] = Servers;
            }
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            mark = 0;
        }

        /// <summary>Sends one command; the screens printed after it are the ones waited on.</summary>
        public void Send(string command)
        {
            mark = Output.Length;
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        /// <summary>Waits until a screen printed since the last command shows the text; returns that screen.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var all = Output;
                var start = all.LastIndexOf("== ", StringComparison.Ordinal);
                if (start >= mark && all.IndexOf(text, start, StringComparison.Ordinal) >= 0)
                {
                    return all.Substring(start);
                }
                if (DateTime.UtcNow > deadline || process.HasExited)
                {
                    throw new TimeoutException($"'{text}' not shown. Screen:\n{Screen}\nLog:\n{Log}");
                }
                Thread.Sleep(50);
            }
        }

        public int Number(string text, int seconds = 30) => Number(WaitFor(text, seconds), text);

        /// <summary>The number the screen shows on the tappable element whose line holds the text.</summary>
        internal static int Number(string screen, string text)
        {
            var line = screen.Split('\n').First(l => l.Contains(text) && Regex.IsMatch(l, @"\[\d+\]"));
            return int.Parse(Regex.Match(line, @"\[(\d+)\]").Groups[1].Value);
        }

        public void Tap(string text) => Send($"tap {Number(text)}");

        public void Hold(string text) => Send($"hold {Number(text)}");

        public void Type(string text, string typed) => Send($"type {Number(text)} {typed}");

        /// <summary>Quits the app and starts the phone again on the same data folder.</summary>
        public void Restart()
        {
            Quit();
            lock (output) output.Clear();
            Start();
        }

        void Quit()
        {
            if (!process.HasExited)
            {
                Send("quit");
                if (!process.WaitForExit(15000))
                {
                    process.Kill(true);
                }
            }
            process.WaitForExit();
        }

        public void Dispose()
        {
            Quit();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
