/*
 * Runs a real SMTP server inside the test class and checks what EmailNotify sends to it. The class
 * doubles as the server's message store: received messages and logins collect in two lists that
 * each test then inspects. xUnit builds a fresh instance per test, so the constructor starts a new
 * server and Dispose stops it.
 */
using System.Buffers;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using QuickEmailer;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

// Every test binds port 25 (the library sets no port), so they all stay in this one class.
public class EmailNotifyTests : MessageStore, IDisposable
{
	readonly List<string> messages = new();
	readonly List<string> logins = new();
	readonly CancellationTokenSource stop = new();

	public EmailNotifyTests()
	{
		// The server offers AUTH only after STARTTLS, with a certificate that the client trusts here.
		var certificate = new CertificateRequest("CN=localhost", RSA.Create(), HashAlgorithmName.SHA256,
			RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
#pragma warning disable SYSLIB0014
		// The callback is process-wide, so each test points it at its own fresh certificate;
		// anything else fails TLS.
		ServicePointManager.ServerCertificateValidationCallback = (_, cert, _, _) => cert!.Equals(certificate);
#pragma warning restore SYSLIB0014
		var options = new SmtpServerOptionsBuilder()
			.Endpoint(e => e.Port(25).Certificate(certificate)).Build();
		var services = new ServiceProvider();
		services.Add(this);
		services.Add(new DelegatingUserAuthenticator((user, pass) => logins.Add(user + ":" + pass)));
		// Not awaited, so the server runs in the background until Dispose cancels the token.
		_ = new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);
	}

	public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
		ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
	{
		// The buffer is the whole raw message, headers included, which is why tests search it with
		// Contains.
		messages.Add(Encoding.UTF8.GetString(buffer));
		return Task.FromResult(SmtpResponse.Ok);
	}

	public void Dispose() => stop.Cancel();

	[Fact]
	public void ConstructorSendsPlainTextAnonymouslyToEveryRecipient()
	{
		new EmailNotify("from@example.com", "Quick Sender", "a@example.com, b@example.com", "Hello", "Plain body",
			false, true, "localhost", "user", "secret").SendMessage();

		var text = Assert.Single(messages);
		Assert.All(new[] { "a@example.com", "b@example.com", "Quick Sender", "Subject: Hello", "Plain body", "text/plain" },
			part => Assert.Contains(part, text));
		// User and password are passed, yet no AUTH may happen on an anonymous send.
		Assert.Empty(logins);
	}

	[Fact]
	public void ArgumentsSendHtmlWithUserAndPassword()
	{
		new EmailNotify().SendMessage("from@example.com", null, "a@example.com", "Hi", "<b>Html</b>", true,
			"localhost", false, "user", "secret");

		Assert.Contains("text/html", Assert.Single(messages));
		// Exactly one login, with the credentials unchanged.
		Assert.Equal(new[] { "user:secret" }, logins);
	}

	[Fact]
	public void MissingFieldSendsNothing()
	{
		var mail = new EmailNotify { FromAddress = "from@example.com", ToAddress = "a@example.com",
			MessageSubject = "Hi", SmtpHost = "localhost" };

		// The body is left unset, and the check throws before any message reaches the store.
		Assert.StartsWith("Certain fields are required", Assert.Throws<Exception>(mail.SendMessage).Message);
		Assert.Empty(messages);
	}
}
