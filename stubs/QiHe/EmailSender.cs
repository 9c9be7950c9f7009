// Stand-in for QiHe.CodeLib.Net's EmailSender, which no package registry serves: only what TeltaDex calls, built on System.Net.Mail's SmtpClient.
// The SMTP server is the appSettings keys SmtpHost and SmtpPort of the program's .config, read afresh at each send (localhost and 25 when absent).
using System;
using System.Configuration;
using System.Net.Mail;

namespace QiHe.CodeLib.Net
{
    public static class EmailSender
    {
        public static bool Send(string from, string to, string subject, string body)
        {
            try
            {
                using (var message = new MailMessage(from, to, subject, body))
                    return Send(message);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Send(MailMessage message)
        {
            try
            {
                var settings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
                var host = string.IsNullOrEmpty(settings["SmtpHost"]?.Value) ? "localhost" : settings["SmtpHost"].Value;
                int port;
                if (!int.TryParse(settings["SmtpPort"]?.Value, out port)) port = 25;
                using (var client = new SmtpClient(host, port))
                    client.Send(message);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
