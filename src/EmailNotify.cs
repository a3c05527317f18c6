/*
 * Sends a single email over SMTP. Settings live in public properties, set one by one or through
 * the ten-argument constructor. The parameterless SendMessage checks that the required values are
 * present and hands them to the overload. The overload builds a MailMessage and an SmtpClient,
 * sends once, and disposes of both.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace QuickEmailer 
{
	/// <summary>
	/// Core class 
	/// </summary>
	public class EmailNotify
	{
		public string FromAddress { get; set; }

		public string FromName { get; set; }
		public string ToAddress { get; set; }
		
		public string MessageSubject { get; set; }
		public string MessageBody { get; set; }
		public bool IsHtml { get; set; }

		public bool SmtpAnonymous { get; set; }
		public string SmtpHost { get; set; }
		public string SmtpUser { get; set; }
		public string SmtpPass { get; set; }

		public EmailNotify()
		{
		}

		public EmailNotify(string fromAddress, string fromName, string toAddress, string messageSubject, string messageBody, bool isHtml, bool smtpAnonymous, string smtpHost, string smtpUser, string smtpPass)
		{
			this.FromAddress = fromAddress;
			this.FromName = fromName;
			this.ToAddress = toAddress;
			this.MessageSubject = messageSubject;
			this.MessageBody = messageBody;
			this.IsHtml = isHtml;
			this.SmtpAnonymous = smtpAnonymous;
			this.SmtpHost = smtpHost;
			this.SmtpUser = smtpUser;
			this.SmtpPass = smtpPass;
		}


		public void SendMessage()
		{
			// FromName, SmtpUser and SmtpPass are not checked here, so only sender, recipient,
			// subject, body and host must be non-null.
			if (this.FromAddress != null && this.ToAddress != null && this.MessageSubject != null && this.MessageBody != null
				&& this.SmtpHost != null) {
				SendMessage(this.FromAddress, this.FromName, this.ToAddress, this.MessageSubject, this.MessageBody, this.IsHtml,
					this.SmtpHost, this.SmtpAnonymous, this.SmtpUser, this.SmtpPass);
			}
			else {
				// No mail is attempted when any required field is null; callers get a plain
				// Exception.
				throw new Exception("Certain fields are required. See the documentation for more info.");
			}
		}

		public void SendMessage(string fromAddr, string fromName, string to, string subject, string body, bool isHtml, string smtpHost, bool smtpAnonymous, string smtpUser, string smtpPass)
		{
			// define the MailMessage object and fill in the appropriate fields
			MailMessage mm = new MailMessage();
			mm.From = new MailAddress(fromAddr, fromName);
			// The string is parsed by MailAddressCollection.Add, so a comma-separated list reaches
			// several recipients.
			mm.To.Add(to);
			mm.Subject = subject;
			mm.Body = body;
			if (isHtml) {
				mm.IsBodyHtml = true;
			}

			// configure authentication and send the message (.Net Smtp Send method)...
			SmtpClient smtpClient = new SmtpClient();
			smtpClient.Host = smtpHost;
			// Create  the credentials
			NetworkCredential smtpCred = new NetworkCredential();
			if (!smtpAnonymous) {
				smtpCred.UserName = smtpUser;
				smtpCred.Password = smtpPass;
				// The login and the message go out only after STARTTLS.
				smtpClient.EnableSsl = true;
			}
			// The credential object is attached even in anonymous mode, with its user name and
			// password left unset.
			smtpClient.Credentials = smtpCred;
			try {
				smtpClient.Send(mm);
			}
			finally {
				// Running in finally releases both objects whether Send succeeds or throws, and
				// any exception still reaches the caller.
				smtpClient.Dispose();
				mm.Dispose();
			}
		}
	}
}
