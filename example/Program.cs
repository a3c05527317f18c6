// Usage: dotnet run --project example -- <smtp host> <from> <to> <subject> <body> [<user> <password>]
// Sends one plain-text message, anonymously unless a user is given; a missing argument stays null.
using System;
using QuickEmailer;

string Arg(int i) => i < args.Length ? args[i] : null;

var mail = new EmailNotify
{
	SmtpHost = Arg(0), FromAddress = Arg(1), ToAddress = Arg(2), MessageSubject = Arg(3), MessageBody = Arg(4),
	SmtpAnonymous = Arg(5) == null, SmtpUser = Arg(5), SmtpPass = Arg(6),
};
mail.SendMessage();
Console.WriteLine("Sent to " + mail.ToAddress);
