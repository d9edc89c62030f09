// Stand-in for the e-mail the back end sends: each message is written to the server's log, links included,
// and kept in the store's outbox.
namespace Website.Server;

public record MailMessage(string To, string Subject, string Body);

public static class Mail
{
    public static void Send(this Store store, ILoggerFactory loggers, string to, string subject, string body)
    {
        lock (store)
            store.Outbox.Add(new MailMessage(to, subject, body));
        loggers.CreateLogger("Mail").LogInformation("Mail to {To}: {Subject}\n{Body}", to, subject, body);
    }
}
