// Stand-in for the support mail relay: plain SMTP (HELO/EHLO, MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT);
// each message is kept as mail/NNNN.json (from, to, subject, body) in the stand-ins' folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace JalviFen.Servers
{
    public sealed partial class StandIns
    {
        private async Task ServeSmtp()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _smtp.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Converse(client));
            }
        }

        private void Converse(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.Latin1);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                string from = null;
                var to = new List<string>();
                try
                {
                    writer.WriteLine("220 JalviFen relay ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var verb = line.Split(' ')[0].ToUpperInvariant();
                        var argument = line.Contains(':') ? line.Substring(line.IndexOf(':') + 1).Trim() : "";
                        switch (verb)
                        {
                            case "EHLO":
                            case "HELO":
                                writer.WriteLine("250 JalviFen relay");
                                break;
                            case "MAIL":
                                from = Mailbox(argument);
                                to.Clear();
                                writer.WriteLine("250 OK");
                                break;
                            case "RCPT":
                                if (from == null)
                                {
                                    writer.WriteLine("503 MAIL first");
                                    break;
                                }
                                to.Add(Mailbox(argument));
                                writer.WriteLine("250 OK");
                                break;
                            case "DATA":
                                if (to.Count == 0)
                                {
                                    writer.WriteLine("503 RCPT first");
                                    break;
                                }
                                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                                var lines = new List<string>();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    lines.Add(line.StartsWith("..") ? line.Substring(1) : line);
                                }
                                Keep(from, to.ToArray(), lines);
                                from = null;
                                to.Clear();
                                writer.WriteLine("250 OK kept");
                                break;
                            case "RSET":
                                from = null;
                                to.Clear();
                                writer.WriteLine("250 OK");
                                break;
                            case "NOOP":
                                writer.WriteLine("250 OK");
                                break;
                            case "QUIT":
                                writer.WriteLine("221 Bye");
                                return;
                            default:
                                writer.WriteLine("502 Command not implemented");
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static string Mailbox(string argument) => argument.Split(' ')[0].Trim('<', '>');

        /// <summary>Splits the message into headers and body, decoding the subject and the body's transfer encoding.</summary>
        private void Keep(string from, string[] to, List<string> lines)
        {
            // Messages are only written to disk here and never passed on to their recipients, as a
            // relay would do.
            var blank = lines.IndexOf("");
            if (blank < 0) blank = lines.Count;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string name = null;
            foreach (var header in lines.Take(blank))
            {
                if ((header.StartsWith(" ") || header.StartsWith("\t")) && name != null) headers[name] += " " + header.Trim();
                else if (header.Contains(':')) headers[name = header.Substring(0, header.IndexOf(':'))] = header.Substring(header.IndexOf(':') + 1).Trim();
            }
            var charset = Regex.Match(headers.GetValueOrDefault("Content-Type", ""), "charset=\"?([^\";]+)", RegexOptions.IgnoreCase);
            var encoding = charset.Success ? Encoding.GetEncoding(charset.Groups[1].Value) : Encoding.UTF8;
            var raw = lines.Skip(blank + 1).ToList();
            var body = headers.GetValueOrDefault("Content-Transfer-Encoding", "").ToLowerInvariant() switch
            {
                "base64" => encoding.GetString(Convert.FromBase64String(string.Concat(raw))),
                "quoted-printable" => Unquote(string.Join("\r\n", raw).Replace("=\r\n", ""), encoding),
                _ => encoding.GetString(Encoding.Latin1.GetBytes(string.Join("\n", raw)))
            };
            var subject = Regex.Replace(Regex.Replace(headers.GetValueOrDefault("Subject", ""), @"\?=\s+=\?", "?==?"), @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=", m =>
            {
                var words = Encoding.GetEncoding(m.Groups[1].Value);
                return m.Groups[2].Value.ToUpperInvariant() == "B"
                    ? words.GetString(Convert.FromBase64String(m.Groups[3].Value))
                    : Unquote(m.Groups[3].Value.Replace('_', ' '), words);
            });
            var mail = new Mail(from, to, subject, body.Replace("\r\n", "\n"));
            lock (_gate)
            {
                var dir = Directory.CreateDirectory(Path.Combine(Folder, "mail")).FullName;
                var count = Directory.GetFiles(dir, "*.json").Length;
                File.WriteAllText(Path.Combine(dir, (count + 1).ToString("D4") + ".json"), JsonSerializer.Serialize(mail));
            }
        }

        private static string Unquote(string text, Encoding encoding)
        {
            var bytes = new List<byte>();
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.Add((byte)text[i]);
                }
            }
            return encoding.GetString(bytes.ToArray());
        }
    }
}
