// Part of the stand-in back end: the one-time tokens mailed to users (invitation, password reset, new e-mail
// address) and the mail sent.
using System.Security.Cryptography;

namespace Website.Server;

public partial class Store
{
    public static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(1);

    public List<UserToken> Tokens { get; set; } = new();
    public List<MailMessage> Outbox { get; set; } = new();

    public string IssueToken(ShopUser user, string purpose, string newEmail = null)
    {
        var token = new UserToken(user.Id, purpose, Convert.ToHexString(RandomNumberGenerator.GetBytes(20)), DateTime.UtcNow + TokenLifetime, newEmail);
        lock (this)
            Tokens.Add(token);
        return token.Token;
    }

    /// <summary>Takes the user's token for that purpose, once; null when it is unknown, used or expired.</summary>
    public UserToken UseToken(string userId, string purpose, string token)
    {
        lock (this)
        {
            var found = Tokens.FirstOrDefault(t => t.UserId == userId && t.Purpose == purpose && t.Token == token);
            if (found == null)
                return null;
            Tokens.Remove(found);
            return found.Expires > DateTime.UtcNow ? found : null;
        }
    }
}

public record UserToken(string UserId, string Purpose, string Token, DateTime Expires, string NewEmail);
