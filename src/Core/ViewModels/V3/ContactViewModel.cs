/*
 * Backs a support form: the three text properties hold what the user types, and SendEmail turns
 * them into a plain-text message. It checks connectivity first, then sends over SMTP, and if
 * anything in that attempt throws it opens the device's email composer with the same text instead.
 * The flags isExecuting, MessageSent, NetworkError and FatalSendError report each outcome to the
 * view, and OnNavigatedTo empties the form every time the page is shown. ContactUs skips the form
 * and hands a mailto link to the system launcher.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using JalviFen.ViewModels;

namespace JalviFen.Core.ViewModels.V3
{
	public class ContactViewModel : BaseViewModel
	{
        private string _fullName = "";
        private string _userEmail = "";
        private string _userMessage = "";
        public string FullName
        {
            get => _fullName;
            set => SetProperty(ref _fullName, value);
        }
        public string UserEmail
        {
            get => _userEmail;
            set => SetProperty(ref _userEmail, value);
        }
        public string UserMessage
        {
            get => _userMessage;
            set => SetProperty(ref _userMessage, value);
        }

        private bool _isExecuting;
        private bool _messageSent;
        private bool _networkError;
        private bool _fatalSendError;

        public bool isExecuting

        {
            get => _isExecuting;
            set => SetProperty(ref _isExecuting, value);
        }

        public bool MessageSent
        {
            get => _messageSent;
            set => SetProperty(ref _messageSent, value);
        }

        public bool NetworkError
        {
            get => _networkError;
            set => SetProperty(ref _networkError, value);
        }

        public bool FatalSendError
        {
            get => _fatalSendError;
            set => SetProperty(ref _fatalSendError, value);
        }

        /// <summary>
        /// Both getters build a new Command on every read, each wrapping a parameterless method.
        /// </summary>
        public ICommand ContactUsCommand => new Command(ContactUs);
        public ICommand SendEmailCommand => new Command(SendEmail);

        public ContactViewModel(INavigationService navigationService) : base(navigationService)
        {
            
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            FullName = "";
            UserEmail = "";
            UserMessage = "";
        }

        private static void ContactUs()
        {
            Launcher.OpenAsync("mailto:app@mailer.example");
        }

        private async void SendEmail()
        {
            // isExecuting stops a second tap from starting another send while one is in progress;
            // the offline return, the success path and the catch all clear it again.
            if (isExecuting) return;
            isExecuting = true;

            // Only the first tap while offline stops here: it sets NetworkError, and a further tap
            // with NetworkError still set skips this check and tries to send anyway.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && !NetworkError)
            {
                NetworkError = true;
                isExecuting = false;
                return;
            }
            
            NetworkError = false;
            await Task.Delay(100);

            // Try to send using email server
            try
            {
                using var message = new MailMessage();
                // JALVIFEN_SERVERS (host:port) points the mail at the stand-in relay on port+1, in plain SMTP.
                var relay = Environment.GetEnvironmentVariable("JALVIFEN_SERVERS")?.Split(':');
                // With the variable set to "relay:1024", Split gives ["relay", "1024"] and the
                // client connects to port 1025 without SSL; unset, the default host on port 2525
                // with SSL is used; a value with no colon or a non-numeric port throws here and
                // ends in the composer fallback.
                using var smtp = new SmtpClient(relay?[0] ?? "mail.smtp2go.com", relay == null ? 2525 : int.Parse(relay[1]) + 1)
                {
                    Credentials = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD"),
                    EnableSsl = relay == null
                };

                message.From = new MailAddress("app@mailer.example");
                message.To.Add("support@helpdesk.example");
                message.ReplyToList.Add("reply@person.example");
                message.Subject = "JalviFen Support";
                // One field per line, e.g. "Name: X\nEmail: Y\nOS Platform: Android\nMessage:
                // Z\n"; the form keeps its text after a successful send.
                message.Body = "Name: " + FullName + "\nEmail: " + UserEmail+ "\nOS Platform: " + Device.RuntimePlatform + "\nMessage: " + UserMessage + "\n";
                message.IsBodyHtml = false;
                // Send is synchronous, so the flags below change only once the server has accepted
                // the message; any exception skips them.
                smtp.Send(message);
                isExecuting = false;
                MessageSent = true;
            }
            // Everything else has failed, try system email client
            catch (Exception)
            {
                // The catch covers any failure in building or sending, so MessageSent is reset and
                // the composer path gets the same text.
                isExecuting = false;
                MessageSent = false;

                try
                {
                    var message = new EmailMessage
                    {
                        Subject = "JalviFen Support",
                        Body = "Name: " + FullName + "\nEmail: " + UserEmail + "\nOS Platform: " + Device.RuntimePlatform + "\nMessage: " + UserMessage + "\n",
                        To = { "support@helpdesk.example" }
                    };

                    await Email.ComposeAsync(message);

                    // The form is cleared once the composer has opened, so the text survives in
                    // the drafted message, and in the form when the composer can't be opened.
                    FullName = "";
                    UserEmail = "";
                    UserMessage = "";
                }
                catch
                {
                    // The view sees FatalSendError only when the composer itself throws; nothing
                    // in this class sets it back to false.
                    FatalSendError = true;
                }
            }
            
        }
    }
}
