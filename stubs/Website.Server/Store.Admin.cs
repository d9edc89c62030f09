// Part of the stand-in back end: the data the shop's admin screens change besides the users.
using Website.Shared;

namespace Website.Server;

public partial class Store
{
    public List<BrandInfo> Brands { get; set; } = new();
    public List<BrandPageInfo> BrandPages { get; set; } = new();
    public Dictionary<string, byte[]> BrandImages { get; set; } = new();

    public ClientUser ClientUser(ShopUser user) => new()
    {
        Id = user.Id,
        Email = user.Email,
        FirstName = user.FirstName,
        LastName = user.LastName,
        Phone = user.Phone,
        SageAccount = user.SageAccount,
        AccountName = Accounts.FirstOrDefault(a => a.AccountNumber == user.SageAccount)?.AccountName,
        Role = user.Roles.FirstOrDefault(),
        LockOutEnd = user.LockOutEnd,
        EmailConfirmed = user.EmailConfirmed
    };

    public ShopUser UserByEmail(string email)
        => Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
}
