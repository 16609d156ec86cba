using System;
using System.Diagnostics;

namespace GalbeFen.Common
{
    /// <summary>
    /// Sends error reports over SMTP to one fixed recipient and mail host.
    /// </summary>
    public static class EmailHelper
    {
        private static string m_mailTo = "errors@support-mail.example";
        private static string m_mailHost = "mail.support-mail.example";
        private static int m_port = 25;

        /// <summary>
        /// General method for displaying an exception in an email.
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="from"></param>
        /// <param name="ex"></param>
        public static void EmailException(string subject, string from, Exception ex) {
            EmailException(subject, from, null, ex);
        }

        /// <summary>
        /// Method that allows additional context regarding the executable and sender.
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="from"></param>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        public static void EmailException(string subject, string from, string context, Exception ex) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The subject and the exception text are put into the HTML body as they are, without
            // encoding.
            sb.AppendLine("<body style='font-family:tahoma; font-size: 9pt'><h4>" + subject + " - " + System.DateTime.Now.ToString("dd-MMM-yyyy hh:mm:ss tt") + "</h4>");
            // Throws NullReferenceException when ex is null.
            sb.AppendFormat("Source: {0}<br/>\r\n", ex.Source);
            
            if (context != null)
                sb.AppendFormat("{0}<br/>\r\n", context);

            sb.AppendFormat("Error Message: {0}<br/>\r\n", ex.Message);

            if (ex.InnerException != null) {
                sb.AppendFormat("Inner Exception Message: {0}<br/>\r\n", ex.InnerException.Message);
            }

            sb.AppendFormat("<p><strong>Stack Trace</strong><br/>{0}</p></body>", ex.StackTrace);

            // The report always goes to m_mailTo; the from address is used only as the sender.
            SendMessage(from, m_mailTo, subject, sb.ToString());
        }

        /// <summary>
        /// Method for email any generic message.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="subject"></param>
        /// <param name="message"></param>
        public static void SendMessage(string from, string to, string subject, string message) {
            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage(from, to, subject, message);
            msg.IsBodyHtml = true;

            try {
                // set subject or other text for email identification
                // state is: for async message token, so will know which message was just sent
                string userState = "Error";
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(m_mailHost, m_port);
                // Authenticates to the mail host with the current Windows account.
                // The same as UseDefaultCredentials = true, whose setter Mono does not implement.
                client.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                // SendAsync returns before the message is sent, so delivery failures never reach
                // this catch; the message and the client are released once the send has finished.
                client.SendCompleted += (sender, e) => { msg.Dispose(); client.Dispose(); };
                client.SendAsync(msg, userState);
            } catch { msg.Dispose(); }
        }
    }
}
