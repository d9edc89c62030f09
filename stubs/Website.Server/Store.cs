// Part of the stand-in back end: the in-memory data, seeded from seed.json.
using System.Security.Claims;
using System.Text.Json;
using Website.Shared;
using Website.Shared.Models;

namespace Website.Server;

public partial class Store
{
    public const string PortalScheme = "Portal";

    public List<ShopUser> Users { get; set; } = new();
    public List<AccountInfo> Accounts { get; set; } = new();
    public List<NavItem> Navigation { get; set; } = new();
    public List<CarouselItem> Carousel { get; set; } = new();
    public PageData FrontPage { get; set; }
    public Dictionary<string, BasketClient> Baskets { get; set; } = new();
    public List<PortalUser> Members { get; set; } = new();
    public List<Organization> Organizations { get; set; } = new();

    public static Store Load(string path)
        => JsonSerializer.Deserialize<Store>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));

    public ShopUser ShopUser(ClaimsPrincipal principal)
    {
        var id = principal.FindFirstValue(ClaimTypes.NameIdentifier);
        return id == null ? null : Users.FirstOrDefault(u => u.Id == id);
    }

    public BasketClient Basket(ShopUser user)
    {
        if (!Baskets.TryGetValue(user.Id, out var basket))
        {
            basket = new BasketClient { UserId = user.Id, BasketItems = new() };
            Baskets[user.Id] = basket;
        }
        return basket;
    }
}

public class ShopUser
{
    public string Id { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Phone { get; set; }
    public string SageAccount { get; set; }
    public List<string> Roles { get; set; } = new();
    public bool EmailConfirmed { get; set; }
    public DateTime? LockOutEnd { get; set; }
    public int AccessFailedCount { get; set; }
}
