// Stand-in for Xamarin.Essentials' Launcher, Email and EmailMessage: what the phone would open (a link, the
// mail app's new message) is handed to the phone, which prints it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Xamarin.Essentials' Launcher also has CanOpenAsync and TryOpenAsync; this stub has neither.
    /// </summary>
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            PhoneBridge.Show("Would open " + new Uri(uri).OriginalString);
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(string subject, string body, params string[] to)
        {
            return ComposeAsync(new EmailMessage(subject, body, to));
        }

        public static Task ComposeAsync(EmailMessage message)
        {
            var text = $"Would write an email to {string.Join(", ", message.To)}, subject \"{message.Subject}\"";
            PhoneBridge.Show(string.IsNullOrEmpty(message.Body) ? text : text + ":\n" + message.Body);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Unlike Xamarin.Essentials' EmailMessage, this one has no Cc, Bcc, BodyFormat or Attachments.
    /// </summary>
    public class EmailMessage
    {
        public EmailMessage()
        {
        }

        public EmailMessage(string subject, string body, params string[] to)
        {
            Subject = subject;
            Body = body;
            To.AddRange(to ?? new string[0]);
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }
}
