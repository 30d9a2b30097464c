/*
 * Sends an email over SMTP through one SmtpClient and one MailMessage that live as long as the
 * helper. Callers configure it with SetServer, SetSender and, when the server needs a login,
 * SetSenderCredential. Then they call SendEmail, which fills in the message and sends it
 * synchronously. Dispose releases the message.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace SharedInterfaces.Utils
{
	public class EmailHelper : IDisposable {
		
		private SmtpClient client;
		private MailMessage mailMessage;
		
		private MailAddress sender;
		private NetworkCredential credential;
		
		public EmailHelper() {
			client = new SmtpClient();
			mailMessage = new MailMessage();
		}
		
		public void SendEmail(String[] recipients, String heading, String message, Attachment[] attachments) {
			// Credentials are assigned only after SetSenderCredential has been called; otherwise
			// the client keeps whatever credentials it already had.
			if(credential != null) {
				client.Credentials = credential;
			}
			
			mailMessage.From = sender;
			
			foreach(String recipient in recipients) {
				mailMessage.To.Add(new MailAddress(recipient));
			}
			
			// A null or empty subject or body is stored as an empty string, and both are encoded
			// as UTF-8.
			if(heading != null && heading.Length > 0) {
				mailMessage.Subject = heading;
			} else {
				mailMessage.Subject = "";
			}
		    mailMessage.SubjectEncoding = Encoding.UTF8;
			
			if(message != null && message.Length > 0) {
				mailMessage.Body = message;
			} else {
				mailMessage.Body = "";
			}
		    mailMessage.BodyEncoding = Encoding.UTF8;
		    
		    
		    // Attachments become part of the message, so disposing the helper, which disposes the
		    // message, also disposes them.
		    if(attachments != null && attachments.Length > 0) {
		    	foreach(Attachment attachment in attachments) {
		    		mailMessage.Attachments.Add(attachment);
		    	}
		    }
			
			client.Send(mailMessage);
		}
		
		public void SetServer(String host, int port, bool useTLS) {
			client.Host = host;
			client.Port = port;
			client.EnableSsl = useTLS;
		}
		
		public void SetSender(String address, String name)
		{
			if(name == null || name.Length == 0)
				sender = new MailAddress(address);
			else
				sender = new MailAddress(address, name, Encoding.UTF8);
		}
		
		public void SetSenderCredential(String name, String password) {
			credential = new NetworkCredential(name, password);
		}

        public void Dispose()
        {
            if (mailMessage != null)
                mailMessage.Dispose();
        }
	}
}
